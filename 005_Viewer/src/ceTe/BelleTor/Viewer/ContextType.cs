/*
 * Tells a general context from one with text selected, values 0 and 1.
 */
namespace ceTe.BelleTor.Viewer
{
    public enum ContextType
    {
        General = 0, TextSelected = 1
    }
}

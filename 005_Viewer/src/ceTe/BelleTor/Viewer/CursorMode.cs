/*
 * None is 10; the rest count up from TextSelectionMode 1, so PanningMode is 2 and MarqueeZoomMode
 * 3.
 */
namespace ceTe.BelleTor.Viewer
{
    public enum CursorMode
    {
        None = 10, TextSelectionMode = 1, PanningMode, MarqueeZoomMode
    }
}

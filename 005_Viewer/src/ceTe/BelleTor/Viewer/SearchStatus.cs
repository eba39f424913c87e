/*
 * Search states: Completed 0, Progressing 1, Canceled 2.
 */
namespace ceTe.BelleTor.Viewer
{
    public enum SearchStatus
    {
        Completed = 0, Progressing = 1, Canceled = 2
    }
}

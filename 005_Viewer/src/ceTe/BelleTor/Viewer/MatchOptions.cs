/*
 * Search match bits; All combines both into 3, and None is 0.
 */
namespace ceTe.BelleTor.Viewer
{
    public enum MatchOptions
    {
        None = 0, CaseSensitive = 1, WholeWordOnly = 2, All = CaseSensitive | WholeWordOnly
    }
}

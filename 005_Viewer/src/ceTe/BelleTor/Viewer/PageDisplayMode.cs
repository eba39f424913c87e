/*
 * Page layouts 0 to 5: single and two-up, continuous or not, plus two-up cover-page variants.
 */
namespace ceTe.BelleTor.Viewer
{
    public enum PageDisplayMode
    {
        SinglePage = 0, SinglePageContinuous = 1, TwoUp = 2, TwoUpContinuous = 3, TwoUpWithCoverPage = 4, TwoUpContinuousWithCoverPage = 5
    }
}

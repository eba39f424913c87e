using System;

namespace ceTe.BelleTor.Viewer
{ 
    /// <summary>
    /// Holds the names used as IDs or tags for the viewer's toolbar items; code that looks up
    /// toolbar items by these names depends on the values.
    /// </summary>
    public class PdfToolStripItems
    {
        /// <summary>
        /// Internal so outside callers cannot create instances; the members are all static.
        /// </summary>
        internal PdfToolStripItems()
        {
        }

        //An ID or tag for an Open button.
        public static string OpenFile = "ceTeOpenButton"; 

        //An ID or tag for a Print button.
        public static string PrintButton = "ceTePrintButton";

        //An ID or tag for the First Page button.
        public static string FirstPage = "ceTeFirstPageButton";

        //An ID or tag for the Previous Page button.
        public static string PreviousPage = "ceTePreviousButton";

        //An ID or tag for the Next Page button
        public static string NextPage = "ceTeNextPageButton";

        //An ID or tag for the Last Page button.
        public static string LastPage = "ceTeLastPageButton";

        //An ID or tag for the Page Number text box.
        public static string PageNumberTextBox = "ceTePageNumberTextBox";

        //An ID or tag for the Total Pages count in the viewer.
        public static string TotalPages = "ceTeTotalPageLabel";

        //An ID or tag for the Previous View button.
        public static string PreviousView = "ceTePreviousViewButton";

        //An ID or tag for the Next View button.
        public static string NextView = "ceTeNextViewButton";

        //An ID or tag for the Panning button.
        public static string Pan = "ceTePanButton";

        //An ID or tag for the Text Select button.
        public static string TextSelect = "ceTeTextSelectButton";

        //An ID or tag for the Marquee Zoom button.
        public static string MarqueeZoom = "ceTeMarqueeZoomButton";

        //An ID or tag for the Zoom Value text box.
        public static string ZoomValueTextBox = "ceTeZoomValueTextBox";

        //An ID or tag for the Zoom Levels button.
        public static string ZoomLevels = "ceTeZoomLevels";

        //An ID or tag for the ZoomIn button.
        public static string ZoomIn = "ceTeZoomInButton";

        //An ID or tag for the ZoomOut button.
        public static string ZoomOut = "ceTeZoomOutButton";

        //An ID or tag for the Rotate Clockwise button.
        public static string RotateClockwise = "ceTeRotateClockwiseButton";

        //An ID or tag for the Rotate Counter-Clockwise button.
        public static string RotateCounterClockwise = "ceTeRotateCounterClockwiseButton";

        //An ID or tag for the Single Page button.
        public static string SinglePage = "ceTeSinglePageButton";

        //An ID or tag for the Single Page Continuous button.
        public static string SingleContinuous = "ceTeSingleContinuousButton";

        //An ID or tag for the Two Page button.
        public static string TwoPage = "ceTeTwoPageButton";

        //An ID or tag for the Two Page Continuous button.
        public static string TwoPageContinuous = "ceTeTwoPageContinuousButton";

        //An ID or tag for the Find button.
        public static string Find = "ceTeFindTextButton";

    }       
}

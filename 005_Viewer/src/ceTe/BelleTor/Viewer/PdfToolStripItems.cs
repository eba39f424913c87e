namespace ceTe.BelleTor.Viewer
{

    /// <summary>
    /// Provides the key names for the tool strip items.
    /// </summary>
    public class PdfToolStripItems
    {

        /// <summary>Default constructor </summary>
        internal PdfToolStripItems()
        {
        }

        /// <summary>
        /// Key string for a button to open a document.
        /// </summary>
        public static string OpenFile = "ceTeOpenButton";
        /// <summary>
        /// Key string for a button to print a document.
        /// </summary>
        public static string PrintButton = "ceTePrintButton";

        /// <summary>
        /// Key string for a button to go the first page of the document.
        /// </summary>
        public static string FirstPage = "ceTeFirstPageButton";
        /// <summary>
        /// Key string for a button to go to the previous page of the document.
        /// </summary>
        public static string PreviousPage = "ceTePreviousButton";
        /// <summary>
        /// Key string for a button to go to the next page of the document.
        /// </summary>
        public static string NextPage = "ceTeNextPageButton";
        /// <summary>
        /// Key string for a button to go to the last page of the document.
        /// </summary>
        public static string LastPage = "ceTeLastPageButton";
        /// <summary>
        /// Key string for a text box to enter the number of page to display. 
        /// </summary>
        public static string PageNumberTextBox = "ceTePageNumberTextBox";
        /// <summary>
        /// Key string for a label to display the total number of pages.
        /// </summary>
        public static string TotalPages = "ceTeTotalPageLabel";
        /// <summary>
        /// Key string for a button to go to the previous view.
        /// </summary>
        public static string PreviousView = "ceTePreviousViewButton";
        /// <summary>
        /// Key string for a button to go next view.
        /// </summary>
        public static string NextView = "ceTeNextViewButton";

        /// <summary>
        /// Key string for a button to set the mouse to pan mode. 
        /// </summary>
        /// <remarks>Pan is used to drag the document.</remarks>
        public static string Pan = "ceTePanButton";
        /// <summary>
        /// Key string for a button to set the mouse to select text mode. 
        /// </summary>
        /// <remarks>Text select is to select the text on the document.</remarks>
        public static string TextSelect = "ceTeTextSelectButton";
        /// <summary>
        /// Key string for a button to set the mouse to zoom in mode. 
        /// </summary>
        public static string MarqueeZoom = "ceTeMarqueeZoomButton";

        /// <summary>
        /// Key string for a text box to enter the zoom value of the document.
        /// </summary>
        public static string ZoomValueTextBox = "ceTeZoomValueTextBox";
        /// <summary>
        /// Key string for a combo box to list zoom values. 
        /// </summary>
        public static string ZoomLevels = "ceTeZoomLevels";
        /// <summary>
        /// Key string for a button to zoom in the document to the next higher zoom value.
        /// </summary>
        public static string ZoomIn = "ceTeZoomInButton";
        /// <summary>
        /// Key string for a button to zoom out the document to the next lower zoom value.
        /// </summary>
        public static string ZoomOut = "ceTeZoomOutButton";

        /// <summary>
        /// Key string for a button to rotate the document 90d clockwise. 
        /// </summary>
        public static string RotateClockwise = "ceTeRotateClockwiseButton";
        /// <summary>
        /// Key string for a button to rotate the document 90d counterclockwise.
        /// </summary>
        public static string RotateCounterClockwise = "ceTeRotateCounterClockwiseButton";

        /// <summary>
        /// Key string for a button to set the document page display mode to SinglePage.
        /// </summary>
        public static string SinglePage = "ceTeSinglePageButton";
        /// <summary>
        /// Key string for a button to set the document page display mode to SinglePageContinuous.
        /// </summary>
        public static string SingleContinuous = "ceTeSingleContinuousButton";

        /// <summary>
        /// Key string for a button to set the document page display mode to TwoUp.
        /// </summary>
        public static string TwoPage = "ceTeTwoPageButton";

        /// <summary>
        /// Key string for a button to set the document page display mode to TwoUpContinuous.
        /// </summary>
        public static string TwoPageContinuous = "ceTeTwoPageContinuousButton";

        /// <summary>
        /// Key string for a button to display the text search dialog box.
        /// </summary>
        public static string Find = "ceTeFindTextButton";
    }
}

namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// Provides the method of enlargement and decreasing used to display a page of a PDF document.
    /// </summary>
    public enum Zoom
    {
        /// <summary>Magnify the page to fit the whole page</summary>
        FitPage = 0, 
        /// <summary>Magnify the page to fit document width</summary>
        FitWidth = 1, 
        /// <summary>Magnify the page to fit document height</summary>
        FitHeight = 2, 
        /// <summary>Magnify the page to actual size</summary>
        ActualSize = 3, 
        /// <summary>Magnify the page by percentage.</summary>
        ZoomPercent = 4
    }
}

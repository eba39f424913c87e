namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// Provides methods to set the navigation bar on the PdfViewerControl.
    /// </summary>
    public enum NavigationPane
    {
        /// <summary>No navigation bar</summary>
        None, 
        /// <summary>Bookmark view</summary>
        Bookmark, 
        /// <summary>Page thumbnail view</summary>
        PageThumbnail
    }
}

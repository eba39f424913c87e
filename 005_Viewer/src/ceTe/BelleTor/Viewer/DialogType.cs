namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// Defines the types of dialog box that is displayed when a document is opened or printed.
    /// </summary>
    public enum DialogType
    {
        /// <summary>Open dialog box</summary>
        FileOpenDialog, 
        /// <summary>Print dialog box</summary>
        PrintDialog
    }
}

/*
 * Public delegate types for the viewer's events, each taking the sender and a matching event-args
 * object. They cover dialogs and context menus, document display and printing, file opening,
 * links, passwords, mouse input, text search, text selection, view changes and cursor mode
 * changes. Most come as -ing and -ed pairs.
 */
namespace ceTe.BelleTor.Viewer
{
    public delegate void ContextMenuShowingEventHandler(object sender, ContextMenuShowingEventArgs e);
    public delegate void DialogShowingEventHandler(object sender, DialogShowingEventArgs e);
    public delegate void DocumentDisplayingEventHandler(object sender, DocumentDisplayingEventArgs e);
    public delegate void DocumentDisplayedEventHandler(object sender, DocumentDisplayedEventArgs e);
    public delegate void DocumentPrintingEventHandler(object sender, DocumentPrintingEventArgs e);
    public delegate void DocumentPrintedEventHandler(object sender, DocumentPrintedEventArgs e);
    public delegate void ExceptionOccurredEventHandler(object sender, ExceptionOccurredEventArgs e);
    public delegate void FileOpenDialogShowingEventHandler(object sender, FileOpenDialogShowingEventArgs e);
    public delegate void FileOpenFailedEventHandler(object sender, FileOpenFailedEventArgs e);
    public delegate void FileOpenedEventHandler(object sender, FileOpenedEventArgs e);
    public delegate void FileOpeningEventHandler(object sender, FileOpeningEventArgs e);
    /// <summary>
    /// The delegate name says LinkClick, but its argument type is LinkClickedEventArgs.
    /// </summary>
    public delegate void LinkClickEventHandler(object sender, LinkClickedEventArgs e);
    public delegate void PagePrintingEventHandler(object sender, PagePrintingEventArgs e);
    public delegate void PasswordRequiredEventHandler(object sender, PasswordRequiredEventArgs e);
    /// <summary>
    /// Mouse events pass PdfViewerMouseEventArgs, not the Windows Forms mouse event arguments.
    /// </summary>
    public delegate void PdfViewerMouseEventHandler(object sender, PdfViewerMouseEventArgs e);
    public delegate void SearchDialogShowingEventHandler(object sender, SearchDialogShowingEventArgs e);
    public delegate void SearchProgressingEventHandler(object sender, SearchProgressingEventArgs e);
    public delegate void SearchedEventHandler(object sender, SearchedEventArgs e);
    public delegate void TextSelectedEventHandler(object sender, TextSelectedEventArgs e);
    public delegate void TextSelectingEventHandler(object sender, TextSelectingEventArgs e);
    public delegate void ViewChangedEventHandler(object sender, ViewChangedEventArgs e);
    public delegate void CursorModeChangedEventHandler(object sender, CursorModeChangedEventArgs e);
}

/*
 * Builds a PDF viewer control from a page canvas and a docked navigation panel, and keeps the open
 * document and the current cursor mode as shared state. Opening first raises FileOpening, then
 * loads the file with password retries, then calls Display. Display closes the previous document
 * and lets DocumentDisplaying cancel before the canvas shows the new one. Navigation, zoom,
 * display mode and rotation members check for a document and hand the work to the canvas.
 * OnViewChanged and NotifyCursorModeChanged turn reported view and cursor changes into events.
 * Those two methods, together with Display and Close, raise the public events for the host and the
 * internal ToolStrip events meant for the toolbar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// The PDF viewer control: a navigation panel and the page canvas. Open a file with Open or the
    /// toolbar (PdfToolStrip.AssociateToPdfViewer); navigation, zoom, display mode, rotation, view
    /// history and cursor modes act on the open document and raise the events below.
    /// </summary>
    [ToolboxItem(true)]
    [DisplayName("PdfViewer")]
    public partial class PdfViewer : UserControl
    {
        /// <summary>
        /// Canvas and panel are created once in the constructor and kept for the life of the
        /// control.
        /// </summary>
        private ViewerCanvas canvas;
        private PdfNavigationPanel navigationPanel;
        private PasswordDialog passwordDialog;
        /// <summary>
        /// The print dialog and the about box are created on first use, and again after being
        /// disposed.
        /// </summary>
        private PrintDialog printDialog;
        private AboutBox aboutBox;
        /// <summary>
        /// Owned here once Display assigns it; Close disposes it and sets the field back to null.
        /// </summary>
        private PdfDocument document;
        /// <summary>
        /// Mirrors the last mode passed to NotifyCursorModeChanged; the CursorMode setter does not
        /// write it.
        /// </summary>
        private CursorMode cursorMode = CursorMode.None;
        /// <summary>
        /// Folder of the last file chosen in ShowOpenDialog, offered as the starting folder next
        /// time.
        /// </summary>
        private string initialDirectory;

        /// <summary>
        /// All these delegates share the (object, EventArgs) shape, so RaiseToolStrip can invoke
        /// any of them the same way.
        /// </summary>
        internal delegate void PdfDocumentOpenedEventHandler(object sender, EventArgs e);
        internal delegate void PdfDocumentClosedEventHandler(object sender, EventArgs e);
        internal delegate void PageChangedEventHandler(object sender, EventArgs e);
        internal delegate void CursorModeChangedEventHandler(object sender, EventArgs e);
        internal delegate void PageModeChangedEventHandler(object sender, EventArgs e);
        internal delegate void ZoomValueChangedEventHandler(object sender, EventArgs e);
        internal delegate void ViewChangedEventHandler(object sender, EventArgs e);
        internal delegate void ToolStripDisposeHandler(object sender, EventArgs e);
        internal delegate void NPScrollThumbnailsEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Internal events, each raised with EventArgs.Empty, for the toolbar and other internal
        /// listeners.
        /// </summary>
        internal event PdfDocumentOpenedEventHandler ToolStripPdfDocumentOpened;
        internal event PdfDocumentClosedEventHandler ToolStripPdfDocumentClosed;
        internal event PageChangedEventHandler ToolStripPageChanged;
        internal event CursorModeChangedEventHandler ToolStripCursorModeChanged;
        internal event PageModeChangedEventHandler ToolStripPageModeChanged;
        internal event ZoomValueChangedEventHandler ToolStripZoomValueChanged;
        internal event ViewChangedEventHandler ToolStripViewChanged;
        internal event ToolStripDisposeHandler ToolStripDispose;
        internal event NPScrollThumbnailsEventHandler NPScrollThumbnails;
        internal event EventHandler PageNavigated;

        /// <summary>
        /// Public events for the host. Several of their args let the host cancel a step or change
        /// its input, and Open, Display, ShowOpenDialog, ShowSearchBar and Print read those args
        /// back.
        /// </summary>
        public event FileOpeningEventHandler FileOpening;
        public event FileOpenedEventHandler FileOpened;
        public event FileOpenFailedEventHandler FileOpenFailed;
        public event FileOpenDialogShowingEventHandler FileOpenDialogShowing;
        public event PasswordRequiredEventHandler PasswordRequired;
        public event DocumentDisplayingEventHandler DocumentDisplaying;
        public event DocumentDisplayedEventHandler DocumentDisplayed;
        public event ExceptionOccurredEventHandler ExceptionOccurred;
        public event ceTe.BelleTor.Viewer.ViewChangedEventHandler ViewChanged;
        public event ceTe.BelleTor.Viewer.CursorModeChangedEventHandler CursorModeChanged;
        public event LinkClickEventHandler LinkClick;
        public event PdfViewerMouseEventHandler PdfViewerMouseDown;
        public event PdfViewerMouseEventHandler PdfViewerMouseUp;
        public event TextSelectingEventHandler TextSelecting;
        public event TextSelectedEventHandler TextSelected;
        public event SearchDialogShowingEventHandler SearchDialogShowing;
        public event SearchProgressingEventHandler SearchProgressing;
        public event SearchedEventHandler Searched;
        public event DocumentPrintingEventHandler DocumentPrinting;
        public event DocumentPrintedEventHandler DocumentPrinted;
        public event PagePrintingEventHandler PagePrinting;
        public event ContextMenuShowingEventHandler ContextMenuShowing;
        public event DialogShowingEventHandler DialogShowing;

        public PdfViewer()
        {
            this.BackColor = Color.Gray;
            this.Size = new Size(400, 400);
            this.canvas = new ViewerCanvas(this);
            this.canvas.Dock = DockStyle.Fill;
            this.navigationPanel = new PdfNavigationPanel();
            this.navigationPanel.Dock = DockStyle.Left;
            this.navigationPanel.Attach(this);
            // The Fill canvas is added before the Left panel. WinForms docks the last-added
            // control first, so the panel takes its strip and the canvas fills the rest.
            this.Controls.Add(this.canvas);
            this.Controls.Add(this.navigationPanel);
            // Only the password dialog is made up front; the print dialog and the about box wait
            // until first needed.
            this.passwordDialog = new PasswordDialog();
        }

        #region exception reporting
        /// <summary>Raises ExceptionOccurred.</summary>
        internal void RaiseExceptionOccurred(Exception exception)
        {
            // Copied to a local so the null check and the call use the same delegate.
            ExceptionOccurredEventHandler handler = this.ExceptionOccurred;
            if (handler != null)
                handler(this, new ExceptionOccurredEventArgs(exception));
        }

        #endregion

        #region document
        /// <summary>The open document, or null.</summary>
        [Browsable(false)]
        public PdfDocument Document
        {
            get { return this.document; }
        }

        [Browsable(false)]
        public PdfNavigationPanel NavigationPanel
        {
            get { return this.navigationPanel; }
        }

        internal ViewerCanvas Canvas
        {
            get { return this.canvas; }
        }

        [Browsable(false)]
        public int PageCount
        {
            get { return this.document == null ? 0 : this.document.PageCount; }
        }

        /// <summary>Opens a PDF file; false when it could not be opened (FileOpenFailed was raised).</summary>
        public bool Open(string filePath)
        {
            // A false result also covers a FileOpening cancel, which raises no FileOpenFailed.
            return this.Open(filePath, null);
        }

        /// <summary>
        /// Opens a PDF file with a password. A missing or wrong password raises PasswordRequired (or
        /// shows the password dialog when nobody handles it) up to MaxAttempts times.
        /// </summary>
        public bool Open(string filePath, string password)
        {
            FileOpeningEventArgs opening = new FileOpeningEventArgs(filePath);
            // A handler may cancel, replace FilePath, or supply a ready PdfDocument, which skips
            // loading.
            if (this.FileOpening != null)
                this.FileOpening(this, opening);
            if (opening.Cancel)
                return false;
            filePath = opening.FilePath;
            PdfDocument newDocument = opening.PdfDocument;
            // tries counts password prompts, not load attempts.
            int tries = 0;
            int maxAttempts = 3;
            // Loops until a load succeeds, and each wrong or missing password costs one prompt.
            // With maxAttempts 3, the first load and three prompted retries can all fail; the
            // fourth failure finds tries at 3 and gives up.
            while (newDocument == null)
            {
                try
                {
                    newDocument = new PdfDocument(filePath, password);
                }
                catch (InvalidPasswordException ex)
                {
                    PasswordRequiredEventArgs args = new PasswordRequiredEventArgs();
                    // Each prompt's args start from the current limit, and the handler may raise
                    // or lower it for the rounds that follow.
                    args.MaxAttempts = maxAttempts;
                    if (tries >= maxAttempts || !this.AskPassword(args))
                    {
                        // Hitting the limit or a cancelled prompt ends the open with
                        // FileOpenFailed, carrying the password exception.
                        this.RaiseFileOpenFailed(ex);
                        return false;
                    }
                    maxAttempts = args.MaxAttempts;
                    tries++;
                    password = args.Password;
                }
                catch (Exception ex)
                {
                    // Any other load error fails at once, with no prompt.
                    this.RaiseFileOpenFailed(ex);
                    return false;
                }
            }
            // True here means the file loaded; a DocumentDisplaying cancel inside Display still
            // leaves nothing shown.
            this.Display(newDocument);
            return true;
        }

        private bool AskPassword(PasswordRequiredEventArgs args)
        {
            // A handler replaces the dialog: its Cancel stops the open, and its Password is used
            // for the next try.
            if (this.PasswordRequired != null)
            {
                this.PasswordRequired(this, args);
                return !args.Cancel;
            }
            // Cleared so the previously typed password is not offered again.
            this.passwordDialog.passwordTextBox.Text = "";
            if (this.passwordDialog.ShowDialog(this) != DialogResult.OK)
                return false;
            args.Password = this.passwordDialog.passwordTextBox.Text;
            return true;
        }

        private void RaiseFileOpenFailed(Exception ex)
        {
            // The error dialog is on by default; a handler turns it off by clearing
            // ShowFileOpenFailedDialog.
            FileOpenFailedEventArgs args = new FileOpenFailedEventArgs(ex, true);
            if (this.FileOpenFailed != null)
                this.FileOpenFailed(this, args);
            if (args.ShowFileOpenFailedDialog)
                MessageBox.Show(this, ex.Message, "File Open Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void Display(PdfDocument newDocument)
        {
            // The previous document is closed before the host is asked, so a cancelled display
            // leaves the viewer empty.
            this.Close();
            DocumentDisplayingEventArgs displaying = new DocumentDisplayingEventArgs(newDocument);
            if (this.DocumentDisplaying != null)
                this.DocumentDisplaying(this, displaying);
            if (displaying.Cancel)
            {
                // The rejected document was never stored, so it is disposed here.
                newDocument.Dispose();
                return;
            }
            // Stored before canvas.Open, so the document checks in this class already pass while
            // the canvas opens it.
            this.document = newDocument;
            this.canvas.Open(newDocument, displaying);
            if (this.DocumentDisplayed != null)
                this.DocumentDisplayed(this, new DocumentDisplayedEventArgs(newDocument));
            if (this.FileOpened != null)
                this.FileOpened(this, new FileOpenedEventArgs(newDocument));
            // The toolbar is told last, after both host events.
            this.RaiseToolStrip(this.ToolStripPdfDocumentOpened);
            if (displaying.FocusDocument)
                this.canvas.Focus();
        }

        /// <summary>Closes the open document.</summary>
        public void Close()
        {
            // With no document there is nothing to close, and no ToolStripPdfDocumentClosed event
            // is raised.
            if (this.document == null)
                return;
            this.canvas.CloseDocument();
            // The canvas lets go first, then the document is disposed.
            this.document.Dispose();
            this.document = null;
            // Reset without NotifyCursorModeChanged, so no CursorModeChanged event reports this
            // change.
            this.cursorMode = CursorMode.None;
            if (this.ToolStripPdfDocumentClosed != null)
                this.ToolStripPdfDocumentClosed(this, EventArgs.Empty);
        }

        /// <summary>Shows the file dialog (FileOpenDialogShowing first) and opens the chosen file.</summary>
        public void ShowOpenDialog()
        {
            FileOpenDialogShowingEventArgs args = new FileOpenDialogShowingEventArgs();
            // The handler sees the remembered folder and may change it before the dialog uses it.
            args.InitialDirectory = this.initialDirectory;
            if (this.FileOpenDialogShowing != null)
                this.FileOpenDialogShowing(this, args);
            if (args.Cancel)
                return;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*";
                // A null or empty folder leaves the dialog's own default.
                if (!string.IsNullOrEmpty(args.InitialDirectory))
                    dialog.InitialDirectory = args.InitialDirectory;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Only a confirmed choice updates the remembered folder; cancelling keeps the
                    // old one.
                    this.initialDirectory = Path.GetDirectoryName(dialog.FileName);
                    this.Open(dialog.FileName);
                }
            }
        }

        internal void OpenButton_Click(object sender, EventArgs e)
        {
            this.ShowOpenDialog();
        }
        #endregion

        #region navigation
        /// <summary>The one-based number of the current page (0 without a document).</summary>
        [Browsable(false)]
        public int CurrentPage
        {
            // Canvas pages are zero-based, so index 0 reads as page 1.
            get { return this.document == null ? 0 : this.canvas.CurrentPageIndex + 1; }
            set { this.GoToPage(value); }
        }

        public void GoToPage(int pageNumber)
        {
            // The one-based number is turned into the canvas's zero-based index; no range check
            // happens here.
            if (this.document != null)
                this.canvas.GoToPage(pageNumber - 1, true);
        }

        public void GoToFirstPage() { this.GoToPage(1); }
        /// <summary>
        /// Without a document, PageCount is 0 and GoToPage returns early.
        /// </summary>
        public void GoToLastPage() { this.GoToPage(this.PageCount); }

        public void GoToNextPage()
        {
            if (this.document != null)
                this.canvas.GoToPage(this.canvas.NextPageIndex(1), true);
        }

        public void GoToPreviousPage()
        {
            if (this.document != null)
                this.canvas.GoToPage(this.canvas.NextPageIndex(-1), true);
        }

        /// <summary>Scrolls by pixels (positive: down/right).</summary>
        public void ScrollBy(int dx, int dy)
        {
            if (this.document != null)
                this.canvas.ScrollBy(dx, dy);
        }

        public bool CanGoToPreviousView
        {
            // History is a chain of view nodes; at the first node Previous is null, so going back
            // is off.
            get { return this.document != null && this.canvas.CurrentViewNode != null && this.canvas.CurrentViewNode.Previous != null; }
        }

        public bool CanGoToNextView
        {
            get { return this.document != null && this.canvas.CurrentViewNode != null && this.canvas.CurrentViewNode.Next != null; }
        }

        public void GoToPreviousView()
        {
            // Steps to the neighbouring history node itself rather than applying a fresh view.
            if (this.CanGoToPreviousView)
                this.canvas.GoToHistory(this.canvas.CurrentViewNode.Previous);
        }

        public void GoToNextView()
        {
            if (this.CanGoToNextView)
                this.canvas.GoToHistory(this.canvas.CurrentViewNode.Next);
        }

        /// <summary>The current view (page, zoom, mode, orientation, scroll position).</summary>
        [Browsable(false)]
        public View CurrentView
        {
            get { return this.document == null ? null : this.canvas.GetBaseView(); }
        }

        public void GoToView(View view)
        {
            if (this.document != null && view != null)
                this.canvas.ApplyView(view, true);
        }
        #endregion

        #region zoom, mode, rotation
        /// <summary>The zoom in percent; setting it switches the zoom mode to ZoomPercent.</summary>
        [Browsable(false)]
        public float ZoomPercent
        {
            // A canvas factor of 1.5 reads as 150; the value is 0 without a document.
            get { return this.document == null ? 0 : this.canvas.ZoomFactor * 100f; }
            // Dividing by 100 turns 150 back into 1.5; the set is ignored without a document.
            set { if (this.document != null) this.canvas.SetZoomFactor(value / 100f); }
        }

        [Browsable(false)]
        public Zoom ZoomMode
        {
            get { return this.canvas.Settings.ZoomMode; }
            // Here and in the two properties below, a set without a document only stores the value
            // in the canvas settings; with a document, the canvas applies it.
            set { if (this.document != null) this.canvas.SetZoom(value); else this.canvas.Settings.ZoomMode = value; }
        }

        public void ZoomIn() { if (this.document != null) this.canvas.StepZoom(1); }
        public void ZoomOut() { if (this.document != null) this.canvas.StepZoom(-1); }

        [Browsable(false)]
        public PageDisplayMode PageDisplayMode
        {
            get { return this.canvas.Settings.DisplayMode; }
            set { if (this.document != null) this.canvas.SetDisplayMode(value); else this.canvas.Settings.DisplayMode = value; }
        }

        [Browsable(false)]
        public Orientation PageOrientation
        {
            // Rotation is kept as an int and cast to Orientation, so the values 0 to 3 that the
            // rotate methods step through map onto it.
            get { return (Orientation)this.canvas.Settings.Rotation; }
            set { if (this.document != null) this.canvas.SetRotation((int)value); else this.canvas.Settings.Rotation = (int)value; }
        }

        public void RotateClockwise() { this.PageOrientation = (Orientation)(((int)this.PageOrientation + 1) % 4); }
        /// <summary>
        /// Adding 3 instead of subtracting 1 keeps the value non-negative: counter-clockwise from 0
        /// gives 3, not -1.
        /// </summary>
        public void RotateCounterClockwise() { this.PageOrientation = (Orientation)(((int)this.PageOrientation + 3) % 4); }

        /// <summary>Where the visible part of each shown page lies in the control.</summary>
        public PageVisibleArea[] GetVisibleAreas()
        {
            // Returns an empty array, never null, when no document is open.
            return this.document == null ? new PageVisibleArea[0] : this.canvas.GetVisibleAreas();
        }
        #endregion

        #region cursor mode
        [Browsable(false)]
        public CursorMode CursorMode
        {
            get { return this.cursorMode; }
            set
            {
                // The setter only asks the canvas to switch; the field and CursorModeChanged
                // follow when NotifyCursorModeChanged runs.
                switch (value)
                {
                    case CursorMode.TextSelectionMode: this.canvas.ActivateTextSelection(); break;
                    case CursorMode.PanningMode: this.canvas.ActivatePanning(); break;
                    case CursorMode.MarqueeZoomMode: this.canvas.ActivateMarqueeZoom(); break;
                    default: this.canvas.ActivateNoneCursor(); break;
                }
            }
        }

        /// <summary>Records the new cursor mode and tells the host and the toolbar.</summary>
        internal void NotifyCursorModeChanged(CursorModeChangedEventArgs e)
        {
            // Stored both here and in the canvas settings, so the getter and the canvas agree.
            this.cursorMode = e.CursorMode;
            this.canvas.Settings.CurrentCursorMode = e.CursorMode;
            if (this.CursorModeChanged != null)
                this.CursorModeChanged(this, e);
            // The host hears first, then the toolbar.
            this.RaiseToolStrip(this.ToolStripCursorModeChanged);
        }

        internal void PanButton_Click(object sender, EventArgs e)
        {
            this.CursorMode = CursorMode.PanningMode;
        }
        #endregion

        #region search, print, about
        /// <summary>Shows the search bar (SearchDialogShowing first).</summary>
        public void ShowSearchBar()
        {
            if (this.document == null)
                return;
            SearchDialogShowingEventArgs args = new SearchDialogShowingEventArgs();
            // Starts from the bar's current match option when a bar exists, so the handler sees
            // the option in use.
            if (this.canvas.SearchBar != null)
                args.MatchOption = this.canvas.SearchBar.MatchOption;
            if (this.SearchDialogShowing != null)
                this.SearchDialogShowing(this, args);
            if (!args.Cancel)
            {
                // Shown first; the two lines after it use SearchBar without a null check.
                this.canvas.ShowSearchBar();
                this.canvas.SearchBar.SetMatchOption(args.MatchOption);
                this.canvas.SearchBar.SearchBox.Focus();
            }
        }

        /// <summary>Shows the print dialog for the open document.</summary>
        public void Print()
        {
            // Skipped when no document is open, when the document's permissions forbid printing,
            // or while this dialog is still printing.
            if (this.document == null || !this.document.Permissions.Print || (this.printDialog != null && this.printDialog.Printing))
                return;
            DialogShowingEventArgs args = new DialogShowingEventArgs(DialogType.PrintDialog);
            this.RaiseDialogShowing(args);
            if (args.Cancel)
                return;
            // Reused across calls unless it has been disposed.
            if (this.printDialog == null || this.printDialog.IsDisposed)
                this.printDialog = new PrintDialog(this);
            if (this.printDialog.ShowDialog(this) == DialogResult.OK)
                this.printDialog.PrintPages();
        }

        public void ShowAboutBox()
        {
            if (this.aboutBox == null || this.aboutBox.IsDisposed)
                this.aboutBox = new AboutBox(this);
            this.aboutBox.ShowDialog(this);
        }
        #endregion

        #region raising
        internal void RaiseToolStrip(Delegate handler)
        {
            // DynamicInvoke accepts any of the toolbar delegate types; an exception thrown in a
            // handler arrives wrapped in TargetInvocationException.
            if (handler != null)
                handler.DynamicInvoke(this, EventArgs.Empty);
        }

        /// <summary>After each move: ViewChanged to the host (history on request) and the toolbar events.</summary>
        internal void OnViewChanged(View previous, View current, bool addToHistory, bool pageChanged, bool zoomChanged, bool modeChanged)
        {
            // The host may change AddViewToHistory, so history is written only after ViewChanged
            // returns.
            ViewChangedEventArgs args = new ViewChangedEventArgs(previous, current, addToHistory);
            if (this.ViewChanged != null)
                this.ViewChanged(this, args);
            if (args.AddViewToHistory)
                this.canvas.AddToHistory(current);
            // A page change also notifies the PageNavigated and NPScrollThumbnails subscribers.
            if (pageChanged)
            {
                this.RaiseToolStrip(this.ToolStripPageChanged);
                if (this.PageNavigated != null)
                    this.PageNavigated(this, EventArgs.Empty);
                if (this.NPScrollThumbnails != null)
                    this.NPScrollThumbnails(this, EventArgs.Empty);
            }
            if (zoomChanged)
                this.RaiseToolStrip(this.ToolStripZoomValueChanged);
            if (modeChanged)
                this.RaiseToolStrip(this.ToolStripPageModeChanged);
            // The general toolbar view event is raised on every call, after the specific ones.
            this.RaiseToolStrip(this.ToolStripViewChanged);
        }

        /// <summary>
        /// Each raiser here forwards to its public event only when that event has a subscriber.
        /// </summary>
        internal void RaiseLinkClick(LinkClickedEventArgs e) { if (this.LinkClick != null) this.LinkClick(this, e); }
        internal void RaiseMouseDown(PdfViewerMouseEventArgs e) { if (this.PdfViewerMouseDown != null) this.PdfViewerMouseDown(this, e); }
        internal void RaiseMouseUp(PdfViewerMouseEventArgs e) { if (this.PdfViewerMouseUp != null) this.PdfViewerMouseUp(this, e); }
        internal void RaiseTextSelecting(TextSelectingEventArgs e) { if (this.TextSelecting != null) this.TextSelecting(this, e); }
        internal void RaiseTextSelected(TextSelectedEventArgs e) { if (this.TextSelected != null) this.TextSelected(this, e); }
        internal void RaiseSearchProgressing(SearchProgressingEventArgs e) { if (this.SearchProgressing != null) this.SearchProgressing(this, e); }
        internal void RaiseSearched(SearchedEventArgs e) { if (this.Searched != null) this.Searched(this, e); }
        internal void RaiseDocumentPrinting(DocumentPrintingEventArgs e) { if (this.DocumentPrinting != null) this.DocumentPrinting(this, e); }
        internal void RaiseDocumentPrinted(DocumentPrintedEventArgs e) { if (this.DocumentPrinted != null) this.DocumentPrinted(this, e); }
        internal void RaisePagePrinting(PagePrintingEventArgs e) { if (this.PagePrinting != null) this.PagePrinting(this, e); }
        internal void RaiseContextMenuShowing(ContextMenuShowingEventArgs e) { if (this.ContextMenuShowing != null) this.ContextMenuShowing(this, e); }
        internal void RaiseDialogShowing(DialogShowingEventArgs e) { if (this.DialogShowing != null) this.DialogShowing(this, e); }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The toolbar is told first, while the document is still open.
                    if (this.ToolStripDispose != null)
                        this.ToolStripDispose(this, EventArgs.Empty);
                    this.Close();
                    this.passwordDialog.Dispose();
                }
                finally
                {
                    // Placed in finally so the base class is disposed even when closing the
                    // document or disposing the dialog throws.
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }
    }
}

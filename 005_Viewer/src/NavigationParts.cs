/*
 * Builds and drives a viewer's side navigation panel: a left icon bar, a pane that shows either a
 * bookmark tree or a grid of page thumbnails, and a grip on the right edge that resizes the open
 * panel. PdfNavigationPanel.Attach wires the bar's buttons and the viewer's document-opened and
 * document-closed events to ShowPane and ShowDocumentPane, which expand the panel and have
 * NavigationPaneView build one view, or collapse it back to the bar's width. ThumbnailControl
 * renders pages on a background thread into an array of PNG streams and maps scroll offsets and
 * points to page indexes in a column grid. BookmarkPanel lays out one BookmarkItem row per shown
 * entry, creating children on first expand, and NavigationScrollPanel sizes its scroll bars from
 * the tree's reported content size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ceTe.BelleTor.Viewer;

namespace ceTe.BelleTor.Viewer
{
	/// <summary>The navigation panel: icon bar, the bookmark or thumbnail pane, resize grip.</summary>
	public partial class PdfNavigationPanel
	{
		/// <summary>
		/// Starts hidden at width 200, with icons kept on expand and the minimize button enabled;
		/// both flags are read by pvtProcessButtonPanelVisibility.
		/// </summary>
		private void InitializeComponent()
		{
			this.Width = 200;
			this.Visible = false;
			this._ShowNavigationIconsOnExpand = true;
			this._ShowShrinkIcon = true;
			this.Load += new EventHandler(this.OnNavigationPanelLoad);
			this.boolIs_Initialized = true;
		}

		/// <summary>
		/// Four-pixel strip docked on the right edge; dragging it with the left button changes the
		/// panel width through OnGripMouseMove.
		/// </summary>
		private Panel resizeGrip;
		/// <summary>
		/// Width the panel takes each time Expand runs; OnGripMouseMove updates it, so a dragged
		/// size survives collapsing and reopening.
		/// </summary>
		private int expandedWidth = 260;
		/// <summary>
		/// X of the mouse inside the grip when the button went down; each move adds the distance
		/// from it to the current width.
		/// </summary>
		private int resizeStartX;

		/// <summary>Builds the button bar, the pane view and the resize grip; the panel shows once a document is open.</summary>
		internal void Attach(PdfViewer viewer)
		{
			this.oPdfViewer = viewer;
			this.oButtonPanel = new NavigationButtonBar(viewer);
			this.oButtonPanel.Dock = DockStyle.Left;
			this.oButtonPanel.Attach(this, viewer);
			this.oShowPanel = new NavigationPaneView(viewer, this.oButtonPanel, this);
			this.oShowPanel.Dock = DockStyle.Fill;
			// The pane stays hidden until Expand shows it.
			this.oShowPanel.Visible = false;
			this.resizeGrip = new Panel();
			this.resizeGrip.Dock = DockStyle.Right;
			this.resizeGrip.Width = 4;
			this.resizeGrip.Cursor = Cursors.VSplit;
			this.resizeGrip.BackColor = Color.DarkGray;
			this.resizeGrip.Visible = false;
			// Only the press position is stored here; the width changes on mouse move.
			this.resizeGrip.MouseDown += delegate(object s, MouseEventArgs e) { this.resizeStartX = e.X; };
			this.resizeGrip.MouseMove += new MouseEventHandler(this.OnGripMouseMove);
			// Added in reverse dock order: WinForms docks the last added control first, so the bar
			// takes the left edge, the grip the right edge, and the pane fills what is left
			// between them.
			this.Controls.Add(this.oShowPanel);
			this.Controls.Add(this.resizeGrip);
			this.Controls.Add(this.oButtonPanel);
			// Both buttons go through ButtonClicked, so clicking the button of the pane already
			// open closes it.
			this.oButtonPanel.BookmarksClicked += delegate { this.ButtonClicked(NavigationPane.Bookmark); };
			this.oButtonPanel.ThumbnailsClicked += delegate { this.ButtonClicked(NavigationPane.PageThumbnail); };
			this.oShowPanel.MinimizeClicked += delegate { this.NavigationButtonClickHandler(); };
			this.oShowPanel.PaneMouseMoved += new MouseEventHandler(this.OnNavigationPanelMouseMove);
			this.oShowPanel.PaneMouseLeft += new EventHandler(this.OnNavigationPanelMouseLeave);
			// Opening and closing a document both route to ReloadNavigation;
			// DisposeNavigationPanel removes these same two handlers.
			viewer.ToolStripPdfDocumentOpened += new PdfViewer.PdfDocumentOpenedEventHandler(this.ReloadNavigation);
			viewer.ToolStripPdfDocumentClosed += new PdfViewer.PdfDocumentClosedEventHandler(this.ReloadNavigation);
			// Collapsed width is the bar's width alone.
			this.Width = this.oButtonPanel.Width;
			// The icon images are blank placeholders, so the buttons carry a short caption.
			foreach (Control button in this.oButtonPanel.Controls)
			{
				button.Font = new Font(FontFamily.GenericSansSerif, 9, GraphicsUnit.Pixel);
				// Every control in the bar is treated as a button: the one named BookmarksButton
				// gets the bookmarks caption, any other gets Pages.
				button.Text = button.Name == "BookmarksButton" ? "Book-\nmarks" : "Pages";
			}
		}

		/// <summary>Shows a pane; a click on the button of the pane already shown closes it.</summary>
		internal void ShowPane(NavigationPane pane)
		{
			// The current _Visible flag is passed on unchanged; ShowDocumentPane is where that
			// flag is set.
			this.ProcessThumbnailsEvent(true, pane, this._Visible, pane == NavigationPane.PageThumbnail);
		}

		private void ButtonClicked(NavigationPane pane)
		{
			// Example: bookmarks open and Bookmarks clicked gives None and collapses; thumbnails
			// open and Bookmarks clicked switches panes; collapsed and any button clicked opens
			// that pane.
			this.ShowPane(this.boolIs_Expanded && this._VisibleNavigationPane == pane ? NavigationPane.None : pane);
		}

		private void OnGripMouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;
			// Width follows the drag distance, clamped between bar width plus 120 and 800.
			// Example: bar 40, width 260, pressed at X 2, moved to X 52: 260 + 50 = 310, inside
			// 160..800.
			int width = Math.Max(this.oButtonPanel.Width + 120, Math.Min(this.Width + e.X - this.resizeStartX, 800));
			// With a viewer, the width also stays 100 pixels short of the viewer's width, but
			// never under bar plus 120; in a narrow viewer that lower bound wins.
			if (this.oPdfViewer != null)
				width = Math.Min(width, Math.Max(this.oButtonPanel.Width + 120, this.oPdfViewer.Width - 100));
			// Stored in expandedWidth as well, so the next Expand reopens at this size.
			this.expandedWidth = this.Width = width;
		}

		/// <summary>The icon bar hides while a pane is open unless ShowNavigationIconsOnExpand; the minimize button follows ShowShrinkIcon.</summary>
		private void pvtProcessButtonPanelVisibility()
		{
			// Can run before Attach has built the bar; then it does nothing.
			if (this.oButtonPanel == null)
				return;
			// Example: collapsed always shows the bar; expanded shows it only when
			// _ShowNavigationIconsOnExpand is true.
			this.oButtonPanel.Visible = !this.boolIs_Expanded || this._ShowNavigationIconsOnExpand;
			this.oShowPanel.SetRestoreButtonVisible(this._ShowShrinkIcon);
		}

		/// <summary>After a document opens or closes: the panel shows the pane the document asks for (or none).</summary>
		private void ShowDocumentPane()
		{
			PdfDocument document = this.oPdfViewer.Document;
			// The previous view is reset first, whichever branch follows.
			this.oShowPanel.ResetView();
			if (document == null)
			{
				// Without a document: collapse to the bar, disable its buttons and mark the panel
				// not visible.
				this.ProcessDefault(false, false, false);
				this.oButtonPanel.DisableButtons();
				this._Visible = false;
				return;
			}
			this._Visible = true;
			this.oButtonPanel.EnableButtons();
			// A document that names no pane maps to None.
			NavigationPane pane = document.VisibleNavigationPane.HasValue ? document.VisibleNavigationPane.Value : NavigationPane.None;
			this.ProcessThumbnailsEvent(true, pane, true, pane == NavigationPane.PageThumbnail);
		}

		/// <summary>
		/// Shared by both pane handlers; the expanded flag is set before
		/// pvtProcessButtonPanelVisibility reads it, so the bar hides when icons are not kept on
		/// expand.
		/// </summary>
		private void Expand()
		{
			this.boolIs_Expanded = true;
			this.Width = this.expandedWidth;
			this.resizeGrip.Visible = true;
			this.oShowPanel.Visible = true;
			this.pvtProcessButtonPanelVisibility();
		}

		private void ProcessBookmarkEvent(bool showPanel, bool navPanelVisible, bool isThumbnail)
		{
			// Expands, builds the bookmark tree in the pane, then updates which bar button looks
			// active.
			this.Expand();
			this.oShowPanel.ShowBookmarks();
			this.oButtonPanel.UpdateActiveButton();
		}

		private void ProcessTheThumbnails(bool showPanel, bool navPanelVisible, bool isThumbnail)
		{
			// Same steps as ProcessBookmarkEvent, with the thumbnail view.
			this.Expand();
			this.oShowPanel.ShowThumbnails();
			this.oButtonPanel.UpdateActiveButton();
		}

		/// <summary>No pane: only the icon bar stays.</summary>
		private void ProcessDefault(bool showPanel, bool navPanelVisible, bool isThumbnail)
		{
			// Cleared before pvtProcessButtonPanelVisibility runs at the end, so the icon bar is
			// shown again even when ShowNavigationIconsOnExpand is false.
			this.boolIs_Expanded = false;
			this.oShowPanel.ResetView();
			this.oShowPanel.Visible = false;
			this.resizeGrip.Visible = false;
			this.Width = this.oButtonPanel.Width;
			this.oButtonPanel.UpdateActiveButton();
			this.pvtProcessButtonPanelVisibility();
		}

		/// <summary>The pane's minimize button.</summary>
		private void NavigationButtonClickHandler()
		{
			this.ShowPane(NavigationPane.None);
		}

		/// <summary>
		/// Skips the viewer and bar steps when Attach never ran; delegate removal matches by target
		/// and method, so fresh delegate instances remove the earlier ones.
		/// </summary>
		private void DisposeNavigationPanel()
		{
			this.Load -= new EventHandler(this.OnNavigationPanelLoad);
			if (this.oPdfViewer != null)
			{
				this.oPdfViewer.ToolStripPdfDocumentOpened -= new PdfViewer.PdfDocumentOpenedEventHandler(this.ReloadNavigation);
				this.oPdfViewer.ToolStripPdfDocumentClosed -= new PdfViewer.PdfDocumentClosedEventHandler(this.ReloadNavigation);
			}
			if (this.oButtonPanel != null)
				this.oButtonPanel.DetachClickHandlers();
		}
	}
}


internal partial class NavigationPaneView
{
    /// <summary>
    /// Top edge, in pixels, of the bookmark or thumbnail view inside the pane; OnShowPanelResize
    /// and AdjustShowPanelThumbnailSize both use it.
    /// </summary>
    private const int ContentTop = 51;

    /// <summary>The bookmark tree of the open document.</summary>
    internal void ShowBookmarks()
    {
        ResetView();
        TitleLabel.Text = "Bookmarks";
        SetMenuFor(false);
        // A new scroll panel is built on each call; the tree is loaded only after
        // OnShowPanelResize gives it bounds, so its first layout uses the real width.
        myScrollPanel = new NavigationScrollPanel(myPdfViewer, myNavPanel);
        // The tree gets the pane's menu, so a right click on a row reaches it through
        // BookmarkItem.HandleMouseDown and BookmarkPanel.ShowMenu.
        myScrollPanel.BookmarkPanel.ContextMenu = NavigationContextMenu;
        Controls.Add(myScrollPanel);
        ScrollArea = myScrollPanel;
        OnShowPanelResize(this, EventArgs.Empty);
        PdfDocument document = myPdfViewer.Document;
        if (document != null)
            myScrollPanel.BookmarkPanel.LoadBookmarks(document.Bookmarks);
    }

    /// <summary>Small pages of the open document.</summary>
    internal void ShowThumbnails()
    {
        ResetView();
        TitleLabel.Text = "Page Thumbnails";
        SetMenuFor(true);
        // Passes the pane's current size; the thumbnail control is reused when myThumbsControl is
        // still set.
        AdjustShowPanelThumbnailSize(this.Size);
    }

    internal NavigationScrollPanel ScrollPanel { get { return myScrollPanel; } }
    internal ThumbnailControl Thumbnails { get { return myThumbsControl; } }
    internal ContextMenu PaneMenu { get { return NavigationContextMenu; } }

    /// <summary>
    /// Shows the thumbnail-size items only for thumbnails and the go-to and text-size items only
    /// for bookmarks; also styles the pane and the restore button.
    /// </summary>
    private void SetMenuFor(bool thumbnails)
    {
        BackColor = Color.FromArgb(230, 230, 230);
        oRestoreButton.Text = "\u00ab";
        oRestoreButton.Font = new Font(FontFamily.GenericSansSerif, 9, GraphicsUnit.Pixel);
        EnlargeThumbnails.Visible = ReduceThumbnails.Visible = thumbnails;
        GoToBookmark.Visible = BookmarkTextSizeMenu.Visible = !thumbnails;
    }

    private void OnShowPanelResize(object sender, EventArgs e)
    {
        // Keeps the restore button 6 pixels from the right edge and the title filling the space
        // left of it. Example: width 200, button 20 wide gives button left 174 and title width
        // 170.
        oRestoreButton.Left = Math.Max(0, Width - oRestoreButton.Width - 6);
        TitleLabel.Width = Math.Max(0, oRestoreButton.Left - 4);
        TitleLabel.Left = 4;
        // The bookmark scroll panel wins when both views are set; a disposed view is skipped.
        Control area = (Control)myScrollPanel ?? myThumbsControl;
        if (area != null && !area.IsDisposed)
            area.SetBounds(0, ContentTop, Math.Max(1, Width), Math.Max(1, Height - ContentTop));
    }

    private void ShowPanel_Bookmark(object sender, EventArgs e)
    {
        if (myScrollPanel != null)
            myScrollPanel.BookmarkPanel.GoToSelected();
    }

    /// <summary>
    /// Each menu item is paired with a pixel size; SetTextSize unchecks all three first so exactly
    /// one stays checked.
    /// </summary>
    private void OnSmallTextSizeClick(object sender, EventArgs e) { SetTextSize(SmallTextSize, 10); }
    private void OnMediumTextSizeClick(object sender, EventArgs e) { SetTextSize(MediumTextSize, 12); }
    private void OnLargeTextSizeClick(object sender, EventArgs e) { SetTextSize(LargeTextSize, 15); }

    private void SetTextSize(MenuItem item, int pixels)
    {
        SmallTextSize.Checked = MediumTextSize.Checked = LargeTextSize.Checked = false;
        item.Checked = true;
        if (myScrollPanel != null)
            myScrollPanel.BookmarkPanel.SetTextSize(pixels);
    }

    /// <summary>The thumbnails follow the page shown.</summary>
    private void OnNPScrollThumbnails(object sender, EventArgs e)
    {
        ThumbnailControl thumbs = myThumbsControl;
        // Nothing happens when no thumbnail control exists or it was disposed.
        if (thumbs != null && !thumbs.IsDisposed)
            thumbs.EnsureSelectedVisible();
    }

    /// <summary>(Re)creates the thumbnail view at the shared thumbnail size below the title.</summary>
    private void AdjustShowPanelThumbnailSize(Size size)
    {
        // Created once; later calls only move it and scroll the selection into view.
        if (myThumbsControl == null)
        {
            myThumbsControl = new ThumbnailControl(myPdfViewer, myPdfViewer.Canvas, ScaledVisibleThumbnailSize);
            myThumbsControl.MouseClick += new MouseEventHandler(ShowPanelMouseClick);
            Controls.Add(myThumbsControl);
        }
        ScrollArea = myThumbsControl;
        // Height leaves out the ContentTop band. Example: size 260x600 gives bounds 0, 51, 260,
        // 549.
        myThumbsControl.SetBounds(0, ContentTop, Math.Max(1, size.Width), Math.Max(1, size.Height - ContentTop));
        myThumbsControl.Shown = true;
        myThumbsControl.EnsureSelectedVisible();
    }
}

internal partial class ThumbnailControl
{
    private ceTe.BelleTor.Viewer.PdfDocument _Document;

    internal ThumbnailControl(ceTe.BelleTor.Viewer.PdfViewer viewer, ViewerCanvas canvas, Size thumbnailSize)
    {
        // Tracks whether construction finished; on any exception the finally block disposes the
        // partly built control and the exception still propagates.
        bool ok = false;
        try
        {
            InitializeComponent();
            _Viewer = viewer;
            _Canvas = canvas;
            _Document = viewer.Document;
            _ThumbnailSize = thumbnailSize;
            // One stream slot per page, null until RenderThumbnail fills it; with no document the
            // array is empty and IsRendered is false for every index.
            _Thumbnails = new MemoryStream[_Document == null ? 0 : _Document.PageCount];
            // CurrentPage counts from 1, the selection from 0; page 0 or less clamps to index 0.
            _SelectedIndex = Math.Max(0, viewer.CurrentPage - 1);
            // A one-by-one grid until HandleSizeChanged computes the real one.
            _Columns = _Rows = 1;
            DoubleBuffered = true;
            _Viewer.PageNavigated += OnPageNavigated;
            _Running = true;
            _ReloadRequested = true;
            // The loader thread starts last, after every field is set; as a background thread it
            // does not keep the process alive.
            _LoaderThread = new Thread(LoadThumbnails) { IsBackground = true, Name = "Thumbnails" };
            _LoaderThread.Start();
            ok = true;
        }
        finally
        {
            if (!ok) base.Dispose(true);
        }
    }

    internal Size ThumbnailSize { get { return _ThumbnailSize; } }
    internal int SelectedIndex { get { return _SelectedIndex; } }

    /// <summary>Whether a page's small image is ready.</summary>
    internal bool IsRendered(int index)
    {
        // Any index outside the page range reports false instead of throwing.
        return index >= 0 && index < _Thumbnails.Length && _Thumbnails[index] != null;
    }

    /// <summary>Arrows move the selection and show that page.</summary>
    private void HandleKey(KeyEventArgs e)
    {
        int before = _SelectedIndex;
        switch (e.KeyCode)
        {
            case Keys.Left: SelectPrevious(); break;
            case Keys.Up: SelectPreviousRow(); break;
            // Right moves one index and Down one row (_Columns indexes); both stop at the last
            // page. Example: 3 columns, 10 pages, selection 8: Down gives min(9, 11) = 9.
            case Keys.Right: _SelectedIndex = Math.Min(_Thumbnails.Length - 1, _SelectedIndex + 1); break;
            case Keys.Down: _SelectedIndex = Math.Min(_Thumbnails.Length - 1, _SelectedIndex + _Columns); break;
            // Setting before to -1 makes the check below succeed, so Enter shows the selected page
            // again.
            case Keys.Enter: before = -1; break;
            // Other keys leave the selection and page alone.
            default: return;
        }
        if (_SelectedIndex != before)
        {
            // GoToPage takes a page number counted from 1.
            _Viewer.GoToPage(_SelectedIndex + 1);
            EnsureSelectedVisible();
        }
    }

    /// <summary>Columns and rows that fit, the scroll ranges, and a reload of the visible thumbnails.</summary>
    private void HandleSizeChanged(object sender, EventArgs e)
    {
        // Skipped until thumbnails exist and the size is positive, which also keeps the divisions
        // below from dividing by zero.
        if (_Thumbnails == null || _ThumbnailSize.Width <= 0 || _ThumbnailSize.Height <= 0)
            return;
        Rectangle client = ClientRectangle;
        // The vertical bar's width is reserved whether or not it is enabled.
        _AvailableWidth = Math.Max(1, client.Width - _VScrollBar.Width);
        // Example: available 250, thumbnail width 120 gives 2 columns; available 100 still gives
        // 1.
        _Columns = Math.Max(1, _AvailableWidth / _ThumbnailSize.Width);
        // A thumbnail wider than the area shows the horizontal bar over that width; otherwise the
        // horizontal offset resets to 0.
        bool wide = _ThumbnailSize.Width > _AvailableWidth;
        _HScrollBar.Visible = wide;
        if (wide)
        {
            _HScrollBar.Maximum = _ThumbnailSize.Width;
            _HScrollBar.LargeChange = _AvailableWidth;
        }
        else
            _HorizontalOffset = 0;
        // The horizontal bar's height is taken off only while it is shown.
        int viewHeight = Math.Max(1, client.Height - (wide ? _HScrollBar.Height : 0));
        _Rows = Math.Max(1, viewHeight / _ThumbnailSize.Height);
        // Rows needed, rounded up, times row height. Example: 10 pages, 3 columns, height 150: (10
        // + 2) / 3 = 4 rows, 600 pixels.
        int content = ((_Thumbnails.Length + _Columns - 1) / _Columns) * _ThumbnailSize.Height;
        _VScrollBar.Maximum = Math.Max(0, content);
        _VScrollBar.LargeChange = Math.Max(1, viewHeight);
        _VScrollBar.Enabled = content > viewHeight;
        // Reapplies the current position against the new ranges before the repaint.
        ScrollTo(_ScrollPosition);
        _ReloadRequested = true;
        Invalidate();
    }

    /// <summary>Renders one page into the small image (on the loader thread, under the engine lock so the document stays open).</summary>
    private unsafe void RenderThumbnail(int pageNumber)
    {
        SizeF page = _Document.GetPageSize(pageNumber);
        // Rotation is masked to its low two bits; odd values swap the page's width and height
        // before scaling.
        int rotation = _Canvas.Settings.Rotation & 3;
        if (rotation % 2 == 1)
            page = new SizeF(page.Height, page.Width);
        // Fits the page inside the thumbnail with 16 pixels of width and 30 of height held back.
        // Example: thumbnail 120x150, page 612x792: min(104/612, 120/792) = 0.1515, image 92x120.
        float scale = Math.Min((_ThumbnailSize.Width - 16) / page.Width, (_ThumbnailSize.Height - 30) / page.Height);
        int width = Math.Max(1, (int)(page.Width * scale)), height = Math.Max(1, (int)(page.Height * scale));
        // One extra pixel each way so the gray border drawn at width and height still lands inside
        // the bitmap.
        using (Bitmap bitmap = new Bitmap(width + 1, height + 1))
        {
            lock (Backend.Sync)
            {
                RenderWorker worker = _Canvas.Worker;
                // Checked under the lock: the render stops if loading was stopped or the canvas
                // worker no longer holds this document.
                if (!_Running || worker == null || worker.Document != _Document)
                    return;
                using (Graphics g = Graphics.FromImage(bitmap))
                using (PageTextHandle handle = new PageTextHandle(_Document, pageNumber))
                {
                    g.Clear(Color.White);
                    DeviceContext dc = DeviceContext.Create(g, width, height);
                    try
                    {
                        handle.RenderPage(&dc, 0, 0, width, height, rotation, 1);
                    }
                    finally
                    {
                        // Released in finally, so a failed render still frees the device context.
                        dc.Release();
                    }
                    g.DrawRectangle(Pens.Gray, 0, 0, width, height);
                }
            }
            // PNG encoding runs after the lock is released; storing the stream in the page's slot
            // is what makes IsRendered true.
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            _Thumbnails[pageNumber] = stream;
        }
    }

    private void OnPageNavigated(object sender, EventArgs e)
    {
        // Keeps the selection in step with the viewer's current page and scrolls it into view.
        _SelectedIndex = Math.Max(0, _Viewer.CurrentPage - 1);
        EnsureSelectedVisible();
    }

    /// <summary>Scrolls so the selected thumbnail is in view.</summary>
    internal void EnsureSelectedVisible()
    {
        if (_Columns <= 0 || _ThumbnailSize.Height <= 0)
            return;
        // Row of the selection times row height gives its top. Example: index 7, 3 columns, height
        // 150: top 300; with scroll 0 and a 400 view, 450 > 400, so it scrolls to 50.
        int top = (_SelectedIndex / _Columns) * _ThumbnailSize.Height;
        int view = _VScrollBar.LargeChange;
        if (top < _ScrollPosition)
            ScrollTo(top);
        else if (top + _ThumbnailSize.Height > _ScrollPosition + view)
            ScrollTo(top + _ThumbnailSize.Height - view);
        _ReloadRequested = true;
        Invalidate();
    }

    /// <summary>The mouse wheel scrolls the thumbnails.</summary>
    internal void Navigate(EventArgs e)
    {
        // Only mouse events carry a wheel delta; anything else is ignored.
        MouseEventArgs mouse = e as MouseEventArgs;
        if (mouse == null)
            return;
        // One wheel notch (delta 120) scrolls half a thumbnail. Example: delta -120, height 150:
        // the position grows by 75.
        ScrollTo(_ScrollPosition - mouse.Delta * _ThumbnailSize.Height / 240);
        _ReloadRequested = true;
        Invalidate();
    }

    /// <summary>The thumbnail index under a point, or -1.</summary>
    internal int IndexAt(Point point)
    {
        // ct is the left edge of the first column: minus the horizontal offset when a thumbnail is
        // wider than the client area, else the margin centring the columns. Example: available
        // 250, two 120 columns: (250 - 240) / 2 = 5.
        int ct = (_ThumbnailSize.Width > ClientRectangle.Width) ? -_HorizontalOffset : Math.Max(0, (_AvailableWidth - _ThumbnailSize.Width * _Columns) / 2);
        int column = (point.X - ct) / _ThumbnailSize.Width;
        // Checked apart from the division, since points just left of ct would truncate to column
        // 0.
        if (point.X < ct || column >= _Columns)
            return -1;
        // Rows count from the scrolled top. Example: Y 100, scroll 300, height 150, 3 columns,
        // column 1: row 2, index 7; past the last page gives -1.
        int index = ((point.Y + _ScrollPosition) / _ThumbnailSize.Height) * _Columns + column;
        return index < _Thumbnails.Length ? index : -1;
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Navigate(e);
    }

    /// <summary>A left click on a thumbnail goes to its page.</summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Takes focus so later key presses go to this control, even when the click misses a
        // thumbnail.
        Focus();
        int index = IndexAt(e.Location);
        if (index < 0 || e.Button != MouseButtons.Left)
            return;
        _SelectedIndex = index;
        _Viewer.GoToPage(index + 1);
        Invalidate();
    }
}

internal partial class BookmarkItem
{
    /// <summary>
    /// Glyphs are drawn once and shared by every item.
    /// </summary>
    private static Image PlusImage = MakeGlyph(true), MinusImage = MakeGlyph(false), PageImage = MakePageIcon();
    /// <summary>
    /// Child rows, empty until the first Toggle builds them.
    /// </summary>
    internal readonly List<BookmarkItem> Children = new List<BookmarkItem>();
    internal bool Expanded;
    /// <summary>
    /// Nesting level, 0 for top entries; BookmarkPanel indents 16 pixels per level.
    /// </summary>
    internal int Depth;
    private bool selected;

    internal BookmarkItem(BookmarkPanel panel, ceTe.BelleTor.Viewer.Bookmark bookmark, BookmarkItem parent)
    {
        _Panel = panel;
        _Bookmark = bookmark;
        _ParentItem = parent;
        Depth = parent == null ? 0 : parent.Depth + 1;
        _ItemColor = Color.White;
        BackColor = Color.White;
        _Image1 = PlusImage;
        _Image2 = MinusImage;
        _Image3 = PageImage;
        _ToolTip = new ToolTip();
        _ToggleBox = new PictureBox { Size = new Size(16, 16), Location = new Point(2, 2), SizeMode = PictureBoxSizeMode.CenterImage };
        _IconBox = new PictureBox { Size = new Size(16, 16), Location = new Point(20, 2), Image = _Image3, SizeMode = PictureBoxSizeMode.CenterImage };
        _Label = new Label { AutoSize = true, Location = new Point(40, 3), Text = bookmark.Title, BackColor = Color.White, Font = panel.Font };
        // The expand box shows only for entries that have children; it starts with the plus glyph.
        _ToggleBox.Visible = bookmark.ChildBookmarks.Count > 0;
        _ToggleBox.Image = _Image1;
        _ToolTip.SetToolTip(_Label, bookmark.Title);
        Controls.AddRange(new Control[] { _ToggleBox, _IconBox, _Label });
        _ToggleBox.Click += new EventHandler(OnToggleClick);
        _ToggleBox.MouseDown += new MouseEventHandler(OnToggleMouseDown);
        _Label.MouseEnter += new EventHandler(OnLabelMouseEnter);
        _Label.MouseLeave += new EventHandler(OnLabelMouseLeave);
        _Label.Click += new EventHandler(OnLabelClick);
        _Label.MouseDown += new MouseEventHandler(OnLabelMouseDown);
        _IconBox.MouseDown += new MouseEventHandler(OnIconMouseDown);
        Paint += new PaintEventHandler(OnItemPaint);
        MouseDown += new MouseEventHandler(HandleMouseDown);
        KeyDown += new KeyEventHandler(HandleKeyDown);
    }

    private static Image MakeGlyph(bool plus)
    {
        // A 9x9 gray box with a horizontal bar; plus adds the vertical bar.
        Bitmap b = new Bitmap(9, 9);
        using (Graphics g = Graphics.FromImage(b))
        {
            g.Clear(Color.White);
            g.DrawRectangle(Pens.Gray, 0, 0, 8, 8);
            g.DrawLine(Pens.Black, 2, 4, 6, 4);
            if (plus) g.DrawLine(Pens.Black, 4, 2, 4, 6);
        }
        return b;
    }

    private static Image MakePageIcon()
    {
        Bitmap b = new Bitmap(12, 14);
        using (Graphics g = Graphics.FromImage(b))
        {
            g.Clear(Color.Transparent);
            g.FillRectangle(Brushes.White, 0, 0, 11, 13);
            g.DrawRectangle(Pens.SteelBlue, 0, 0, 11, 13);
            // Draws three text lines, at y 3, 6 and 9.
            for (int y = 3; y < 12; y += 3) g.DrawLine(Pens.LightSteelBlue, 2, y, 9, y);
        }
        return b;
    }

    internal bool IsSelected
    {
        get { return selected; }
        // Selection shows only as the label's background colour.
        set { selected = value; _Label.BackColor = value ? Color.LightSteelBlue : Color.White; }
    }

    /// <summary>
    /// Label's right edge plus 8 pixels; RefreshLayout uses it for the row width and the tree's
    /// content width.
    /// </summary>
    internal int PreferredItemWidth { get { return _Label.Left + _Label.PreferredWidth + 8; } }

    internal void SetTextFont(Font font) { _Label.Font = font; }

    /// <summary>Expands or collapses the children (made when first shown).</summary>
    internal void Toggle()
    {
        // Entries without children do nothing.
        if (_Bookmark.ChildBookmarks.Count == 0)
            return;
        // Children are built on the first expand and kept; later toggles only flip Expanded. Each
        // child links to the one before it through _PreviousItem.
        if (Children.Count == 0)
        {
            BookmarkItem previous = null;
            foreach (ceTe.BelleTor.Viewer.Bookmark child in _Bookmark.ChildBookmarks)
            {
                BookmarkItem item = _Panel.CreateItem(child, this);
                item._PreviousItem = previous;
                previous = item;
                Children.Add(item);
            }
        }
        Expanded = !Expanded;
        _ToggleBox.Image = Expanded ? _Image2 : _Image1;
        // RefreshLayout recomputes which rows show and where.
        _Panel.RefreshLayout();
    }

    private void OnToggleClick(object sender, EventArgs e) { Toggle(); }
    /// <summary>
    /// Clicks on the box or label hand focus to the panel.
    /// </summary>
    private void OnToggleMouseDown(object sender, MouseEventArgs e) { _Panel.Focus(); }
    private void OnLabelMouseEnter(object sender, EventArgs e) { _Label.ForeColor = Color.Blue; }
    private void OnLabelMouseLeave(object sender, EventArgs e) { _Label.ForeColor = SystemColors.ControlText; }
    private void OnLabelClick(object sender, EventArgs e) { _Panel.Focus(); }
    private void OnLabelMouseDown(object sender, MouseEventArgs e) { HandleMouseDown(sender, e); }
    private void OnIconMouseDown(object sender, MouseEventArgs e) { HandleMouseDown(sender, e); }

    /// <summary>Left: select and go to the bookmark's page; right: select and show the pane menu.</summary>
    private void HandleMouseDown(object sender, MouseEventArgs e)
    {
        BookmarkEventArgs args = new BookmarkEventArgs();
        args.Item = this;
        // Every button selects the row first.
        _Panel.Select(this);
        if (e.Button == MouseButtons.Right)
        {
            // Right click: the point is converted from the clicked child control to panel
            // coordinates, the menu shows there, and no navigation follows.
            Control source = sender as Control ?? this;
            _Panel.ShowMenu(_Panel.PointToClient(source.PointToScreen(e.Location)));
            return;
        }
        // Any button other than right goes on to OnSelected.
        OnSelected(this, args);
    }

    /// <summary>The dotted tree line to the parent's column.</summary>
    private void DrawItem(Graphics g)
    {
        // Top-level rows and a panel whose pen was released draw no line.
        if (_ParentItem == null || _Panel.LinePen == null)
            return;
        // Runs at mid-height from the row's left edge to the toggle box.
        g.DrawLine(_Panel.LinePen, 0, Height / 2, _ToggleBox.Left, Height / 2);
    }
}

internal partial class NavigationScrollPanel
{
    /// <summary>
    /// Vertical scrolling goes straight to the tree's OnScrolled; both the tree's ContentChanged
    /// and this panel's Resize recompute the bars.
    /// </summary>
    private void InitializeComponent()
    {
        BackColor = Color.White;
        _VScrollBar = new VScrollBar { Dock = DockStyle.Right };
        _HScrollBar = new HScrollBar { Dock = DockStyle.Bottom };
        _Panel = new BookmarkPanel(_Viewer, _NavigationPanel, this);
        Controls.Add(_Panel);
        Controls.Add(_VScrollBar);
        Controls.Add(_HScrollBar);
        _VScrollBar.Scroll += new ScrollEventHandler(_Panel.OnScrolled);
        _HScrollBar.Scroll += new ScrollEventHandler(OnHorizontalScroll);
        _Panel.ContentChanged += new BookmarkPanel.ContentChangedHandler(OnContentChanged);
        Resize += new EventHandler(OnContentChanged);
    }

    /// <summary>Scroll ranges from the tree's size; the tree fills the area left of and above the bars.</summary>
    private void OnContentChanged(object sender, EventArgs e)
    {
        if (_Panel == null)
            return;
        // The view is the client area minus both bars' sizes, even when a bar is disabled.
        // Example: client 200x400 with 17-pixel bars gives 183x383.
        Size view = new Size(Math.Max(1, ClientSize.Width - _VScrollBar.Width), Math.Max(1, ClientSize.Height - _HScrollBar.Height));
        _VScrollBar.Maximum = Math.Max(0, _Panel.ContentHeight);
        _VScrollBar.LargeChange = view.Height;
        _VScrollBar.Enabled = _Panel.ContentHeight > view.Height;
        _HScrollBar.Maximum = Math.Max(0, _Panel.ContentWidth);
        _HScrollBar.LargeChange = view.Width;
        _HScrollBar.Enabled = _Panel.ContentWidth > view.Width;
        // When the tree fits across, a leftover horizontal offset is cleared and the tree moved
        // back to the left edge.
        if (!_HScrollBar.Enabled && _Offset != 0)
        {
            _Offset = 0;
            _Panel.Left = 0;
        }
        // The tree is at least as wide as the view, wider when its content is, and as high as the
        // view; it is resized only when that differs.
        int width = Math.Max(view.Width, _Panel.ContentWidth);
        if (_Panel.Width != width || _Panel.Height != view.Height)
            _Panel.Size = new Size(width, view.Height);
    }
}

internal partial class BookmarkPanel
{
    private readonly List<BookmarkItem> topItems = new List<BookmarkItem>();

    /// <summary>
    /// Makes the protected OnKeyDown callable from other classes.
    /// </summary>
    internal new void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); }

    internal BookmarkPanel(ceTe.BelleTor.Viewer.PdfViewer viewer, ceTe.BelleTor.Viewer.PdfNavigationPanel navigationPanel, NavigationScrollPanel scrollPanel)
    {
        _Viewer = viewer;
        _NavigationPanel = navigationPanel;
        _ScrollPanel = scrollPanel;
        _Canvas = viewer.Canvas;
        // Row height 20 matches SetTextSize for the 12-pixel default font (12 + 8).
        _ItemHeight = 20;
        BackColor = Color.White;
        Font = new Font(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel);
        _LinePen = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot };
        MouseDown += new MouseEventHandler(FocusOnClick);
        Shown = true;
    }

    internal int ContentWidth { get { return _ContentWidth; } }
    internal int ContentHeight { get { return _ContentHeight; } }
    internal List<BookmarkItem> TopItems { get { return topItems; } }

    /// <summary>One item per top-level outline entry; children appear when expanded.</summary>
    internal void LoadBookmarks(ceTe.BelleTor.Viewer.BookmarkList list)
    {
        _BookmarkList = list;
        // Only top-level rows are created here; the entries are also kept as an array in
        // _Bookmarks.
        List<ceTe.BelleTor.Viewer.Bookmark> marks = new List<ceTe.BelleTor.Viewer.Bookmark>();
        foreach (ceTe.BelleTor.Viewer.Bookmark bookmark in list)
        {
            topItems.Add(CreateItem(bookmark, null));
            marks.Add(bookmark);
        }
        _Bookmarks = marks.ToArray();
        RefreshLayout();
    }

    internal BookmarkItem CreateItem(ceTe.BelleTor.Viewer.Bookmark bookmark, BookmarkItem parent)
    {
        BookmarkItem item = new BookmarkItem(this, bookmark, parent);
        item.Height = _ItemHeight;
        // Every row starts hidden; Collect in RefreshLayout decides which show.
        item.Visible = false;
        item.Selected += new ChangeHandler(OnItemSelected);
        Controls.Add(item);
        return item;
    }

    private void OnItemSelected(object sender, BookmarkEventArgs e)
    {
        GoToSelected();
    }

    internal void Select(BookmarkItem item)
    {
        // Deselects the previous row unless it is this row or was disposed; the previous bookmark
        // is kept before the new one replaces it.
        if (_SelectedItem != null && _SelectedItem != item && !_SelectedItem.IsDisposed)
            _SelectedItem.IsSelected = false;
        _PreviousBookmark = _SelectedBookmark;
        _SelectedItem = item;
        _SelectedBookmark = item.Bookmark;
        item.IsSelected = true;
    }

    /// <summary>Goes to the selected bookmark's page.</summary>
    internal void GoToSelected()
    {
        // Page numbers below 1 are ignored.
        if (_SelectedBookmark != null && _SelectedBookmark.PageNumber > 0)
            _Viewer.GoToPage(_SelectedBookmark.PageNumber);
    }

    internal void ShowMenu(Point location)
    {
        if (ContextMenu != null)
            ContextMenu.Show(this, location);
    }

    internal void SetTextSize(int pixels)
    {
        Font = new Font(FontFamily.GenericSansSerif, pixels, GraphicsUnit.Pixel);
        // Row height follows the font: 10 gives 18, 12 gives 20, 15 gives 23.
        _ItemHeight = pixels + 8;
        // Every existing row gets the font, including hidden children of collapsed rows.
        foreach (Control control in Controls)
        {
            BookmarkItem item = control as BookmarkItem;
            if (item != null)
                item.SetTextFont(Font);
        }
        RefreshLayout();
    }

    /// <summary>Places the shown items (top level and expanded children) one row each, from the scroll offset.</summary>
    internal void RefreshLayout()
    {
        List<BookmarkItem> shown = new List<BookmarkItem>();
        // Depth-first walk, so children follow their parent in display order.
        Collect(topItems, shown, true);
        _ItemCount = shown.Count;
        _ContentHeight = shown.Count * _ItemHeight;
        // Content height is set before ScrollTo, so the clamp uses the new row count.
        _MaxHeight = Math.Max(0, _ContentHeight - Height);
        ScrollTo(_ScrollY);
        int width = 0;
        SuspendLayout();
        for (int i = 0; i < shown.Count; i++)
        {
            BookmarkItem item = shown[i];
            int itemWidth = item.PreferredItemWidth;
            // Example: depth 2, preferred width 150: 32 indent plus 150 gives 182 pixels.
            width = Math.Max(width, item.Depth * 16 + itemWidth);
            item.Position = new Point(item.Depth * 16, i * _ItemHeight);
            // Placed at its content position minus the scroll offset, and stretched to the panel's
            // right edge when narrower.
            item.SetBounds(item.Position.X, item.Position.Y - _ScrollY, Math.Max(itemWidth, Width - item.Position.X), _ItemHeight);
        }
        ResumeLayout();
        _ContentWidth = _MaxWidth = width;
        // Reports the new sizes so NavigationScrollPanel updates its bars.
        OnContentChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Visibility is set on every row, shown or not; visible passes down only while every ancestor
    /// is expanded, so a collapsed parent hides its whole subtree.
    /// </summary>
    private static void Collect(List<BookmarkItem> items, List<BookmarkItem> shown, bool visible)
    {
        foreach (BookmarkItem item in items)
        {
            item.Visible = visible;
            if (visible)
                shown.Add(item);
            Collect(item.Children, shown, visible && item.Expanded);
        }
    }

    internal void ScrollTo(int position)
    {
        // Clamped to 0 through content height minus panel height. Example: content 400, height 300
        // allows 0 to 100; content shorter than the panel allows only 0.
        _ScrollY = Math.Max(0, Math.Min(position, Math.Max(0, _ContentHeight - Height)));
    }

    /// <summary>The wheel scrolls the tree by rows and moves the scroll bar with it.</summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        // Integer division first: each full notch scrolls three rows, a delta under 120 scrolls
        // nothing. Example: delta -120, row height 20: down 60.
        ScrollTo(_ScrollY - e.Delta / 120 * _ItemHeight * 3);
        RefreshLayout();
        VScrollBar bar = _ScrollPanel.VerticalScrollBar;
        // Clamped into the bar's range, because ScrollBar.Value throws for values outside it.
        bar.Value = Math.Max(bar.Minimum, Math.Min(_ScrollY, bar.Maximum));
    }

    private void ReleaseResources()
    {
        // Unhooks the click handler and releases the dotted pen; the pen is set to null so
        // DrawItem stops drawing lines.
        MouseDown -= new MouseEventHandler(FocusOnClick);
        topItems.Clear();
        if (_LinePen != null)
            _LinePen.Dispose();
        _LinePen = null;
        if (_Components != null)
            _Components.Dispose();
    }
}

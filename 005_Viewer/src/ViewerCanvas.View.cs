/*
 * Runs the page surface: opens and closes a document through a RenderWorker whose ViewLayout holds
 * zoom, display mode, rotation and scroll state. It keeps the scroll bars, the saved settings and
 * the host in step with that layout. Every view change goes through Change, which snapshots the
 * view, runs the layout step, copies the layout into viewerSettings, updates the scroll bars,
 * requests a frame and raises OnViewChanged with the aspects that changed. Rendering is split
 * three ways: RequestRender marks the view dirty, Render passes the request to the worker, and
 * SetFrame takes the finished bitmap under renderLock and posts an Invalidate to the UI thread.
 * Mouse input goes to the tool chosen by ActivateTool, while keys and the wheel call the scroll,
 * page and zoom helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;
using View = ceTe.BelleTor.Viewer.View;

/// <summary>
/// The page surface: owns the layout (through the render worker), the scroll bars, the view
/// history and the mouse tools. Moves happen on the UI thread; pages are rasterised by the worker
/// into a frame that OnPaint copies to the screen.
/// </summary>
internal partial class ViewerCanvas
{
    private HScrollBar hScrollBar;
    private VScrollBar vScrollBar;
    /// <summary>
    /// Set by RequestRender and cleared by Render, so several invalidations before a paint lead to
    /// one worker request.
    /// </summary>
    private bool needsRender;
    /// <summary>
    /// True while UpdateScrollBars sets bar values; OnScrollBar ignores events for that time.
    /// </summary>
    private bool updatingScrollBars;

    internal ViewerCanvas(PdfViewer viewer)
    {
        this.Viewer = viewer;
        this.viewerSettings = new ViewerSettings();
        this.waitForPaintEvent = new AutoResetEvent(false);
        this.highLights = new Dictionary<int, List<SelectionTracker>>();
        this.InitializeScales();
        // Together with the empty OnPaintBackground, the control never erases its own background.
        this.SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        // The vertical bar is always docked but stays disabled until the content is taller than
        // the view. The horizontal bar stays hidden until the content is wider.
        this.vScrollBar = new VScrollBar { Dock = DockStyle.Right, Enabled = false };
        this.hScrollBar = new HScrollBar { Dock = DockStyle.Bottom, Visible = false };
        this.vScrollBar.Scroll += new ScrollEventHandler(this.OnScrollBar);
        this.hScrollBar.Scroll += new ScrollEventHandler(this.OnScrollBar);
        this.Controls.Add(this.vScrollBar);
        this.Controls.Add(this.hScrollBar);
        this.Initialize(new Size(400, 400));
    }

    internal ViewLayout Layout
    {
        get { return this.renderWorker == null ? null : this.renderWorker.Layout; }
    }

    internal int CurrentPageIndex
    {
        get { return this.Layout == null ? 0 : this.Layout.CurrentPage; }
    }

    internal float ZoomFactor
    {
        get { return this.Layout == null ? 0f : this.Layout.ZoomFactor; }
    }

    /// <summary>The page area of the control (without the scroll bars).</summary>
    private Rectangle ViewportRect
    {
        get
        {
            // Each side is at least 1, so a collapsed control still yields a 1 x 1 viewport.
            int width = this.ClientSize.Width - (this.vScrollBar.Visible ? this.vScrollBar.Width : 0);
            int height = this.ClientSize.Height - (this.hScrollBar.Visible ? this.hScrollBar.Height : 0);
            return new Rectangle(0, 0, Math.Max(1, width), Math.Max(1, height));
        }
    }

    #region open / close
    internal void Open(PdfDocument document, DocumentDisplayingEventArgs args)
    {
        // Any open document is closed first, which disposes its worker and clears hits and
        // history.
        this.CloseDocument();
        // Precedence is DocumentDisplaying arguments first, then the document's own value, then
        // the saved settings.
        if (args.InitialPageMode.HasValue)
            this.viewerSettings.DisplayMode = args.InitialPageMode.Value;
        else if (document.PageMode.HasValue)
            this.viewerSettings.DisplayMode = document.PageMode.Value;
        if (args.InitialOrientation.HasValue)
            this.viewerSettings.Rotation = (int)args.InitialOrientation.Value;
        if (args.InitialZoomMode.HasValue)
            this.viewerSettings.ZoomMode = args.InitialZoomMode.Value;
        this.renderWorker = new RenderWorker(document, this);
        ViewLayout layout = this.Layout;
        layout.SetViewport(this.ViewportRect);
        // A percent zoom uses the argument's percent if given, otherwise the saved factor with a
        // floor of 0.01. Any other zoom mode is applied as a mode.
        if (this.viewerSettings.ZoomMode == Zoom.ZoomPercent && args.InitialZoomPercent.HasValue)
            layout.SetZoomFactor(args.InitialZoomPercent.Value / 100f);
        else if (this.viewerSettings.ZoomMode == Zoom.ZoomPercent)
            layout.SetZoomFactor(Math.Max(0.01f, this.viewerSettings.ZoomFactor));
        else
            layout.SetZoom(this.viewerSettings.ZoomMode);
        // Arguments and the document count pages from 1 and the layout from 0, so InitialPage 3
        // becomes index 2.
        int page = args.InitialPage.HasValue ? args.InitialPage.Value - 1 : (document.InitialPage.HasValue ? document.InitialPage.Value - 1 : 0);
        layout.GoToPage(page, true);
        this.UpdateScrollBars();
        this.ResetHistory();
        CursorMode mode = this.viewerSettings.CurrentCursorMode;
        // CursorMode None is replaced by panning, so there is an active tool after opening.
        this.Viewer.CursorMode = mode == CursorMode.None ? CursorMode.PanningMode : mode;
        this.ActivateTool(this.Viewer.CursorMode);
        this.RequestRender();
        // With no previous view, every aspect is reported as changed and nothing is added to
        // history.
        this.Viewer.OnViewChanged(null, this.GetBaseView(), false, true, true, true);
    }

    internal void CloseDocument()
    {
        RenderWorker worker = this.renderWorker;
        if (worker != null)
        {
            // The field is cleared before Dispose, so Layout returns null and no caller reaches
            // the worker while it is being disposed.
            this.renderWorker = null;
            worker.Dispose();
        }
        this.highLights.Clear();
        this.viewList.Clear();
        this.currentViewNode = null;
        this.vScrollBar.Enabled = false;
        this.hScrollBar.Visible = false;
        this.ClearFrame();
        this.Invalidate();
    }

    private void ActivateTool(CursorMode mode)
    {
        switch (mode)
        {
            case CursorMode.TextSelectionMode: this.currentTool = this.textSelectTool; break;
            case CursorMode.MarqueeZoomMode: this.currentTool = this.marqueeZoomTool; break;
            case CursorMode.PanningMode: this.currentTool = this.panningTool; break;
            default: this.currentTool = this.defaultTool; break;
        }
    }
    #endregion

    #region views
    /// <summary>A snapshot of the present view.</summary>
    internal View GetBaseView()
    {
        ViewLayout layout = this.Layout;
        if (layout == null)
            return new View(0, 0, 0, 0, 100, this.viewerSettings.DisplayMode, this.viewerSettings.ZoomMode, this.viewerSettings.Rotation, 0, 0, 0, 0);
        Rectangle viewport = layout.Viewport;
        // Zoom is rounded to two decimals (1.23456 becomes 123.46). The scroll maxima are content
        // size minus viewport, never below 0.
        return new View(layout.TopPage, layout.CurrentPage, layout.HorizontalScroll, layout.PageScrollRatio,
            (float)Math.Round(layout.ZoomFactor * 100f, 2), layout.DisplayMode, layout.CurrentZoom, (int)layout.CurrentOrientation,
            Math.Max(0, layout.ContentWidth - viewport.Width), Math.Max(0, layout.ContentHeight - viewport.Height),
            layout.HorizontalScroll, layout.VerticalScroll);
    }

    /// <summary>Runs a change of the view and reports it (to history when addToHistory).</summary>
    private void Change(System.Action action, bool addToHistory)
    {
        ViewLayout layout = this.Layout;
        if (layout == null)
            return;
        View before = this.GetBaseView();
        // The before and after snapshots around the action let OnViewChanged report just the
        // aspects that changed.
        action();
        // Writing the layout back keeps viewerSettings matched to what the user last did.
        this.viewerSettings.ZoomMode = layout.CurrentZoom;
        this.viewerSettings.ZoomFactor = layout.ZoomFactor;
        this.viewerSettings.DisplayMode = layout.DisplayMode;
        this.viewerSettings.Rotation = (int)layout.CurrentOrientation;
        this.UpdateScrollBars();
        this.RequestRender();
        View after = this.GetBaseView();
        this.Viewer.OnViewChanged(before, after, addToHistory,
            before.CurrentPageNumber != after.CurrentPageNumber,
            before.ZoomPercent != after.ZoomPercent || before.ZoomMode != after.ZoomMode,
            before.PageDisplayMode != after.PageDisplayMode || before.PageOrientation != after.PageOrientation);
    }

    internal void GoToPage(int pageIndex, bool addToHistory)
    {
        this.Change(delegate { this.Layout.GoToPage(pageIndex, true); }, addToHistory);
    }

    /// <summary>The page a step of direction pages away (a row in the facing modes).</summary>
    internal int NextPageIndex(int direction)
    {
        ViewLayout layout = this.Layout;
        int page = layout.CurrentPage;
        // Facing modes step a row of two pages. In cover mode, stepping forward from page 0 moves
        // one page, because the cover stands alone.
        int step = layout.IsFacing && !(layout.IsCover && page == 0 && direction > 0) ? 2 : 1;
        if (layout.IsFacing)
        {
            // The step starts from the left page of a pair, so a whole row is passed.
            int partner = layout.GetPartnerPage(page);
            if (partner != -1 && partner < page)
                page = partner;
            // In cover mode, stepping back from page 1 or 2 goes to the cover. For example, page 2
            // with partner 1 becomes page 1, and step 1 gives 0.
            if (layout.IsCover && direction < 0 && page <= 2)
                step = page;
        }
        // The result is clamped to 0..PageCount-1. Math.Max(1, step) turns a step of 0 (page 0)
        // into 1, so the clamp keeps it at 0.
        return Math.Max(0, Math.Min(layout.PageCount - 1, page + direction * Math.Max(1, step)));
    }

    /// <summary>Scrolls to a document position (pan tool); history only when the move ends.</summary>
    internal void ScrollTo(int x, int y, bool addToHistory)
    {
        ViewLayout layout = this.Layout;
        if (layout != null)
            this.Change(delegate { layout.ScrollToPosition(x, y, true); }, addToHistory);
    }

    internal void ScrollBy(int dx, int dy)
    {
        ViewLayout layout = this.Layout;
        if (layout == null)
            return;
        int x = layout.HorizontalScroll + dx;
        int y = layout.VerticalScroll + dy;
        // Modes that are not continuous send vertical moves through PageStepY, which can jump a
        // whole row.
        if (!layout.IsContinuous && dy != 0)
            y = this.PageStepY(layout, dy);
        // Step scrolls are never added to history.
        this.Change(delegate { layout.ScrollToPosition(x, y, true); }, false);
    }

    /// <summary>In the page-at-a-time modes a scroll past the page edge moves to the next/previous row.</summary>
    private int PageStepY(ViewLayout layout, int dy)
    {
        int y = layout.VerticalScroll + dy;
        int top = layout.PageOffsets[layout.TopPage];
        int bottom = layout.GetPageBottom(layout.TopPage);
        int visibleBottom = layout.VerticalScroll + layout.Viewport.Height;
        // A forward scroll once the row's bottom is visible jumps to the top of the next page,
        // which is past the partner if the partner is on the right. On the last row the position
        // stays.
        if (dy > 0 && visibleBottom >= bottom - 1)
        {
            int next = layout.PartnerPage > layout.TopPage ? layout.PartnerPage + 1 : layout.TopPage + 1;
            return next < layout.PageCount ? layout.PageOffsets[next] : layout.VerticalScroll;
        }
        // A backward scroll at the row's top goes to the previous row's left page. It takes the
        // larger of the row's top and its bottom minus the viewport, so the bottom shows when the
        // row is tall and the top when it is short.
        if (dy < 0 && layout.VerticalScroll <= top && layout.TopPage > 0)
        {
            int previous = layout.TopPage - 1;
            int partner = layout.GetPartnerPage(previous);
            if (partner != -1 && partner < previous)
                previous = partner;
            // If the previous page is shorter than the viewport, its top is used.
            return Math.Max(layout.PageOffsets[previous], layout.GetPageBottom(previous) - layout.Viewport.Height);
        }
        return y;
    }

    internal void SetZoomFactor(float factor)
    {
        this.Change(delegate { this.Layout.SetZoomFactor(factor); }, true);
    }

    internal void SetZoom(Zoom zoom)
    {
        this.Change(delegate { this.Layout.SetZoom(zoom); }, true);
    }

    /// <summary>Zooms to the next listed level above (direction 1) or below (-1) the present one.</summary>
    internal void StepZoom(int direction)
    {
        // The 0.01 margin keeps the present level from being picked. With levels 50, 75, 100, 125
        // and 200 at 100 percent, direction 1 starts at 200 and settles on 125.
        float percent = (float)Math.Round(this.ZoomFactor * 100f, 2);
        // Starting from the extreme level means the zoom stays there once it is past the end of
        // the list.
        float target = direction > 0 ? this.zoomLevels[this.zoomLevels.Count - 1] : this.zoomLevels[0];
        foreach (float level in this.zoomLevels)
        {
            if (direction > 0 && level > percent + 0.01f && level < target)
                target = level;
            if (direction < 0 && level < percent - 0.01f && level > target)
                target = level;
        }
        this.SetZoomFactor(target / 100f);
    }

    /// <summary>Zooms so that the rectangle (viewport pixels) fills the view.</summary>
    internal void ZoomToRectangle(Rectangle rectangle)
    {
        ViewLayout layout = this.Layout;
        // Rectangles smaller than 3 pixels on a side are ignored.
        if (layout == null || rectangle.Width < 3 || rectangle.Height < 3)
            return;
        Point onPage;
        int page = layout.HitPage(new Point(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2), out onPage);
        // The smaller ratio is used, so the whole rectangle fits. A viewport of 800 x 600 and a
        // rectangle of 200 x 100 give min(4, 6) = 4, so zoom 1.0 becomes 4.0.
        float scale = Math.Min((float)layout.Viewport.Width / rectangle.Width, (float)layout.Viewport.Height / rectangle.Height);
        float factor = layout.ZoomFactor * scale;
        this.Change(delegate
        {
            float old = layout.ZoomFactor;
            layout.SetZoomFactor(factor);
            if (page >= 0)
            {
                // The ratio uses the factor the layout holds after the call, and it scales the
                // rectangle's centre on its page, which is then centred in the viewport.
                float ratio = layout.ZoomFactor / old;
                Point location = layout.GetPageLocation(page);
                int x = location.X + (int)(onPage.X * ratio) - layout.Viewport.Width / 2;
                int y = location.Y + (int)(onPage.Y * ratio) - layout.Viewport.Height / 2;
                layout.ScrollToPosition(x, y, true);
            }
        }, true);
    }

    internal void SetDisplayMode(PageDisplayMode mode)
    {
        this.Change(delegate { this.Layout.SetDisplayMode(mode); }, true);
    }

    internal void SetRotation(int rotation)
    {
        // Only the low two bits are kept, so 5 becomes quarter turn 1.
        this.Change(delegate { this.Layout.SetOrientation((ceTe.BelleTor.Viewer.Orientation)(rotation & 3)); }, true);
    }

    /// <summary>Restores a view: mode, orientation, zoom and scroll position.</summary>
    internal void ApplyView(View view, bool addToHistory)
    {
        this.Change(delegate
        {
            ViewLayout layout = this.Layout;
            // Mode, orientation and zoom are set before the scroll position, so the position is
            // applied to the resulting layout.
            if (layout.DisplayMode != view.PageDisplayMode)
                layout.SetDisplayMode(view.PageDisplayMode);
            if (layout.CurrentOrientation != view.PageOrientation)
                layout.SetOrientation(view.PageOrientation);
            if (view.ZoomMode == Zoom.ZoomPercent)
                layout.SetZoomFactor(view.ZoomPercent / 100f);
            else
                layout.SetZoom(view.ZoomMode);
            layout.ScrollToPosition(view.CurrentScrollXPosition, view.CurrentScrollYPosition, false);
            // View page numbers count from 1.
            layout.CurrentPage = view.CurrentPageNumber - 1;
        }, addToHistory);
    }

    internal void GoToHistory(LinkedListNode<View> node)
    {
        // The node is set before the view is applied, and addToHistory is false, so moving through
        // history does not add entries.
        this.currentViewNode = node;
        this.ApplyView(node.Value, false);
    }

    internal PageVisibleArea[] GetVisibleAreas()
    {
        ViewLayout layout = this.Layout;
        List<PageVisibleArea> list = new List<PageVisibleArea>();
        foreach (PageLayout tile in layout.Tiles)
        {
            float perPoint = tile.Scale * this.DeviceDpi / 72f;
            PageVisibleArea area = new PageVisibleArea();
            // _Deleted carries the tile's page number.
            area._Deleted = tile.PageNumber;
            // The visible part of the page is given in points (Location and Size divided by pixels
            // per point) and in viewport pixels (Origin plus Size).
            area.Left = tile.Location.X / perPoint;
            area.Top = tile.Location.Y / perPoint;
            area.Right = (tile.Location.X + tile.Size.Width) / perPoint;
            area.Bottom = (tile.Location.Y + tile.Size.Height) / perPoint;
            area.PixelLeft = tile.Origin.X;
            area.PixelTop = tile.Origin.Y;
            area.PixelRight = tile.Origin.X + tile.Size.Width;
            area.PixelBottom = tile.Origin.Y + tile.Size.Height;
            list.Add(area);
        }
        return list.ToArray();
    }

    internal int DeviceDpi
    {
        get { return this.renderWorker == null ? 96 : this.renderWorker.Dpi; }
    }

    internal void ShowSearchBar()
    {
        // The bar is created once and reused; later calls only show it again.
        if (this.searchToolBar == null)
        {
            this.searchToolBar = new SearchToolBar(this);
            this.searchToolBar.Dock = DockStyle.Top;
            this.Controls.Add(this.searchToolBar);
        }
        this.searchToolBar.Visible = true;
    }
    #endregion

    #region scroll bars, resize
    private void UpdateScrollBars()
    {
        ViewLayout layout = this.Layout;
        if (layout == null)
            return;
        this.updatingScrollBars = true;
        try
        {
            // The width is measured against the client area minus the vertical bar, since that bar
            // is always docked. When visibility changes, the viewport height changes, so the
            // layout gets the new viewport before the bar values are set.
            bool wide = layout.ContentWidth > this.ClientSize.Width - this.vScrollBar.Width;
            if (wide != this.hScrollBar.Visible)
            {
                this.hScrollBar.Visible = wide;
                layout.SetViewport(this.ViewportRect);
            }
            Rectangle viewport = layout.Viewport;
            SetBar(this.vScrollBar, layout.ContentHeight, viewport.Height, layout.VerticalScroll);
            SetBar(this.hScrollBar, layout.ContentWidth, viewport.Width, layout.HorizontalScroll);
        }
        finally
        {
            this.updatingScrollBars = false;
        }
    }

    private static void SetBar(ScrollBar bar, int content, int view, int value)
    {
        bar.Enabled = content > view;
        bar.Minimum = 0;
        // Maximum is content - 1 with LargeChange equal to the view, so the value can reach
        // content - view. For example, content 2000 and view 500 give Maximum 1999 and values up
        // to 1500.
        bar.Maximum = Math.Max(0, content - 1);
        bar.LargeChange = Math.Max(1, view);
        bar.SmallChange = 20;
        bar.Value = Math.Max(0, Math.Min(value, Math.Max(0, content - view)));
    }

    private void OnScrollBar(object sender, ScrollEventArgs e)
    {
        ViewLayout layout = this.Layout;
        if (this.updatingScrollBars || layout == null)
            return;
        // Only the axis of the bar that moved takes the new value.
        int x = sender == this.hScrollBar ? e.NewValue : layout.HorizontalScroll;
        int y = sender == this.vScrollBar ? e.NewValue : layout.VerticalScroll;
        // Positions during a drag are not recorded; the EndScroll position goes into history.
        this.Change(delegate { layout.ScrollToPosition(x, y, true); }, e.Type == ScrollEventType.EndScroll);
    }

    private void OnResize(object sender, EventArgs e)
    {
        // The frame is swapped under renderLock because SetFrame replaces it from the worker side.
        lock (this.renderLock)
        {
            if (this.frame != null)
                this.frame.Dispose();
            // The frame covers the whole control, at least 1 x 1, and starts out cleared to the
            // back colour.
            this.frame = new Bitmap(Math.Max(1, this.Width), Math.Max(1, this.Height));
            using (Graphics g = Graphics.FromImage(this.frame))
                g.Clear(this.BackColor);
        }
        ViewLayout layout = this.Layout;
        if (layout != null)
        {
            layout.SetViewport(this.ViewportRect);
            this.UpdateScrollBars();
            this.RequestRender();
        }
        this.Invalidate();
    }
    #endregion

    #region rendering
    /// <summary>Asks the worker for a new frame when the view has changed since the last one.</summary>
    internal void Render()
    {
        if (this.needsRender && this.renderWorker != null)
        {
            this.needsRender = false;
            // The worker renders at the viewport size, which excludes the scroll bars.
            this.renderWorker.RequestRender(this.ViewportRect.Size, this.BackColor);
        }
    }

    internal void RequestRender()
    {
        this.needsRender = true;
        this.Invalidate();
    }

    /// <summary>Takes a finished frame from the worker.</summary>
    internal void SetFrame(Bitmap frame)
    {
        lock (this.renderLock)
        {
            // The canvas owns each frame it is handed and disposes the previous one.
            if (this.frame != null)
                this.frame.Dispose();
            this.frame = frame;
        }
        if (this.IsHandleCreated && !this.IsDisposed)
            this.BeginInvoke(new MethodInvoker(this.Invalidate));
    }

    private void ClearFrame()
    {
        if (this.renderLock == null)
            return;
        lock (this.renderLock)
        {
            if (this.frame != null)
                using (Graphics g = Graphics.FromImage(this.frame))
                    g.Clear(this.BackColor);
        }
    }

    /// <summary>The draw thread: while the zoom tool drags, has the marquee rectangle redrawn.</summary>
    private void MarqueeThreadProc(object state)
    {
        Graphics graphics = state as Graphics;
        Rectangle last = Rectangle.Empty;
        // Polls every 40 ms until isWorking is cleared and posts a redraw only when the rectangle
        // has changed. A post that fails because the handle has gone is skipped, and the Graphics
        // passed in is disposed when the loop ends.
        while (this.isWorking)
        {
            Thread.Sleep(40);
            Rectangle marquee = this.Marquee;
            if (marquee != last && this.IsHandleCreated && !this.IsDisposed)
            {
                last = marquee;
                try
                {
                    this.BeginInvoke(new MethodInvoker(this.DrawMarquee));
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        if (graphics != null)
            graphics.Dispose();
    }

    private void DrawMarquee()
    {
        // Refresh repaints at once, erasing the previous marquee, before the dashed rectangle is
        // drawn straight onto the control.
        this.Refresh();
        Rectangle marquee = this.Marquee;
        if (marquee.IsEmpty)
            return;
        using (Graphics g = this.CreateGraphics())
        using (Pen pen = new Pen(Color.Black) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            g.DrawRectangle(pen, marquee);
    }

    /// <summary>The marquee being dragged (viewport pixels), or empty.</summary>
    internal Rectangle Marquee
    {
        get
        {
            // An end at Point.Empty means there is no marquee.
            if (this.marqueeStart.IsEmpty || this.marqueeEnd.IsEmpty)
                return Rectangle.Empty;
            // The corners are normalised, so a drag in any direction gives a positive size.
            return Rectangle.FromLTRB(Math.Min(this.marqueeStart.X, this.marqueeEnd.X), Math.Min(this.marqueeStart.Y, this.marqueeEnd.Y),
                Math.Max(this.marqueeStart.X, this.marqueeEnd.X), Math.Max(this.marqueeStart.Y, this.marqueeEnd.Y));
        }
    }

    internal void SetMarquee(Point start, Point end)
    {
        this.marqueeStart = start;
        this.marqueeEnd = end;
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        base.OnLayout(levent);
    }
    #endregion

    #region mouse and keys
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Focus is taken so that keys, including the arrow keys, reach OnKeyDown.
        this.Focus();
        this.mouseX = e.X;
        this.mouseY = e.Y;
        // Tools receive input only while a document is open.
        if (this.currentTool != null && this.Layout != null)
            this.currentTool.OnMouseDown(e.Location, e.Button);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        this.mouseX = e.X;
        this.mouseY = e.Y;
        if (this.currentTool != null && this.Layout != null)
            this.currentTool.OnMouseMove(e.Location, e.Button);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (this.currentTool != null && this.Layout != null)
            this.currentTool.OnMouseUp(e.Location, e.Button);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        if (this.Layout == null)
            return;
        // Ctrl with the wheel steps the zoom. Otherwise the wheel scrolls half its delta, so one
        // 120 notch up moves 60 pixels up.
        if ((Control.ModifierKeys & Keys.Control) != 0)
            this.StepZoom(e.Delta > 0 ? 1 : -1);
        else
            this.ScrollBy(0, -e.Delta / 2);
    }

    protected override bool IsInputKey(Keys keyData)
    {
        switch (keyData & Keys.KeyCode)
        {
            // Arrow keys are claimed as input keys so that they reach OnKeyDown instead of moving
            // focus.
            case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
                return true;
        }
        return base.IsInputKey(keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        ViewLayout layout = this.Layout;
        if (layout == null)
            return;
        switch (e.KeyCode)
        {
            case Keys.Down: this.ScrollBy(0, 40); break;
            case Keys.Up: this.ScrollBy(0, -40); break;
            case Keys.Left: this.ScrollBy(-40, 0); break;
            case Keys.Right: this.ScrollBy(40, 0); break;
            // Page keys move by one row through NextPageIndex and are added to history.
            case Keys.PageDown: this.GoToPage(this.NextPageIndex(1), true); break;
            case Keys.PageUp: this.GoToPage(this.NextPageIndex(-1), true); break;
            case Keys.Home: this.GoToPage(0, true); break;
            case Keys.End: this.GoToPage(layout.PageCount - 1, true); break;
            case Keys.C: if (e.Control) this.CopySelection(); break;
        }
    }
    #endregion
}

/*
 * Lays pages out in document pixels and turns a scroll position into tiles, each mapping the
 * visible part of one page to a viewport position. Page sizes start as points converted at the
 * screen resolution. The layout step scales them by ZoomFactor and places them in one column or in
 * facing pairs, with offsets from the top. Zoom, orientation, display-mode and viewport changes
 * recompute the factor where a fit mode needs it, re-lay the pages and then scroll so that the
 * same page stays in view. Refresh clamps the position, lets the builder for the display mode fill
 * the tiles and record the top page and scroll ratio, and raises the view-changed event; those
 * recorded values feed the next zoom change.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using ceTe.BelleTor.Viewer;

/// <summary>
/// Page placement in document pixels: base sizes are points at the screen resolution (100 %),
/// scaled by ZoomFactor; the scroll position (x, y) is the document point shown at the viewport's
/// top left. Refresh builds the visible tiles for the display mode.
/// </summary>
internal partial class ViewLayout
{
  internal ViewLayout(RenderWorker renderWorker, PdfDocument document, ViewerSettings settings, Rectangle viewport, float dpi)
  {
    this.renderWorker = renderWorker;
    this.document = document;
    this.settings = settings;
    this.viewport = viewport;
    this.tiles = new ArrayList();
    this.rangeArgs = new RangeEventArgs();
    this.pageCount = document.PageCount;
    this.pageWidths = new int[this.pageCount];
    this.pageHeights = new int[this.pageCount];
    this.basePageWidths = new int[this.pageCount];
    this.basePageHeights = new int[this.pageCount];
    this.pageOffsets = new int[this.pageCount];
    // Margins and gaps are fixed at 10 pixels; GetZoomScale subtracts them from the room available
    // to the page.
    this.margin = 10;
    this.verticalMargin = 10;
    this.pageGap = 10;
    this.columnGap = 10;
    this.ZoomFactor = 1f;
    this.zoom = settings.ZoomMode;
    this.displayMode = settings.DisplayMode;
    this.orientation = (Orientation) settings.Rotation;
    this.dpi = dpi;
    // Only base sizes are computed here; no layout is done.
    this.SetBaseSizes();
  }

  private float dpi;

  internal int PageCount { get { return this.pageCount; } }
  /// <summary>
  /// Clamped to the page range; with no pages the value is 0.
  /// </summary>
  internal int CurrentPage { get { return this.currentPage; } set { this.currentPage = Math.Max(0, Math.Min(this.pageCount - 1, value)); } }
  internal int PartnerPage { get { return this.partnerPage; } }
  internal int LastVisiblePage { get { return this.lastVisiblePage; } }
  internal int HorizontalScroll { get { return this.horizontalScroll; } }
  internal int VerticalScroll { get { return this.verticalScroll; } }
  internal int ContentWidth { get { return this.contentWidth; } }
  internal int ContentHeight { get { return this.contentHeight; } }
  internal int TotalHeight { get { return this.totalHeight; } }
  internal Rectangle Viewport { get { return this.viewport; } }
  internal bool IsContinuous { get { return this.displayMode == PageDisplayMode.SinglePageContinuous || this.displayMode == PageDisplayMode.TwoUpContinuous || this.displayMode == PageDisplayMode.TwoUpContinuousWithCoverPage; } }
  /// <summary>
  /// Relies on the facing modes being TwoUp and every enum value after it.
  /// </summary>
  internal bool IsFacing { get { return this.displayMode >= PageDisplayMode.TwoUp; } }
  internal bool IsCover { get { return this.displayMode == PageDisplayMode.TwoUpWithCoverPage || this.displayMode == PageDisplayMode.TwoUpContinuousWithCoverPage; } }

  /// <summary>Page sizes at 100 % in pixels, swapped for a quarter turn.</summary>
  private void SetBaseSizes()
  {
    // Odd orientation values swap width and height.
    bool swap = ((int) this.orientation & 1) == 1;
    for (int index = 0; index < this.pageCount; ++index)
    {
      SizeF size = this.document.GetPageSize(index);
      // Points become pixels at dpi/72, e.g. 612 x 792 points at 96 dpi give 816 x 1056; the
      // minimum of 1 keeps later divisions by a base size from dividing by zero.
      int w = Math.Max(1, (int) Math.Round(size.Width * this.dpi / 72f));
      int h = Math.Max(1, (int) Math.Round(size.Height * this.dpi / 72f));
      this.basePageWidths[index] = swap ? h : w;
      this.basePageHeights[index] = swap ? w : h;
    }
  }

  internal void SetViewport(Rectangle viewport)
  {
    this.viewport = viewport;
    // Fit modes recompute the factor for the new viewport; percent and actual-size zoom keep the
    // factor and only rebuild the tiles at the current scroll.
    if (this.zoom != Zoom.ZoomPercent && this.zoom != Zoom.ActualSize)
      this.SetZoom(this.zoom);
    else
      this.Refresh(this.horizontalScroll, this.verticalScroll);
  }

  internal void SetOrientation(Orientation value)
  {
    // The current page is read before the layout changes and restored afterwards through GoToPage.
    int page = this.currentPage;
    this.orientation = value;
    this.SetBaseSizes();
    // Any mode other than ZoomPercent recomputes its factor for the new page shape; ActualSize
    // yields 1.
    if (this.zoom != Zoom.ZoomPercent)
      this.ZoomFactor = this.GetZoomScale(page, this.zoom);
    this.DoLayout();
    this.GoToPage(page, true);
  }

  internal void SetDisplayMode(PageDisplayMode mode)
  {
    int page = this.currentPage;
    this.displayMode = mode;
    if (this.zoom != Zoom.ZoomPercent)
      this.ZoomFactor = this.GetZoomScale(page, this.zoom);
    this.DoLayout();
    this.GoToPage(page, true);
  }

  internal void SetZoomFactor(float factor)
  {
    // Clamped to 1 %..6400 %; the zoom mode becomes ZoomPercent, so later viewport changes keep
    // this factor.
    factor = Math.Max(0.01f, Math.Min(64f, factor));
    this.zoom = Zoom.ZoomPercent;
    this.ApplyFactorKeepingPosition(factor);
  }

  internal void SetZoom(Zoom zoom)
  {
    this.zoom = zoom;
    this.ApplyFactorKeepingPosition(this.GetZoomScale(this.currentPage, zoom));
  }

  private void ApplyFactorKeepingPosition(float factor)
  {
    // The position comes from the last tile build: the top page and the fraction of it above the
    // viewport. Before any layout, the current page is used from its top.
    int page = this.layoutValid ? this.topPage : this.currentPage;
    float ratio = this.layoutValid ? this.pageScrollRatio : 0f;
    // Horizontal scroll is kept only when the content was wider than the viewport.
    int relativeX = this.contentWidth > this.viewport.Width ? this.horizontalScroll : 0;
    float oldFactor = this.ZoomFactor;
    this.ZoomFactor = factor;
    // DoLayout must run before the new offsets and heights are read.
    this.DoLayout();
    int y = this.pageOffsets[page] + (int) (ratio * this.pageHeights[page]);
    // The kept scroll is scaled by the factor change, e.g. x 200 at factor 1 becomes 400 at factor
    // 2.
    int x = oldFactor > 0 ? (int) (relativeX * factor / oldFactor) : 0;
    // A fit mode shows the fitted page, or its row from the left page, whole at GoToPage's anchor.
    if (this.zoom != Zoom.ZoomPercent && this.zoom != Zoom.ActualSize)
      x = this.GetPageOrigin(this.IsPageVisible(this.currentPage) ? this.currentPage : this.GetPartnerPage(this.currentPage)).X;
    // Passing false leaves currentPage as it is, so a zoom does not change the current page.
    this.ScrollToPosition(x, y, false);
  }

  /// <summary>The scale that shows a page (or row of two pages) fitted by the zoom mode.</summary>
  internal float GetZoomScale(int page, Zoom zoom)
  {
    if (this.pageCount == 0)
      return 1f;
    // Out-of-range pages are clamped, so the base arrays are never overrun.
    page = Math.Max(0, Math.Min(this.pageCount - 1, page));
    int width = this.basePageWidths[page];
    int height = this.basePageHeights[page];
    int gap = 0;
    if (this.IsFacing)
    {
      // The column gap does not scale, so it comes off the room rather than onto the row.
      int partner = this.GetPartnerPage(page);
      if (partner != -1)
      {
        width = width + this.basePageWidths[partner];
        height = Math.Max(height, this.basePageHeights[partner]);
        gap = this.columnGap;
      }
      else if (!(this.IsCover && page == 0))
      {
        // A page without a partner is fitted as if doubled, so it gets the same scale as a full
        // row; the cover page alone is fitted on its own.
        width = width * 2;
        gap = this.columnGap;
      }
    }
    // Example: viewport 1000 x 800 and one 816 x 1056 page give fitWidth = (1000 - 20) / 816 ≈
    // 1.20 and fitHeight = (800 - 10) / 1056 ≈ 0.75, so FitPage gives 0.75.
    float fitWidth = (float) (this.viewport.Width - 2 * this.margin - gap) / width;
    float fitHeight = (float) (this.viewport.Height - this.pageGap) / height;
    float scale;
    switch (zoom)
    {
      case Zoom.FitPage:
        scale = Math.Min(fitWidth, fitHeight);
        break;
      case Zoom.FitWidth:
        scale = fitWidth;
        break;
      case Zoom.FitHeight:
        scale = fitHeight;
        break;
      case Zoom.ActualSize:
        scale = 1f;
        break;
      default:
        // ZoomPercent and any other value keep the current factor.
        scale = this.ZoomFactor;
        break;
    }
    return Math.Max(0.01f, Math.Min(64f, scale));
  }

  private void DoLayout()
  {
    // With no pages nothing is laid out and layoutValid is not set.
    if (this.pageCount == 0)
      return;
    if (!this.IsFacing)
    {
      this.LayoutSingleColumn(this.ZoomFactor);
      // Column widths apply only to facing modes and are zeroed here.
      this.leftColumnWidth = this.rightColumnWidth = 0;
    }
    else if (this.IsCover)
      this.LayoutFacingWithCover(this.ZoomFactor);
    else
      this.LayoutFacing(this.ZoomFactor);
    if (this.IsFacing)
      this.maxRowWidth = this.leftColumnWidth + this.columnGap + this.rightColumnWidth;
    this.layoutValid = true;
  }

  /// <summary>Re-lays the pages and builds the tiles for the scroll position (x, y).</summary>
  internal void Refresh(int x, int y)
  {
    if (this.pageCount == 0)
      return;
    if (!this.layoutValid)
      this.DoLayout();
    x = Math.Max(0, x);
    // x is kept non-negative and y inside the document; each builder narrows them further by ref,
    // and the results become the stored scroll.
    y = Math.Max(0, Math.Min(y, Math.Max(0, this.totalHeight - 1)));
    switch (this.displayMode)
    {
      case PageDisplayMode.SinglePage:
        this.BuildSinglePageTiles(ref x, ref y);
        break;
      case PageDisplayMode.TwoUp:
        this.BuildFacingTiles(ref x, ref y);
        break;
      case PageDisplayMode.TwoUpWithCoverPage:
        this.BuildCoverFacingTiles(ref x, ref y);
        break;
      // Every other mode, meaning the continuous ones, builds tiles page by page across the whole
      // document.
      default:
        this.BuildContinuousTiles(ref x, ref y);
        break;
    }
    this.horizontalScroll = x;
    this.verticalScroll = y;
    this.MarkUpdated();
    // The event is raised after the new scroll position is stored.
    this.OnViewChanged(this, this.rangeArgs);
  }

  internal void ScrollToPosition(int x, int y, [MarshalAs(UnmanagedType.U1)] bool setCurrent)
  {
    this.Refresh(x, y);
    // The current page becomes the top page chosen by the tile builder; in continuous modes this
    // is the page with the largest visible area.
    if (setCurrent)
      this.currentPage = this.topPage;
  }

  /// <summary>The other page of the row in the facing modes, or -1.</summary>
  internal int GetPartnerPage(int page)
  {
    if (!this.IsFacing || page < 0 || page >= this.pageCount)
      return -1;
    int partner;
    if (this.IsCover)
    {
      if (page == 0)
        return -1;
      // Cover layouts pair 1-2 and 3-4 after a lone page 0, while the others pair 0-1 and 2-3. A
      // partner past the end gives -1, e.g. page 4 of 5 without a cover.
      partner = page % 2 == 1 ? page + 1 : page - 1;
    }
    else
      partner = page % 2 == 0 ? page + 1 : page - 1;
    return partner < this.pageCount ? partner : -1;
  }

  /// <summary>Top-left of a page in document pixels.</summary>
  internal Point GetPageLocation(int page)
  {
    // Half the page gap lies above the page, so each page sits centred within its gap.
    return new Point(this.GetPageX(page), this.pageOffsets[page] + this.pageGap / 2);
  }

  private int GetPageX(int page)
  {
    if (!this.IsFacing)
      return this.IsContinuous ? (this.maxRowWidth - this.pageWidths[page]) / 2 : this.margin;
    if (this.IsCover && page == 0)
      return (this.maxRowWidth - this.pageWidths[0]) / 2;
    int partner = this.GetPartnerPage(page);
    // A page without a partner counts as a left page.
    bool left = partner == -1 || page < partner;
    if (this.IsContinuous)
      return left ? this.leftColumnWidth - this.pageWidths[page] : this.leftColumnWidth + this.columnGap;
    // Non-continuous rows start at the margin; a right page follows its partner's width and the
    // gap.
    return left ? this.margin : this.margin + this.pageWidths[partner] + this.columnGap;
  }

  /// <summary>Maps a viewport point to a page and the point on it (page pixels); -1 if on no page.</summary>
  internal int HitPage(Point point, out Point onPage)
  {
    foreach (PageLayout tile in this.tiles)
    {
      Rectangle rect = new Rectangle(tile.Origin, tile.Size);
      if (rect.Contains(point))
      {
        // The viewport point becomes page pixels by subtracting the tile's origin and adding its
        // offset into the page, e.g. point (120, 60) in a tile at (100, 50) with offset (0, 300)
        // gives (20, 310). The first tile that contains the point wins.
        onPage = new Point(point.X - tile.Origin.X + tile.Location.X, point.Y - tile.Origin.Y + tile.Location.Y);
        return tile.PageNumber;
      }
    }
    onPage = Point.Empty;
    return -1;
  }

  /// <summary>Vertical part of a facing row (left page plus optional right page) inside the viewport.</summary>
  private void ComputeRowVerticalSpan(ref bool showRight, ref bool showLeft, ref int leftSrcY, ref int rightSrcY, ref int leftHeight, ref int rightHeight, int gap, int leftPage, int rightPage, ref int y, ref int leftDestY, ref int rightDestY)
  {
    int rowMax = this.pageHeights[leftPage];
    if (rightPage != -1)
      rowMax = Math.Max(rowMax, this.pageHeights[rightPage]);
    int offsetInRow = y - this.pageOffsets[leftPage];
    // The row scrolls at most until its bottom plus the gap reaches the viewport bottom, e.g. row
    // 1056, gap 10 and viewport 800 allow at most 266.
    int maxOffset = Math.Max(0, rowMax + gap - this.viewport.Height);
    if (offsetInRow > maxOffset)
      offsetInRow = maxOffset;
    if (offsetInRow < 0)
      offsetInRow = 0;
    // A row that fits is centred vertically; a taller row starts half a gap above its top minus
    // the scrolled amount, e.g. 5 - 266 = -261.
    int rowTop = rowMax + gap <= this.viewport.Height ? (this.viewport.Height - rowMax) / 2 : gap / 2 - offsetInRow;
    // y is rewritten to the clamped position, which the caller stores as the scroll.
    y = this.pageOffsets[leftPage] + offsetInRow;
    // Each page is centred vertically within the row's tallest height.
    this.VerticalPart(this.pageHeights[leftPage], rowTop + (rowMax - this.pageHeights[leftPage]) / 2, ref leftSrcY, ref leftHeight, ref leftDestY);
    showLeft = showLeft && leftHeight > 0;
    if (rightPage != -1)
    {
      this.VerticalPart(this.pageHeights[rightPage], rowTop + (rowMax - this.pageHeights[rightPage]) / 2, ref rightSrcY, ref rightHeight, ref rightDestY);
      showRight = showRight && rightHeight > 0;
    }
    else
      showRight = false;
  }

  private void VerticalPart(int pageHeight, int top, ref int srcY, ref int height, ref int destY)
  {
    // A negative top skips the page rows above the viewport, e.g. top -261 gives source 261,
    // destination 0 and height min(1056 - 261, 800) = 795. A zero or negative height means the
    // page is not visible.
    srcY = Math.Max(0, -top);
    destY = Math.Max(0, top);
    height = Math.Min(pageHeight - srcY, this.viewport.Height - destY);
  }

  /// <summary>Continuous modes: every page whose rectangle meets the viewport gives a tile.</summary>
  private void BuildContinuousTiles(ref int x, ref int y)
  {
    int width = Math.Max(this.maxRowWidth, 1);
    int maxX = Math.Max(0, width - this.viewport.Width);
    if (x > maxX)
      x = maxX;
    // Both scroll values are clamped so the view never runs past the last page or the widest row.
    int maxY = Math.Max(0, this.totalHeight - this.viewport.Height);
    if (y > maxY)
      y = maxY;
    // Content smaller than the viewport is centred, e.g. width 600 in 1000 gives a shift of 200,
    // and the view starts at 0 on that axis; otherwise the scroll is subtracted.
    int shiftX = width < this.viewport.Width ? (this.viewport.Width - width) / 2 : -x;
    int shiftY = this.totalHeight < this.viewport.Height ? (this.viewport.Height - this.totalHeight) / 2 : -y;
    Rectangle view = new Rectangle(x, y, this.viewport.Width, this.viewport.Height);
    if (shiftY > 0)
      view.Y = 0;
    if (shiftX > 0)
      view.X = 0;
    this.tiles.Clear();
    int first = -1;
    int last = -1;
    int best = -1;
    int bestArea = -1;
    for (int page = 0; page < this.pageCount; ++page)
    {
      Point location = this.GetPageLocation(page);
      Rectangle pageRect = new Rectangle(location, new Size(this.pageWidths[page], this.pageHeights[page]));
      Rectangle visible = Rectangle.Intersect(pageRect, view);
      if (visible.Width <= 0 || visible.Height <= 0)
      {
        // The loop stops at the first page that starts below the view and skips pages above it.
        if (pageRect.Top > view.Bottom)
          break;
        continue;
      }
      if (first == -1)
        first = page;
      last = page;
      // The page with the largest visible area becomes the top page.
      if (visible.Height * visible.Width > bestArea)
      {
        bestArea = visible.Height * visible.Width;
        best = page;
      }
      // The current size over the base size, which is the zoom applied to this page.
      float scale = (float) this.pageWidths[page] / this.basePageWidths[page];
      Point source = new Point(visible.X - pageRect.X, visible.Y - pageRect.Y);
      Point destination = new Point(visible.X + (shiftX > 0 ? shiftX : -x), visible.Y + (shiftY > 0 ? shiftY : -y));
      this.tiles.Add(new PageLayout(page, source, destination, visible.Size, scale));
    }
    // With nothing visible, page 0 serves as the first, last and top page.
    if (first == -1)
      first = last = best = 0;
    this.topPage = best;
    this.partnerPage = this.GetPartnerPage(best);
    this.lastVisiblePage = last;
    // The fraction of the top page above the view, e.g. y 1500 on a page at offset 1066 with
    // height 1056 gives about 0.41; ApplyFactorKeepingPosition uses it to hold the position. It
    // can be negative when the view starts above that page's offset.
    this.pageScrollRatio = (float) (y - this.pageOffsets[best]) / this.pageHeights[best];
    this.UpdateScrollInfo(this.totalHeight, y, width, this.IsCover, this.IsFacing ? 2 : 1);
  }

  /// <summary>Scroll extents: the whole document height, the widest row.</summary>
  private void UpdateScrollInfo(int rowHeight, int y, int rowWidth, [MarshalAs(UnmanagedType.U1)] bool cover, int columns)
  {
    // Continuous modes scroll over the whole document; the other modes scroll over at least the
    // row height passed in.
    this.contentHeight = this.IsContinuous ? this.totalHeight : Math.Max(this.totalHeight, rowHeight);
    // The content is at least as wide as the widest row.
    this.contentWidth = Math.Max(rowWidth, this.IsFacing ? this.maxRowWidth : 0);
    if (!this.IsFacing)
      this.contentWidth = Math.Max(rowWidth, this.maxRowWidth);
    this.verticalScroll = y;
  }
}

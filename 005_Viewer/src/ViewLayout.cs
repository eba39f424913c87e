/*
 * Turns unscaled page sizes and a zoom factor into a layout for a document viewer, then cuts the
 * part under a scroll position into draw tiles. The layout methods fill the shared arrays
 * `pageWidths`, `pageHeights` and `pageOffsets` and the totals `totalHeight`, `maxRowWidth` and
 * the column widths. They do this for three arrangements: one column, pages side by side in pairs,
 * and side by side with page 0 alone on top. The tile builders read those arrays, so a layout must
 * run first. Each builder finds the row under the top of the viewport, clamps the caller's x and
 * y, fills `tiles` with `PageLayout` entries and passes the row size to `UpdateScrollInfo`.
 * Navigation methods clamp a page index, turn it into a point with `GetPageOrigin` and scroll
 * there.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ceTe.BelleTor.Viewer;

internal partial class ViewLayout
{
  /// <summary>
  /// Backing delegate for the ViewChanged event; stays null until a handler is added.
  /// </summary>
  private ViewLayout.ViewChangedHandler viewChanged;
  /// <summary>
  /// Zoom multiplier that ClampZoomToSize lowers until a scaled size fits a limit.
  /// </summary>
  internal float ZoomFactor;
  internal ViewChangedEventArgs ViewChangedArgs;
  private long lastUpdateTicks;
  /// <summary>
  /// PageLayout entries for the row now in view; each tile builder clears it and adds at most two.
  /// </summary>
  private ArrayList tiles;
  /// <summary>
  /// Scaled page widths in pixels; the layout methods set them as base width times zoom, truncated
  /// to int.
  /// </summary>
  private int[] pageWidths;
  private int[] pageHeights;
  private int[] basePageWidths;
  private int[] basePageHeights;
  private int totalHeight;
  private int pageCount;
  /// <summary>
  /// Facing modes only: widest page placed in the left column plus one margin; rightColumnWidth is
  /// the same for the right column.
  /// </summary>
  private int leftColumnWidth;
  private int rightColumnWidth;
  private int previousPage;
  private int currentPage;
  /// <summary>
  /// Vertical pixel offset of each page's row from the top of the document; both pages of a pair
  /// share one value.
  /// </summary>
  private int[] pageOffsets;
  /// <summary>
  /// Single-column modes only: widest page plus a margin on each side.
  /// </summary>
  private int maxRowWidth;
  private int horizontalScroll;
  private int verticalScroll;
  /// <summary>
  /// Vertical space added after every row, the last one included, so totalHeight ends with one gap.
  /// </summary>
  private int pageGap;
  /// <summary>
  /// Horizontal space between the two pages of a pair; also counted in every facing row width.
  /// </summary>
  private int columnGap;
  private RenderWorker renderWorker;
  private RangeEventArgs rangeArgs;
  private PdfDocument document;
  private ViewerSettings settings;
  private Rectangle viewport;
  /// <summary>
  /// Row shown by the last tile build: topPage is its first page, partnerPage its second or -1,
  /// lastVisiblePage whichever of the two is later.
  /// </summary>
  private int topPage;
  private int partnerPage;
  private int lastVisiblePage;
  private int pendingPage;
  /// <summary>
  /// Share of the top page's height that lies above the requested y, set by each tile builder.
  /// </summary>
  private float pageScrollRatio;
  private float horizontalScrollRatio;
  private int margin;
  private int verticalMargin;
  private bool layoutValid;
  private int contentWidth;
  private int contentHeight;
  private float savedScrollRatio;
  private Zoom zoom;
  private Orientation orientation;
  private PageDisplayMode displayMode;

  /// <summary>
  /// The synchronized accessors lock the instance, so concurrent add and remove calls cannot lose a
  /// handler while Combine or Remove builds the new delegate.
  /// </summary>
  internal event ViewLayout.ViewChangedHandler ViewChanged
  {
    [MethodImpl(MethodImplOptions.Synchronized)] add
    {
      this.viewChanged = (ViewLayout.ViewChangedHandler) Delegate.Combine(this.viewChanged, value);
    }
    [MethodImpl(MethodImplOptions.Synchronized)] remove
    {
      this.viewChanged = (ViewLayout.ViewChangedHandler) Delegate.Remove(this.viewChanged, value);
    }
  }

  [SpecialName]
  protected void OnViewChanged(object sender, RangeEventArgs e)
  {
    // Reading the field into a local first means a handler removed between the null check and the
    // call cannot cause a null invocation.
    ViewLayout.ViewChangedHandler handler = this.viewChanged;
    if (handler == null)
      return;
    handler(sender, e);
  }

  /// <summary>
  /// Ticks from the local clock, stored by MarkUpdated; zero until MarkUpdated is first called.
  /// </summary>
  internal long LastUpdateTicks
  {
    get
    {
      return this.lastUpdateTicks;
    }
  }

  /// <summary>
  /// Returns the live array, so callers see the values written by the next layout pass.
  /// </summary>
  internal int[] PageWidths
  {
    get
    {
      return this.pageWidths;
    }
  }

  internal int[] PageHeights
  {
    get
    {
      return this.pageHeights;
    }
  }

  internal ArrayList Tiles
  {
    get
    {
      return this.tiles;
    }
  }

  /// <summary>
  /// Top offset of each page's row; in the paired modes both pages of a pair have equal entries.
  /// </summary>
  internal int[] PageOffsets
  {
    get
    {
      return this.pageOffsets;
    }
  }

  internal int TopPage
  {
    get
    {
      return this.topPage;
    }
    set
    {
      this.topPage = value;
    }
  }

  /// <summary>
  /// Fraction of the top page scrolled past: for a page at offset 1000 with height 800 and y =
  /// 1200, it is 0.25.
  /// </summary>
  internal float PageScrollRatio
  {
    get
    {
      return this.pageScrollRatio;
    }
  }

  internal float SavedScrollRatio
  {
    get
    {
      return this.savedScrollRatio;
    }
    set
    {
      this.savedScrollRatio = value;
    }
  }

  /// <summary>
  /// Unscaled page sizes; every layout multiplies these by the zoom, so they are never changed
  /// here.
  /// </summary>
  internal int[] BasePageWidths
  {
    get
    {
      return this.basePageWidths;
    }
  }

  internal int[] BasePageHeights
  {
    get
    {
      return this.basePageHeights;
    }
  }

  internal Zoom CurrentZoom
  {
    get
    {
      return this.zoom;
    }
    set
    {
      this.zoom = value;
    }
  }

  internal Orientation CurrentOrientation
  {
    get
    {
      return this.orientation;
    }
    set
    {
      this.orientation = value;
    }
  }

  internal PageDisplayMode DisplayMode
  {
    get
    {
      return this.displayMode;
    }
    set
    {
      this.displayMode = value;
    }
  }

  internal void ApplyZoomFactor(float factor)
  {
    this.SetZoomFactor(factor);
  }

  internal void ApplyZoom(Zoom zoom)
  {
    this.SetZoom(zoom);
  }

  /// <summary>
  /// Stamps the current local time in ticks for LastUpdateTicks.
  /// </summary>
  internal void MarkUpdated()
  {
    DateTime now = DateTime.Now;
    this.lastUpdateTicks = now.Ticks;
  }

  internal void ScrollTo(int x, int y, [MarshalAs(UnmanagedType.U1)] bool setCurrent)
  {
    this.ScrollToPosition(x, y, setCurrent);
  }

  /// <summary>
  /// Turns a page index into a scroll target a few pixels up and left of the page's location. A
  /// page is treated as the left one when it has no partner or comes before its partner. A left
  /// page at (100, 500) gives (96, 498); a right page gives (99, 498).
  /// </summary>
  internal Point GetPageOrigin(int page)
  {
    bool isLeftPage;
    int partner = this.GetPartnerPage(page);
    if (partner != -1 && page >= partner)
      isLeftPage = false;
    else
      isLeftPage = true;
    Point point;
    Point location = this.GetPageLocation(page);
    Point origin = new Point();
    if (isLeftPage)
    {
      point = new Point(location.X - 4, location.Y - 2);
      origin = point;
    }
    else
    {
      point = new Point(location.X - 1, location.Y - 2);
      origin = point;
    }
    return origin;
  }

  /// <summary>
  /// Lowers ZoomFactor in steps of 0.001 until ZoomFactor * size no longer exceeds limit. With
  /// factor 1.0, size 1000 and limit 995, it stops near 0.995 after about five steps. Rounding
  /// error builds up in the float subtraction. A factor that already fits is left unchanged.
  /// </summary>
  internal void ClampZoomToSize(int size, int limit)
  {
    float pageSize = size;
    float maxSize = limit;
    if ((double) this.ZoomFactor * (double) pageSize <= (double) maxSize)
      return;
    do
    {
      this.ZoomFactor = this.ZoomFactor - 0.001f;
    }
    while ((double) this.ZoomFactor * (double) pageSize > (double) maxSize);
  }

  /// <summary>
  /// Returns false only for the second page of a pair, that is, when a partner exists and the page
  /// index is not below it. Lone pages and first pages of a pair return true.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal bool IsPageVisible(int page)
  {
    int partner = this.GetPartnerPage(page);
    if (partner != -1 && page >= partner)
      return false;
    return true;
  }

  internal void GoToPage(int page, [MarshalAs(UnmanagedType.U1)] bool setCurrent)
  {
    // Clamps below first and then above. With pageCount 0 the upper bound of -1 wins, so page
    // becomes -1.
    if (page < 0)
      page = 0;
    int last = this.pageCount - 1;
    if (page > last)
      page = last;
    Point point = this.GetPageOrigin(page);
    // Scrolls without asking ScrollToPosition to set the current page; currentPage changes only
    // through the assignment below, and only when setCurrent is true.
    this.ScrollToPosition(point.X, point.Y, false);
    if (!setCurrent)
      return;
    this.currentPage = page;
  }

  /// <summary>
  /// Scrolls to the last page and always makes it current. With pageCount 0 the two clamps leave
  /// the index at -1.
  /// </summary>
  internal void GoToLastPage()
  {
    int last = this.pageCount - 1;
    int index = last;
    if (index < 0)
      index = 0;
    if (index > last)
      index = last;
    Point point = this.GetPageOrigin(index);
    this.ScrollToPosition(point.X, point.Y, false);
    this.currentPage = index;
  }

  /// <summary>
  /// Scrolls to page 0 and makes it current; only an empty document, where last is -1, changes the
  /// index to -1.
  /// </summary>
  internal void GoToFirstPage()
  {
    int index = 0;
    int last = this.pageCount - 1;
    if (0 > last)
      index = last;
    Point point = this.GetPageOrigin(index);
    this.ScrollToPosition(point.X, point.Y, false);
    this.currentPage = index;
  }

  /// <summary>
  /// Bottom of the page's row in document pixels: row offset plus the taller page of the pair plus
  /// one gap. For example, heights 800 and 900 at offset 1000 with gap 10 give 1910.
  /// </summary>
  internal int GetPageBottom(int page)
  {
    int partner = this.GetPartnerPage(page);
    int bottom;
    if (partner == -1)
    {
      bottom = this.pageHeights[page] + this.pageOffsets[page] + this.pageGap;
    }
    else
    {
      int[] heights = this.pageHeights;
      bottom = Math.Max(heights[page], heights[partner]) + this.pageOffsets[page] + this.pageGap;
    }
    return bottom;
  }

  /// <summary>
  /// Stacks pages in one column, each scaled by its own factor from GetZoomScale. Page 0 is read
  /// without a check, so pageCount must be at least 1.
  /// </summary>
  private void LayoutSingleColumn(Zoom zoom)
  {
    float scale = this.GetZoomScale(0, zoom);
    // The cast truncates: a base width of 612 at scale 1.5 gives 918, and 613 at 1.5 gives 919
    // rather than 919.5.
    this.pageWidths[0] = (int) ((double) (float) this.basePageWidths[0] * (double) scale);
    this.pageHeights[0] = (int) ((double) (float) this.basePageHeights[0] * (double) scale);
    this.pageOffsets[0] = 0;
    this.maxRowWidth = this.margin * 2 + this.pageWidths[0];
    for (int index = 1; index < this.pageCount; ++index)
    {
      scale = this.GetZoomScale(index, zoom);
      this.pageWidths[index] = (int) ((double) (float) this.basePageWidths[index] * (double) scale);
      this.pageHeights[index] = (int) ((double) (float) this.basePageHeights[index] * (double) scale);
      this.maxRowWidth = Math.Max(this.maxRowWidth, this.margin * 2 + this.pageWidths[index]);
      // Each offset builds on the previous page's bottom plus a gap. With heights 800 and 900 and
      // gap 10, the offsets are 0 and 810.
      this.pageOffsets[index] = this.pageHeights[index - 1] + this.pageOffsets[index - 1] + this.pageGap;
    }
    int last = this.pageCount - 1;
    // Continuing that example: 810 + 900 + 10 = 1720.
    this.totalHeight = this.pageOffsets[last] + this.pageHeights[last] + this.pageGap;
  }

  /// <summary>
  /// Same stacking as the Zoom overload, but every page uses the one given factor.
  /// </summary>
  private void LayoutSingleColumn(float factor)
  {
    this.pageWidths[0] = (int) ((double) (float) this.basePageWidths[0] * (double) factor);
    this.pageHeights[0] = (int) ((double) (float) this.basePageHeights[0] * (double) factor);
    this.pageOffsets[0] = 0;
    this.maxRowWidth = this.margin * 2 + this.pageWidths[0];
    for (int index = 1; index < this.pageCount; ++index)
    {
      this.pageWidths[index] = (int) ((double) (float) this.basePageWidths[index] * (double) factor);
      this.pageHeights[index] = (int) ((double) (float) this.basePageHeights[index] * (double) factor);
      this.maxRowWidth = Math.Max(this.maxRowWidth, this.margin * 2 + this.pageWidths[index]);
      this.pageOffsets[index] = this.pageHeights[index - 1] + this.pageOffsets[index - 1] + this.pageGap;
    }
    int last = this.pageCount - 1;
    this.totalHeight = this.pageOffsets[last] + this.pageHeights[last] + this.pageGap;
  }

  /// <summary>
  /// Lays pages out in pairs (0,1), (2,3) and so on, each pair sharing one offset. An odd last page
  /// sits alone in the left column. Each row's offset is the previous offset plus the taller page
  /// of the previous pair plus a gap. With all heights 800, gap 10 and five pages, the offsets are
  /// 0, 0, 810, 810, 1620 and totalHeight is 2430.
  /// </summary>
  private void LayoutFacing(float factor)
  {
    this.pageWidths[0] = (int) ((double) (float) this.basePageWidths[0] * (double) factor);
    this.pageHeights[0] = (int) ((double) (float) this.basePageHeights[0] * (double) factor);
    this.pageOffsets[0] = 0;
    this.leftColumnWidth = this.pageWidths[0];
    if (this.pageCount > 1)
    {
      this.pageWidths[1] = (int) ((double) (float) this.basePageWidths[1] * (double) factor);
      this.pageHeights[1] = (int) ((double) (float) this.basePageHeights[1] * (double) factor);
      this.pageOffsets[1] = 0;
      // Pages 0 and 1 both start at offset 0 as the first row.
      this.rightColumnWidth = this.pageWidths[1];
    }
    // The loop covers only complete pairs from page 2 on; with three pages it is skipped and page
    // 2 is handled as the odd last page below.
    if (3 < this.pageCount)
    {
      for (int index = 2; index + 1 < this.pageCount; index += 2)
      {
        this.pageWidths[index + 1] = (int) ((double) (float) this.basePageWidths[index + 1] * (double) factor);
        this.pageHeights[index + 1] = (int) ((double) (float) this.basePageHeights[index + 1] * (double) factor);
        this.pageWidths[index] = (int) ((double) (float) this.basePageWidths[index] * (double) factor);
        this.pageHeights[index] = (int) ((double) (float) this.basePageHeights[index] * (double) factor);
        this.leftColumnWidth = Math.Max(this.leftColumnWidth, this.pageWidths[index]);
        this.rightColumnWidth = Math.Max(this.rightColumnWidth, this.pageWidths[index + 1]);
        // Pages index-2 and index-1 are the previous pair, and pageOffsets[index-1] is their
        // shared offset.
        this.pageOffsets[index] = Math.Max(this.pageHeights[index - 1 - 1], this.pageHeights[index - 1]) + this.pageOffsets[index - 1] + this.pageGap;
        this.pageOffsets[index + 1] = this.pageOffsets[index];
      }
    }
    int count = this.pageCount;
    // An odd count leaves the last page alone in the left column, so its width joins
    // leftColumnWidth. Its offset comes from the pair just above it, pages count-3 and count-2.
    if (count % 2 == 1)
    {
      if (count > 1)
      {
        int lastPage = count - 1;
        this.pageWidths[lastPage] = (int) ((double) (float) this.basePageWidths[lastPage] * (double) factor);
        this.pageHeights[lastPage] = (int) ((double) (float) this.basePageHeights[lastPage] * (double) factor);
        this.leftColumnWidth = Math.Max(this.leftColumnWidth, this.pageWidths[this.pageCount - 1]);
        count = this.pageCount;
        this.pageOffsets[count - 1] = Math.Max(this.pageHeights[count - 3], this.pageHeights[count - 2]) + this.pageOffsets[count - 2] + this.pageGap;
      }
      int last = this.pageCount - 1;
      // For a single page, this is the only height step: offset 0 plus height plus gap.
      this.totalHeight = this.pageOffsets[last] + this.pageHeights[last] + this.pageGap;
    }
    else
      this.totalHeight = Math.Max(this.pageHeights[count - 1], this.pageHeights[count - 2]) + this.pageOffsets[this.pageCount - 1] + this.pageGap;
    int sideMargin = this.margin;
    // The margin is added once, after all maxima are found, so each column width includes the
    // outer margin on its side.
    this.leftColumnWidth = this.leftColumnWidth + sideMargin;
    this.rightColumnWidth = this.rightColumnWidth + sideMargin;
  }

  /// <summary>
  /// Puts page 0 alone as the first row, then pairs (1,2), (3,4) and so on. An even count leaves
  /// the last page alone in the left column. With a single page, totalHeight stays at page 0's
  /// height plus one gap.
  /// </summary>
  private void LayoutFacingWithCover(float factor)
  {
    this.pageWidths[0] = (int) ((double) (float) this.basePageWidths[0] * (double) factor);
    this.pageHeights[0] = (int) ((double) (float) this.basePageHeights[0] * (double) factor);
    this.pageOffsets[0] = 0;
    this.totalHeight = this.pageHeights[0] + this.pageGap;
    int[] widths = this.pageWidths;
    int gap = this.columnGap;
    // The cover starts both column widths at half its width less the gap, so left + gap + right
    // equals the cover width. For example, a 610 cover with gap 10 gives 300 each.
    this.leftColumnWidth = (widths[0] - gap) / 2;
    this.rightColumnWidth = (widths[0] - gap) / 2;
    int index = 2;
    if (index < this.pageCount)
    {
      do
      {
        this.pageWidths[index] = (int) ((double) (float) this.basePageWidths[index] * (double) factor);
        this.pageHeights[index] = (int) ((double) (float) this.basePageHeights[index] * (double) factor);
        this.pageWidths[index - 1] = (int) ((double) (float) this.basePageWidths[index - 1] * (double) factor);
        this.pageHeights[index - 1] = (int) ((double) (float) this.basePageHeights[index - 1] * (double) factor);
        this.leftColumnWidth = Math.Max(this.leftColumnWidth, this.pageWidths[index - 1]);
        this.rightColumnWidth = Math.Max(this.rightColumnWidth, this.pageWidths[index]);
        // The first pair sits right under the cover; later pairs stack under the taller page of
        // the pair above, pages index-3 and index-2.
        if (index == 2)
          this.pageOffsets[1] = this.pageHeights[0] + this.pageGap;
        else
          this.pageOffsets[index - 1] = Math.Max(this.pageHeights[index - 3], this.pageHeights[index - 2]) + this.pageOffsets[index - 2] + this.pageGap;
        // The right page of a pair shares the left page's offset.
        this.pageOffsets[index] = this.pageOffsets[index - 1];
        index += 2;
      }
      while (index < this.pageCount);
    }
    int count = this.pageCount;
    // An even count means the last page has no right partner. It is scaled here, and its offset
    // follows the pair above it, using that pair's offset at count-3.
    if (count % 2 == 0 && count > 1)
    {
      int lastPage = count - 1;
      this.pageWidths[lastPage] = (int) ((double) (float) this.basePageWidths[lastPage] * (double) factor);
      this.pageHeights[lastPage] = (int) ((double) (float) this.basePageHeights[lastPage] * (double) factor);
      this.leftColumnWidth = Math.Max(this.leftColumnWidth, this.pageWidths[this.pageCount - 1]);
      if ((count = this.pageCount) == 2)
        this.pageOffsets[1] = this.pageHeights[0] + this.pageGap;
      else
        this.pageOffsets[count - 1] = Math.Max(this.pageHeights[count - 3], this.pageHeights[count - 2]) + this.pageOffsets[count - 3] + this.pageGap;
    }
    int total = this.pageCount;
    // One page keeps the cover-only height set at the start. An even count ends with the lone left
    // page, whose own bottom closes the document; an odd count ends on a pair.
    if (total != 1)
    {
      if (total % 2 == 0)
      {
        int last = total - 1;
        this.totalHeight = this.pageOffsets[last] + this.pageHeights[last] + this.pageGap;
      }
      else
        this.totalHeight = Math.Max(this.pageHeights[total - 1], this.pageHeights[total - 2]) + this.pageOffsets[this.pageCount - 1] + this.pageGap;
    }
    int sideMargin = this.margin;
    this.leftColumnWidth = this.leftColumnWidth + sideMargin;
    // As in the other facing layout, the margins are added only after all column maxima are known.
    this.rightColumnWidth = this.rightColumnWidth + sideMargin;
  }

  /// <summary>
  /// Shows one page: the one whose row holds y. Both x and y are clamped in place so the caller's
  /// scroll position matches what is drawn. It emits a single tile with the source rectangle in
  /// scaled page pixels, the viewport destination and the scale.
  /// </summary>
  private void BuildSinglePageTiles(ref int x, ref int y)
  {
    int page = -1;
    int count = this.pageCount;
    int top = y;
    // Finds the first page starting below y; the page before it holds y. A y below 0 stops at
    // index 0 with page -1, and a y past every offset finds nothing; both then fall through to the
    // last page.
    for (int index = 0; index < this.pageCount; ++index)
    {
      if (top < this.pageOffsets[index])
      {
        page = index - 1;
        break;
      }
    }
    if (page == -1)
      page = count - 1;
    // The farthest x scroll is the page plus two margins less the viewport width, or 0 if that
    // fits.
    int maxX = (this.margin << 1) - this.viewport.Width + this.pageWidths[page];
    if (maxX < 0)
      maxX = 0;
    if (x > maxX)
      x = maxX;
    int offsetInPage = y - this.pageOffsets[page];
    // The ratio is taken before the vertical clamp below, so it reflects the requested y.
    this.pageScrollRatio = (float) offsetInPage / (float) this.pageHeights[page];
    int sideMargin = this.margin;
    int viewRight = this.viewport.Width + x;
    int pageWidth = this.pageWidths[page];
    int srcX;
    int width;
    int destX;
    // When page and margins fit the viewport width, the page is centered. Otherwise the left
    // margin shows while x is within it, and after that the page is cut at x - margin. For
    // example, with margin 10, viewport 500, page 800 and x = 100, srcX is 90, width 500 and destX
    // 0.
    if (sideMargin * 2 + pageWidth <= this.viewport.Width)
    {
      srcX = 0;
      width = pageWidth;
      destX = (this.viewport.Width - this.pageWidths[page]) / 2;
    }
    else if (x <= sideMargin)
    {
      srcX = 0;
      width = viewRight - sideMargin;
      if (width > pageWidth)
        width = pageWidth;
      destX = sideMargin - x;
    }
    else
    {
      srcX = x - sideMargin;
      width = pageWidth - srcX;
      if (width > this.viewport.Width)
        width = this.viewport.Width;
      destX = 0;
    }
    // Stops scrolling at the point where the page bottom plus one gap meets the viewport bottom,
    // moving y back if the request went further.
    int maxOffset = this.pageHeights[page] - this.viewport.Height + this.pageGap;
    if (maxOffset < 0)
      maxOffset = 0;
    if (offsetInPage > maxOffset)
    {
      offsetInPage = maxOffset;
      y = this.pageOffsets[page] + maxOffset;
    }
    // Half a gap of space is kept above the page, so the first gap/2 pixels of the row are empty.
    int destY = this.pageGap / 2;
    int viewBottom = this.viewport.Height + offsetInPage;
    int pageHeight = this.pageHeights[page];
    int srcY;
    int height;
    if (this.pageGap + pageHeight <= this.viewport.Height)
    {
      destY = (this.viewport.Height - pageHeight) / 2;
      srcY = 0;
      height = pageHeight;
      y = this.pageOffsets[page];
    }
    else if (offsetInPage <= destY)
    {
      // Still inside the top half-gap. For example, gap 10, viewport height 600 and offset 3 give
      // destY 2, srcY 0 and height 598.
      srcY = 0;
      height = viewBottom - destY;
      destY = destY - offsetInPage;
      if (height > pageHeight)
        height = pageHeight;
    }
    else
    {
      srcY = offsetInPage - destY;
      height = pageHeight - srcY;
      destY = 0;
      if (height > this.viewport.Height)
        height = this.viewport.Height;
    }
    // Tiles are rebuilt from scratch, and a fully clipped page adds no tile.
    this.tiles.Clear();
    if (width > 0 && height > 0)
    {
      double scaledWidth = Convert.ToSingle(this.pageWidths[page]);
      // Scale is the scaled width over the base width of this page, for example 918 / 612 = 1.5.
      float scale = (float) (scaledWidth / Convert.ToSingle(this.basePageWidths[page]));
      Size size = new Size(width, height);
      Point destinationPoint = new Point(destX, destY);
      Point sourcePoint = new Point(srcX, srcY);
      PageLayout tile = new PageLayout(page, sourcePoint, destinationPoint, size, scale);
      this.tiles.Add(tile);
    }
    this.topPage = page;
    this.lastVisiblePage = page;
    this.partnerPage = -1;
    // Reports the single page's row height, the possibly adjusted y and the page width plus two
    // margins.
    this.UpdateScrollInfo(this.pageHeights[page] + this.pageGap, y, this.margin * 2 + this.pageWidths[page], false, 1);
  }

  /// <summary>
  /// Shows the pair whose row holds y in the (0,1), (2,3) layout. It works out each page's
  /// horizontal slice inline, takes the vertical slices from ComputeRowVerticalSpan, then adds up
  /// to two tiles. The right tile is placed relative to the left one, so leftDestX and leftWidth
  /// must be set in every branch.
  /// </summary>
  private void BuildFacingTiles(ref int x, ref int y)
  {
    int leftSrcX = 0;
    int leftSrcY = 0;
    int leftHeight = 0;
    bool showLeft = true;
    int leftPage = -1;
    int rightSrcX = 0;
    int rightSrcY = 0;
    int rightWidth = 0;
    int rightHeight = 0;
    bool showRight = true;
    int rightPage = -1;
    int leftDestY = 0;
    int rightDestY = 0;
    int top = y;
    this.FindFacingRow(ref showLeft, ref showRight, ref leftPage, ref rightPage, top);
    int[] heights = this.pageHeights;
    // Uses y before ComputeRowVerticalSpan may adjust it.
    this.pageScrollRatio = (float) (top - this.pageOffsets[leftPage]) / (float) heights[leftPage];
    int rowWidth;
    int rowHeight;
    if (rightPage != -1)
    {
      int[] widths = this.pageWidths;
      // A full pair is two margins, both pages and one column gap wide.
      rowWidth = this.margin * 2 + (widths[rightPage] + widths[leftPage]) + this.columnGap;
      rowHeight = Math.Max(heights[leftPage], heights[rightPage]) + this.pageGap;
    }
    else
    {
      // A lone page is sized as if an equal-width empty page sat beside it. For example, width
      // 600, margin 10 and gap 20 give 1240.
      rowWidth = (this.pageWidths[leftPage] + this.margin) * 2 + this.columnGap;
      rowHeight = heights[leftPage] + this.pageGap;
    }
    int gap = this.columnGap;
    int sideMargin = this.margin;
    int leftEnd = this.pageWidths[leftPage] + sideMargin;
    int rightStart = leftEnd + gap;
    int viewRight = this.viewport.Width + x;
    int maxX = rowWidth - this.viewport.Width;
    if (maxX < 0)
      maxX = 0;
    if (x > maxX)
      x = maxX;
    int leftWidth;
    int leftDestX;
    if (rowWidth < this.viewport.Width)
    {
      // The whole row fits, so the row is centered and the left page starts one margin inside it.
      leftSrcX = 0;
      int[] widths = this.pageWidths;
      leftWidth = widths[leftPage];
      if (rightPage != -1)
      {
        rightSrcX = 0;
        rightWidth = widths[rightPage];
      }
      leftDestX = (this.viewport.Width - rowWidth) / 2 + this.margin;
    }
    else if (viewRight <= rightStart)
    {
      // The view ends before the right page starts, so only the left page can be drawn.
      showRight = false;
      if (x <= sideMargin)
      {
        leftSrcX = 0;
        leftWidth = viewRight - sideMargin;
        int pageWidth = this.pageWidths[leftPage];
        if (leftWidth > pageWidth)
          leftWidth = pageWidth;
        leftDestX = this.margin - x;
      }
      else
      {
        leftSrcX = x - this.margin;
        leftWidth = this.pageWidths[leftPage] - leftSrcX;
        leftDestX = 0;
        if (leftWidth > this.viewport.Width)
          leftWidth = this.viewport.Width;
      }
    }
    else
    {
      if (x > leftEnd && rightPage != -1)
      {
        // The view starts past the left page, so the left tile gets width 0. leftDestX is set so
        // that leftDestX + columnGap lands where the right page's edge falls in the viewport.
        leftWidth = 0;
        int pageWidth = this.pageWidths[rightPage];
        if (x > pageWidth + rightStart)
        {
          showRight = false;
          rightWidth = 0;
          // The view starts past the right page too, so nothing is drawn.
          leftDestX = this.viewport.Width;
        }
        else if (x <= rightStart)
        {
          rightSrcX = 0;
          rightWidth = viewRight - rightStart;
          // The gap before the right page is on screen, so the right page starts at rightStart -
          // x.
          leftDestX = leftEnd - x;
          if (rightWidth > pageWidth)
            rightWidth = pageWidth;
        }
        else
        {
          rightSrcX = x - rightStart;
          rightWidth = pageWidth - rightSrcX;
          // With -gap the right tile's destX, computed as leftDestX + 0 + gap, comes out at 0.
          leftDestX = -gap;
          if (rightWidth > this.viewport.Width)
            rightWidth = this.viewport.Width;
        }
      }
      else if (x > sideMargin)
      {
        // The view starts inside the left page, cutting it at x - margin; the right page shows
        // from its left edge for whatever width remains.
        leftSrcX = x - sideMargin;
        int[] widths = this.pageWidths;
        leftWidth = widths[leftPage] - leftSrcX;
        if (rightPage != -1)
        {
          rightSrcX = 0;
          rightWidth = viewRight - rightStart;
          if (rightWidth > widths[rightPage])
            rightWidth = widths[rightPage];
        }
        leftDestX = 0;
      }
      else
      {
        // The left margin is still visible, so the left page is drawn whole at margin - x.
        leftDestX = this.margin - x;
        leftSrcX = 0;
        int[] widths = this.pageWidths;
        leftWidth = widths[leftPage];
        if (rightPage != -1)
        {
          rightSrcX = 0;
          rightWidth = viewRight - rightStart;
          if (rightWidth > widths[rightPage])
            rightWidth = widths[rightPage];
        }
      }
    }
    // Vertical slicing is shared with other callers and may move y to keep the row in range.
    this.ComputeRowVerticalSpan(ref showRight, ref showLeft, ref leftSrcY, ref rightSrcY, ref leftHeight, ref rightHeight, this.pageGap, leftPage, rightPage, ref y, ref leftDestY, ref rightDestY);
    this.tiles.Clear();
    if (showLeft && leftWidth > 0 && leftHeight > 0)
    {
      double scaledWidth = Convert.ToSingle(this.pageWidths[leftPage]);
      float scale = (float) (scaledWidth / Convert.ToSingle(this.basePageWidths[leftPage]));
      Size size = new Size(leftWidth, leftHeight);
      Point destinationPoint = new Point(leftDestX, leftDestY);
      Point sourcePoint = new Point(leftSrcX, leftSrcY);
      PageLayout tile = new PageLayout(leftPage, sourcePoint, destinationPoint, size, scale);
      this.tiles.Add(tile);
    }
    if (showRight)
    {
      // Placed one column gap after the left tile's right edge.
      int rightDestX = this.columnGap + leftDestX + leftWidth;
      if (rightWidth > 0 && rightHeight > 0)
      {
        double scaledWidth = Convert.ToSingle(this.pageWidths[rightPage]);
        float scale = (float) (scaledWidth / Convert.ToSingle(this.basePageWidths[rightPage]));
        Size size = new Size(rightWidth, rightHeight);
        Point destinationPoint = new Point(rightDestX, rightDestY);
        Point sourcePoint = new Point(rightSrcX, rightSrcY);
        PageLayout tile = new PageLayout(rightPage, sourcePoint, destinationPoint, size, scale);
        this.tiles.Add(tile);
      }
    }
    this.topPage = leftPage;
    this.partnerPage = rightPage;
    this.lastVisiblePage = leftPage;
    if (rightPage != -1)
      this.lastVisiblePage = rightPage;
    // The last argument gives the number of pages per row.
    this.UpdateScrollInfo(rowHeight, y, rowWidth, false, 2);
  }

  /// <summary>
  /// Same as BuildFacingTiles for the layout with page 0 alone on top. Horizontal slicing is done
  /// by ComputeHorizontalSpan with coverFirst set, and vertical slicing by ComputeRowVerticalSpan.
  /// </summary>
  private void BuildCoverFacingTiles(ref int x, ref int y)
  {
    int leftSrcX = 0;
    int leftSrcY = 0;
    int leftWidth = 0;
    int leftHeight = 0;
    bool showLeft = true;
    int leftPage = -1;
    int rightSrcX = 0;
    int rightSrcY = 0;
    int rightWidth = 0;
    int rightHeight = 0;
    bool showRight = true;
    int rightPage = -1;
    int leftDestX = 0;
    int leftDestY = 0;
    int rightDestY = 0;
    int top = y;
    this.FindCoverFacingRow(ref showLeft, ref showRight, ref leftPage, ref rightPage, top);
    int[] heights = this.pageHeights;
    this.pageScrollRatio = (float) (top - this.pageOffsets[leftPage]) / (float) heights[leftPage];
    int rowWidth;
    int rowHeight;
    if (leftPage == 0)
    {
      // The cover row is only page 0 plus its two margins.
      rowWidth = this.margin * 2 + this.pageWidths[0];
      rowHeight = heights[0] + this.pageGap;
    }
    else if (rightPage != -1)
    {
      int[] widths = this.pageWidths;
      rowWidth = this.margin * 2 + (widths[rightPage] + widths[leftPage]) + this.columnGap;
      rowHeight = Math.Max(heights[leftPage], heights[rightPage]) + this.pageGap;
    }
    else
    {
      // A lone trailing page is sized as if an empty equal page sat beside it.
      rowWidth = (this.pageWidths[leftPage] + this.margin) * 2 + this.columnGap;
      rowHeight = heights[leftPage] + this.pageGap;
    }
    this.ComputeHorizontalSpan(ref showRight, ref showLeft, ref leftSrcX, ref rightSrcX, ref leftWidth, ref rightWidth, this.columnGap, leftPage, rightPage, ref x, ref leftDestX, true, rowWidth);
    this.ComputeRowVerticalSpan(ref showRight, ref showLeft, ref leftSrcY, ref rightSrcY, ref leftHeight, ref rightHeight, this.pageGap, leftPage, rightPage, ref y, ref leftDestY, ref rightDestY);
    this.tiles.Clear();
    if (showLeft && leftWidth > 0 && leftHeight > 0)
    {
      double scaledWidth = Convert.ToSingle(this.pageWidths[leftPage]);
      float scale = (float) (scaledWidth / Convert.ToSingle(this.basePageWidths[leftPage]));
      Size size = new Size(leftWidth, leftHeight);
      Point destinationPoint = new Point(leftDestX, leftDestY);
      Point sourcePoint = new Point(leftSrcX, leftSrcY);
      PageLayout tile = new PageLayout(leftPage, sourcePoint, destinationPoint, size, scale);
      this.tiles.Add(tile);
    }
    if (showRight)
    {
      int rightDestX = this.columnGap + leftDestX + leftWidth;
      if (rightWidth > 0 && rightHeight > 0)
      {
        double scaledWidth = Convert.ToSingle(this.pageWidths[rightPage]);
        float scale = (float) (scaledWidth / Convert.ToSingle(this.basePageWidths[rightPage]));
        Size size = new Size(rightWidth, rightHeight);
        Point destinationPoint = new Point(rightDestX, rightDestY);
        Point sourcePoint = new Point(rightSrcX, rightSrcY);
        PageLayout tile = new PageLayout(rightPage, sourcePoint, destinationPoint, size, scale);
        this.tiles.Add(tile);
      }
    }
    this.lastVisiblePage = leftPage;
    if (rightPage != -1)
      this.lastVisiblePage = rightPage;
    this.topPage = leftPage;
    this.partnerPage = rightPage;
    // The true flag marks the layout with the cover alone on top.
    this.UpdateScrollInfo(rowHeight, y, rowWidth, true, 2);
  }

  /// <summary>
  /// Works out the horizontal slice of a row's first page, called primary, and of its partner, all
  /// relative to the left margin. x is clamped to the row width, and destX receives the primary's
  /// viewport position; callers place the partner at destX + primaryWidth + gap. Outputs a branch
  /// does not set keep the caller's values, so callers start them at 0.
  /// </summary>
  private void ComputeHorizontalSpan(ref bool showPartner, ref bool showPrimary, ref int primarySrcX, ref int partnerSrcX, ref int primaryWidth, ref int partnerWidth, int gap, int page, int partner, ref int x, ref int destX, bool coverFirst, int rowWidth)
  {
    int sideMargin = this.margin;
    int primaryEnd = this.pageWidths[page] + sideMargin;
    int partnerStart = primaryEnd + gap;
    int viewRight = this.viewport.Width + x;
    int maxX = rowWidth - this.viewport.Width;
    if (maxX < 0)
      maxX = 0;
    if (x > maxX)
      x = maxX;
    if (coverFirst && page == 0)
    {
      // The cover stands alone, so it follows the single-page rules: centered when the row fits,
      // otherwise cut by the left margin.
      showPartner = false;
      if (rowWidth < this.viewport.Width)
      {
        primarySrcX = 0;
        primaryWidth = this.pageWidths[0];
        destX = (this.viewport.Width - this.pageWidths[0]) / 2;
      }
      else if (x <= sideMargin)
      {
        primarySrcX = 0;
        primaryWidth = viewRight - sideMargin;
        if (primaryWidth > this.pageWidths[0])
          primaryWidth = this.pageWidths[0];
        destX = this.margin - x;
      }
      else
      {
        primarySrcX = x - sideMargin;
        primaryWidth = this.pageWidths[0] - primarySrcX;
        if (primaryWidth > this.viewport.Width)
          primaryWidth = this.viewport.Width;
        destX = 0;
      }
    }
    else if (rowWidth < this.viewport.Width)
    {
      primarySrcX = 0;
      primaryWidth = this.pageWidths[page];
      if (partner != -1)
      {
        partnerSrcX = 0;
        partnerWidth = this.pageWidths[partner];
      }
      // The whole row fits, so it is centered and the primary starts one margin in.
      destX = (this.viewport.Width - rowWidth) / 2 + this.margin;
    }
    else if (viewRight <= partnerStart)
    {
      // The partner starts at or beyond the view's right edge.
      showPartner = false;
      if (x <= sideMargin)
      {
        primarySrcX = 0;
        primaryWidth = viewRight - sideMargin;
        if (primaryWidth > this.pageWidths[page])
          primaryWidth = this.pageWidths[page];
        destX = this.margin - x;
      }
      else
      {
        primarySrcX = x - this.margin;
        primaryWidth = this.pageWidths[page] - primarySrcX;
        destX = 0;
        if (primaryWidth > this.viewport.Width)
          primaryWidth = this.viewport.Width;
      }
    }
    else
    {
      if (x > primaryEnd && partner != -1)
      {
        // The view starts past the primary. destX is set so that destX + gap gives the partner's
        // on-screen x: primaryEnd - x while the gap is visible, and -gap once x is inside the
        // partner.
        primaryWidth = 0;
        if (x > this.pageWidths[partner] + partnerStart)
        {
          showPartner = false;
          partnerWidth = 0;
          destX = this.viewport.Width;
        }
        else if (x <= partnerStart)
        {
          partnerSrcX = 0;
          partnerWidth = viewRight - partnerStart;
          destX = primaryEnd - x;
          if (partnerWidth > this.pageWidths[partner])
            partnerWidth = this.pageWidths[partner];
        }
        else
        {
          partnerSrcX = x - partnerStart;
          partnerWidth = this.pageWidths[partner] - partnerSrcX;
          destX = -gap;
          if (partnerWidth > this.viewport.Width)
            partnerWidth = this.viewport.Width;
        }
      }
      else if (x > sideMargin)
      {
        // The view starts inside the primary, so it is cut at x - margin and the partner fills
        // what remains of the view.
        primarySrcX = x - sideMargin;
        primaryWidth = this.pageWidths[page] - primarySrcX;
        if (partner != -1)
        {
          partnerSrcX = 0;
          partnerWidth = viewRight - partnerStart;
          if (partnerWidth > this.pageWidths[partner])
            partnerWidth = this.pageWidths[partner];
        }
        destX = 0;
      }
      else
      {
        destX = this.margin - x;
        primarySrcX = 0;
        primaryWidth = this.pageWidths[page];
        if (partner != -1)
        {
          partnerSrcX = 0;
          partnerWidth = viewRight - partnerStart;
          if (partnerWidth > this.pageWidths[partner])
            partnerWidth = this.pageWidths[partner];
        }
      }
    }
  }

  /// <summary>
  /// Like ComputeHorizontalSpan, but the primary is placed so its right edge meets leftColumnWidth,
  /// so pages of different widths line up at the spine. For example, leftColumnWidth 610 and page
  /// width 500 give an indent of 110. Unlike that method, it can also hide the primary when the
  /// view is wholly to one side of it.
  /// </summary>
  private void ComputeAlignedHorizontalSpan(ref bool showPartner, ref bool showPrimary, ref int primarySrcX, ref int partnerSrcX, ref int primaryWidth, ref int partnerWidth, int page, int partner, ref int x, ref int destX, bool coverFirst, int rowWidth)
  {
    int indent = this.leftColumnWidth - this.pageWidths[page];
    destX = indent;
    int left = indent;
    int primaryEnd = this.pageWidths[page] + indent;
    int partnerStart = this.columnGap + primaryEnd;
    int viewRight = this.viewport.Width + x;
    int maxX = rowWidth - this.viewport.Width;
    if (maxX < 0)
      maxX = 0;
    if (x > maxX)
      x = maxX;
    if (coverFirst && page == 0)
    {
      showPartner = false;
      // The cover is centered within the row width instead of being aligned to the spine.
      int centered = (rowWidth - this.pageWidths[0]) / 2;
      destX = centered;
      left = centered;
      primaryEnd = this.pageWidths[0] + centered;
      if (rowWidth < this.viewport.Width)
      {
        primarySrcX = 0;
        primaryWidth = this.pageWidths[0];
        destX = (this.viewport.Width - this.pageWidths[0]) / 2;
      }
      else if (viewRight > destX && x <= primaryEnd)
      {
        if (x <= left)
        {
          primarySrcX = 0;
          primaryWidth = viewRight - left;
          if (primaryWidth > this.pageWidths[0])
            primaryWidth = this.pageWidths[0];
          destX -= x;
        }
        else
        {
          primarySrcX = x - left;
          primaryWidth = this.pageWidths[0] - primarySrcX;
          if (primaryWidth > this.viewport.Width)
            primaryWidth = this.viewport.Width;
          destX = 0;
        }
      }
      else
      {
        // The cover is off screen; destX at the viewport width keeps any following tile out of
        // view.
        showPrimary = false;
        primaryWidth = 0;
        destX = this.viewport.Width;
      }
    }
    else if (rowWidth < this.viewport.Width)
    {
      primarySrcX = 0;
      primaryWidth = this.pageWidths[page];
      if (partner != -1)
      {
        partnerSrcX = 0;
        partnerWidth = this.pageWidths[partner];
      }
      int offset = (this.viewport.Width - rowWidth) / 2;
      // The row is centered in the viewport, then the primary is moved right by its indent inside
      // the left column.
      destX = offset - this.pageWidths[page] + this.leftColumnWidth;
    }
    else if (viewRight <= partnerStart)
    {
      // The partner lies beyond the view's right edge.
      showPartner = false;
      if (x <= primaryEnd && viewRight > destX)
      {
        if (x <= left)
        {
          primarySrcX = 0;
          primaryWidth = viewRight - left;
          if (primaryWidth > this.pageWidths[page])
            primaryWidth = this.pageWidths[page];
          destX -= x;
        }
        else
        {
          primarySrcX = x - left;
          primaryWidth = this.pageWidths[page] - primarySrcX;
          destX = 0;
          if (primaryWidth > this.viewport.Width)
            primaryWidth = this.viewport.Width;
        }
      }
      else
      {
        // The view misses the primary entirely, for example x in the gap after it.
        showPrimary = false;
        destX = this.viewport.Width;
      }
    }
    else
    {
      if (x > primaryEnd && partner != -1)
      {
        // Same offset trick as ComputeHorizontalSpan: destX + columnGap equals the partner's
        // viewport x.
        primaryWidth = 0;
        if (x > this.pageWidths[partner] + partnerStart)
        {
          showPartner = false;
          partnerWidth = 0;
          destX = this.viewport.Width;
        }
        else if (x <= partnerStart)
        {
          partnerSrcX = 0;
          partnerWidth = viewRight - partnerStart;
          destX = primaryEnd - x;
          if (partnerWidth > this.pageWidths[partner])
            partnerWidth = this.pageWidths[partner];
        }
        else
        {
          partnerSrcX = x - partnerStart;
          partnerWidth = this.pageWidths[partner] - partnerSrcX;
          destX = -this.columnGap;
          if (partnerWidth > this.viewport.Width)
            partnerWidth = this.viewport.Width;
        }
      }
      else if (x > left)
      {
        // The view starts inside the primary, so it is cut at x - left.
        primarySrcX = x - left;
        primaryWidth = this.pageWidths[page] - primarySrcX;
        if (partner != -1)
        {
          partnerSrcX = 0;
          partnerWidth = viewRight - partnerStart;
          if (partnerWidth > this.pageWidths[partner])
            partnerWidth = this.pageWidths[partner];
        }
        destX = 0;
      }
      else
      {
        // destX still holds the indent here, so the primary lands at indent - x.
        destX -= x;
        primarySrcX = 0;
        primaryWidth = this.pageWidths[page];
        if (partner != -1)
        {
          partnerSrcX = 0;
          partnerWidth = viewRight - partnerStart;
          if (partnerWidth > this.pageWidths[partner])
            partnerWidth = this.pageWidths[partner];
        }
      }
    }
  }

  /// <summary>
  /// Works out the vertical slice of each page in a row, with y made relative to the row's top.
  /// Each page is centered vertically in the row, at (rowHeight - pageHeight) / 2. trailingSpace
  /// gets the visible height of row space below the primary page. For example, with row 1010, page
  /// 900, y 20 and viewHeight 600: top is 55, height is 565, destY is 35 and trailingSpace is 0.
  /// </summary>
  private void ComputeVerticalSpan(ref bool showPartner, ref bool showPrimary, ref int primarySrcY, ref int partnerSrcY, ref int primaryHeight, ref int partnerHeight, int gap, int page, int partner, int y, int viewHeight, ref int primaryDestY, ref int partnerDestY, ref int trailingSpace)
  {
    y = y - this.pageOffsets[page];
    int pageHeight = this.pageHeights[page];
    int rowHeight;
    // A partner index at or past pageCount counts as no partner.
    if (partner != -1 && partner < this.pageCount)
    {
      int[] heights = this.pageHeights;
      rowHeight = Math.Max(heights[page], heights[partner]) + this.pageGap;
    }
    else
      rowHeight = this.pageHeights[page] + this.pageGap;
    int viewBottom = y + viewHeight;
    // A document shorter than the viewport, viewed from page 0, is drawn whole: both pages are
    // shifted down by half the spare height and then centered in the row.
    if (this.totalHeight < this.viewport.Height && page == 0)
    {
      partnerHeight = 0;
      if (partner != -1 && partner < this.pageCount)
      {
        partnerSrcY = 0;
        partnerHeight = this.pageHeights[partner];
        int top = (this.viewport.Height - this.totalHeight) / 2;
        partnerDestY = top;
        partnerDestY = (rowHeight - this.pageHeights[partner]) / 2 + top;
      }
      primarySrcY = 0;
      primaryHeight = this.pageHeights[0];
      int pageTop = (this.viewport.Height - this.totalHeight) / 2;
      primaryDestY = pageTop;
      primaryDestY = (rowHeight - this.pageHeights[0]) / 2 + pageTop;
      trailingSpace = (rowHeight - this.pageHeights[0]) / 2;
    }
    else
    {
      if (partner != -1 && partner < this.pageCount)
      {
        int partnerTop = (rowHeight - this.pageHeights[partner]) / 2;
        partnerDestY = partnerTop;
        // The partner overlaps the view when its top is above the view bottom and y is not past
        // its bottom.
        if (partnerTop < viewBottom && y <= this.pageHeights[partner] + partnerTop)
        {
          if (y < partnerTop)
          {
            partnerSrcY = 0;
            partnerHeight = viewBottom - partnerDestY;
            partnerDestY -= y;
            int height = this.pageHeights[partner];
            if (partnerHeight > height)
              partnerHeight = height;
          }
          else
          {
            partnerSrcY = y - partnerTop;
            partnerHeight = this.pageHeights[partner] - partnerSrcY;
            partnerDestY = 0;
            if (partnerHeight > viewHeight)
              partnerHeight = viewHeight;
          }
        }
        else
        {
          showPartner = false;
          partnerHeight = 0;
          // A hidden partner still reports where the row's remaining space ends, capped to the
          // view height.
          int remaining = rowHeight - y;
          partnerDestY = remaining;
          if (remaining > viewHeight)
            partnerDestY = viewHeight;
        }
      }
      int primaryTop = (rowHeight - pageHeight) / 2;
      primaryDestY = primaryTop;
      // The primary starts below the view, so no part of it shows.
      if (primaryTop >= viewBottom)
      {
        showPrimary = false;
        primaryHeight = 0;
        primaryDestY = viewHeight;
        trailingSpace = 0;
      }
      else if (y > pageHeight + primaryTop)
      {
        showPrimary = false;
        primaryHeight = 0;
        primaryDestY = 0;
        // Scrolled past the primary, so only the rest of the row below it shows, capped to the
        // view height.
        int remaining = rowHeight - y;
        trailingSpace = remaining;
        if (remaining > viewHeight)
          trailingSpace = viewHeight;
      }
      else if (y < primaryTop)
      {
        // The view starts above the primary. When the whole page then fits, the row space under it
        // counts as trailing space.
        primarySrcY = 0;
        primaryHeight = viewBottom - primaryDestY;
        trailingSpace = 0;
        if (primaryHeight > pageHeight)
        {
          primaryHeight = pageHeight;
          trailingSpace = rowHeight - primaryDestY - pageHeight;
        }
        primaryDestY -= y;
      }
      else
      {
        // The view starts inside the primary. Trailing space counts only when the page bottom
        // comes into view.
        primarySrcY = y - primaryTop;
        primaryHeight = pageHeight - primarySrcY;
        trailingSpace = rowHeight - primaryDestY - pageHeight;
        primaryDestY = 0;
        if (primaryHeight > viewHeight)
        {
          primaryHeight = viewHeight;
          trailingSpace = 0;
        }
      }
    }
  }

  /// <summary>
  /// Finds the row holding y in the cover layout, whose rows are {0}, {1,2}, {3,4} and so on. It
  /// checks the start of each odd page, which opens a row; y above the start of page index+1 means
  /// the row is (index-1, index), or the cover alone when index is 0. For example, with five pages
  /// and y past offset[3], the fallback picks pages 3 and 4.
  /// </summary>
  private void FindCoverFacingRow(ref bool showLeft, ref bool hasPartner, ref int page, ref int partner, int y)
  {
    page = -1;
    partner = -1;
    showLeft = true;
    hasPartner = true;
    int count = this.pageCount;
    if (count == 1)
    {
      page = 0;
      hasPartner = false;
    }
    else
    {
      int last = count - 2;
      int[] offsets = this.pageOffsets;
      // last = count - 2 keeps index + 1 within the array.
      for (int index = 0; index <= last; index += 2)
      {
        if (y < offsets[index + 1])
        {
          page = index - 1;
          partner = index;
          if (page == -1)
          {
            page = 0;
            partner = -1;
            hasPartner = false;
          }
          break;
        }
      }
    }
    if (page == -1)
    {
      count = this.pageCount;
      // An even count ends on a lone left page; an odd count ends on a full pair.
      if (count % 2 == 0)
      {
        page = count - 1;
        hasPartner = false;
      }
      else
      {
        page = count - 2;
        partner = this.pageCount - 1;
      }
    }
    // A cleared hasPartner forces partner to -1, so the two outputs always agree.
    if (!hasPartner)
      partner = -1;
  }

  /// <summary>
  /// Finds the row holding y in the (0,1), (2,3) layout by checking where the next row starts,
  /// offsets[index+2]. With five pages, index goes 0 and 2; a y past offset[4] falls to page 4
  /// alone. One or two pages skip the search.
  /// </summary>
  private void FindFacingRow(ref bool showLeft, ref bool hasPartner, ref int page, ref int partner, int y)
  {
    page = -1;
    partner = -1;
    showLeft = true;
    hasPartner = true;
    int count = this.pageCount;
    if (count == 1)
    {
      page = 0;
      hasPartner = false;
    }
    else if (count == 2)
    {
      page = 0;
      partner = 1;
    }
    else
    {
      int last = count - 3;
      int[] offsets = this.pageOffsets;
      for (int index = 0; index <= last; index += 2)
      {
        if (y < offsets[index + 2])
        {
          page = index;
          partner = index + 1;
          break;
        }
      }
    }
    if (page == -1)
    {
      count = this.pageCount;
      // An odd count ends on a lone page; an even count ends on the last pair.
      if (count % 2 == 1)
      {
        page = count - 1;
        hasPartner = false;
      }
      else
      {
        page = count - 2;
        partner = this.pageCount - 1;
      }
    }
    if (!hasPartner)
      partner = -1;
  }

  /// <summary>
  /// Handler signature for ViewChanged, receiving the sender and a RangeEventArgs.
  /// </summary>
  internal delegate void ViewChangedHandler(object sender, RangeEventArgs e);
}

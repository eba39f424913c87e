/*
 * Works out the pixel page sizes and the visible page sections for a PDF viewer. The constructor
 * converts each page's size in points to pixels at the given dpi. Zoom and display-mode changes
 * only set layoutPending. UpdateLayout then reruns the mode's layout, clamps the scroll position
 * and sends the mode to its section computation. ComputeContinuousView intersects every page
 * rectangle with the view and picks the page showing the largest area. ComputeVerticalPlacement
 * clips one facing row vertically, and UpdateScrollExtents stores the scroll extents.
 */
extern alias v5;
using System;
using System.Collections;
using System.Drawing;
using ceTe.BelleTor.Viewer;

/// <summary>
/// The layout's zoom, layout and extent half: the display mode lives in the viewer settings, and
/// UpdateLayout builds the sections for a scroll position.
/// </summary>
internal partial class PageLayout
{
    internal PageLayout(PdfDocument document, Rectangle viewBounds, RenderWorker renderWorker = null, ViewerSettings settings = null, float dpi = 96f)
    {
        this.document = document;
        this.viewBounds = viewBounds;
        this.renderWorker = renderWorker;
        this.settings = settings ?? new ViewerSettings();
        sections = new ArrayList();
        rangeArgs = new RangeEventArgs();
        pageCount = document.PageCount;
        pageWidths = new int[pageCount];
        pageHeights = new int[pageCount];
        originalWidths = new int[pageCount];
        originalHeights = new int[pageCount];
        pageTops = new int[pageCount];
        // Margin, page spacing and column gap all start at 10 and do not scale with zoom.
        margin = pageSpacing = columnGap = 10;
        ZoomScale = scaleFactor = 1f;
        // Starting with the flag set makes the first UpdateLayout lay the pages out.
        layoutPending = true;
        // Odd rotation values swap each page's width and height.
        bool swap = (this.settings.Rotation & 1) == 1;
        for (int i = 0; i < pageCount; i++)
        {
            SizeF size = document.GetPageSize(i);
            int w = Math.Max(1, (int)Math.Round(size.Width * dpi / 72f));
            // At 96 dpi a 612 × 792 point page becomes 816 × 1056 pixels; Math.Max keeps every
            // side at least 1 pixel.
            int h = Math.Max(1, (int)Math.Round(size.Height * dpi / 72f));
            originalWidths[i] = swap ? h : w;
            originalHeights[i] = swap ? w : h;
        }
    }

    internal PageDisplayMode DisplayMode
    {
        // The display mode is cast through int between the two enum types, so their numeric values
        // must match.
        get { return (PageDisplayMode)(int)settings.DisplayMode; }
        set { settings.DisplayMode = (v5::ceTe.BelleTor.Viewer.PageDisplayMode)(int)value; layoutPending = true; }
    }

    internal int TotalHeight
    {
        get { return totalHeight; }
    }

    private void SetZoom(float zoom)
    {
        ZoomScale = zoom;
        scaleFactor = zoom;
        // ZoomScale and scaleFactor are kept equal, and the pending flag makes the next
        // UpdateLayout apply the new scale.
        layoutPending = true;
    }

    private void SetZoom(Zoom zoom)
    {
        // The fit is computed for the first visible page.
        SetZoom(GetPageScale(firstVisiblePage, zoom));
    }

    /// <summary>
    /// Lays the pages out again when a zoom or mode change is pending (or resetView asks), then
    /// builds the sections for the scroll position, clamped to the document.
    /// </summary>
    private void UpdateLayout(int scrollX, int scrollY, bool resetView)
    {
        // With no pages, layout, sections and scroll state are left untouched.
        if (pageCount == 0)
        {
            return;
        }
        PageDisplayMode mode = DisplayMode;
        if (layoutPending || resetView)
        {
            if (mode == PageDisplayMode.SinglePage || mode == PageDisplayMode.SinglePageContinuous)
            {
                LayoutContinuous(ZoomScale);
                leftColumnWidth = rightColumnWidth = 0;
            }
            else
            {
                if (mode == PageDisplayMode.TwoUp || mode == PageDisplayMode.TwoUpContinuous)
                {
                    LayoutFacing(ZoomScale);
                }
                else
                {
                    LayoutCoverFacing(ZoomScale);
                }
                // Facing modes get a width of both columns plus the gap.
                totalWidth = leftColumnWidth + columnGap + rightColumnWidth;
            }
            // The flag is cleared only after the layout method has run.
            layoutPending = false;
        }
        scrollX = Math.Max(0, scrollX);
        // A scrollY of 5000 with a totalHeight of 3000 becomes 2999; the continuous view then
        // clamps it further.
        scrollY = Math.Max(0, Math.Min(scrollY, Math.Max(0, totalHeight - 1)));
        switch (mode)
        {
            case PageDisplayMode.SinglePage:
                ComputeSinglePageView(ref scrollX, ref scrollY);
                secondVisiblePage = -1;
                // In single-page mode the extent is one page height plus spacing and one page
                // width plus both margins.
                UpdateScrollExtents(pageHeights[firstVisiblePage] + pageSpacing, scrollY, pageWidths[firstVisiblePage] + margin * 2, false, 1);
                break;
            case PageDisplayMode.TwoUp:
                ComputeFacingView(ref scrollX, ref scrollY);
                break;
            case PageDisplayMode.TwoUpWithCoverPage:
                ComputeCoverView(ref scrollX, ref scrollY);
                break;
            default:
                ComputeContinuousView(ref scrollX, ref scrollY, mode);
                break;
        }
        // This records x as adjusted by the mode's computation.
        viewLeft = scrollX;
        MarkRenderTime();
    }

    /// <summary>Scale of a page for a zoom mode in the current view.</summary>
    private float GetPageScale(int page, Zoom zoom)
    {
        if (originalWidths == null || page < 0 || page >= originalWidths.Length)
        {
            // Out-of-range pages keep the current scale.
            return ZoomScale;
        }
        // The width fit leaves a margin on each side: a view 800 wide and a page 816 wide give 780
        // / 816 ≈ 0.956.
        float fitWidth = (float)(viewBounds.Width - 2 * margin) / Math.Max(1, originalWidths[page]);
        float fitHeight = (float)(viewBounds.Height - pageSpacing) / Math.Max(1, originalHeights[page]);
        switch (zoom)
        {
            case Zoom.FitPage: return Math.Min(fitWidth, fitHeight);
            case Zoom.FitWidth: return fitWidth;
            case Zoom.FitHeight: return fitHeight;
            case Zoom.ActualSize: return 1f;
            default: return ZoomScale;
        }
    }

    /// <summary>
    /// Continuous modes: every page meeting the view gives a section; the first visible page is
    /// the one showing the largest area. Pages sit centred in one column, or on the column edge
    /// in the facing modes (the cover centred over both).
    /// </summary>
    private void ComputeContinuousView(ref int scrollX, ref int scrollY, PageDisplayMode mode)
    {
        bool facing = mode != PageDisplayMode.SinglePageContinuous;
        // In cover mode page 0 is centred alone and odd pages go in the left column.
        int leftParity = mode == PageDisplayMode.TwoUpContinuousWithCoverPage ? 1 : 0;
        int width = Math.Max(totalWidth, 1);
        scrollX = Math.Min(scrollX, Math.Max(0, width - viewBounds.Width));
        scrollY = Math.Min(scrollY, Math.Max(0, totalHeight - viewBounds.Height));
        // A document narrower than the view is centred (600 wide in 800 gives shiftX 100);
        // otherwise the shift moves document coordinates into view coordinates.
        int shiftX = width < viewBounds.Width ? (viewBounds.Width - width) / 2 : -scrollX;
        int shiftY = totalHeight < viewBounds.Height ? (viewBounds.Height - totalHeight) / 2 : -scrollY;
        Rectangle view = new Rectangle(shiftX > 0 ? 0 : scrollX, shiftY > 0 ? 0 : scrollY, viewBounds.Width, viewBounds.Height);
        sections.Clear();
        int last = 0, best = 0, bestArea = -1;
        for (int i = 0; i < pageCount; i++)
        {
            int x;
            if (!facing || (leftParity == 1 && i == 0))
            {
                // Pages are centred in single-column modes, and the cover page is centred over
                // both columns.
                x = (width - pageWidths[i]) / 2;
            }
            else
            {
                // Left pages end at the left column's edge and right pages start after the gap:
                // with a left column 400 wide, a 380 page sits at 20 and its partner at 410.
                x = i % 2 == leftParity ? leftColumnWidth - pageWidths[i] : leftColumnWidth + columnGap;
            }
            Rectangle page = new Rectangle(x, pageTops[i] + pageSpacing / 2, pageWidths[i], pageHeights[i]);
            Rectangle visible = Rectangle.Intersect(page, view);
            if (visible.Width <= 0 || visible.Height <= 0)
            {
                // Pages that miss the view above it are skipped; the loop ends at the first page
                // that misses and starts below the view.
                if (page.Top > view.Bottom)
                {
                    break;
                }
                continue;
            }
            last = i;
            // The strict comparison lets the earlier page win ties.
            if (visible.Width * visible.Height > bestArea)
            {
                bestArea = visible.Width * visible.Height;
                best = i;
            }
            float scale = (float)pageWidths[i] / originalWidths[i];
            // The source point is the visible part's offset within the page; the destination is
            // that part moved into view coordinates.
            sections.Add(new PageSection(i, new Point(visible.X - page.X, visible.Y - page.Y), new Point(visible.X + shiftX, visible.Y + shiftY), visible.Size, scale));
        }
        firstVisiblePage = best;
        secondVisiblePage = -1;
        if (facing && !(leftParity == 1 && best == 0))
        {
            // The partner comes from the page's parity: without a cover, 4 pairs with 5 and 5 with
            // 4; with a cover, 3 pairs with 4. A partner past the last page becomes -1.
            int partner = best % 2 == leftParity ? best + 1 : best - 1;
            secondVisiblePage = partner < pageCount ? partner : -1;
        }
        lastVisiblePage = last;
        // This is the fraction of the chosen page's height above scrollY, and it is negative when
        // the page starts below it.
        pageOffsetRatio = (float)(scrollY - pageTops[best]) / pageHeights[best];
        UpdateScrollExtents(totalHeight, scrollY, width, leftParity == 1, facing ? 2 : 1);
    }

    /// <summary>Vertical part of a facing row (left page plus optional right page) inside the view.</summary>
    private void ComputeVerticalPlacement(ref bool rightVisible, ref bool leftVisible, ref int leftSourceY, ref int rightSourceY, ref int leftHeight, ref int rightHeight, int spacing, int left, int right, ref int scrollY, ref int leftDestY, ref int rightDestY)
    {
        // rowMax is the height of the taller page in the row.
        int rowMax = right != -1 ? Math.Max(pageHeights[left], pageHeights[right]) : pageHeights[left];
        // The offset is limited to how far the row plus spacing overflows the view: a 1200 row
        // with spacing 10 in an 800 view allows up to 410.
        int offset = Math.Max(0, Math.Min(scrollY - pageTops[left], Math.Max(0, rowMax + spacing - viewBounds.Height)));
        // A row that fits is centred vertically; otherwise it is shifted up by the offset.
        int top = rowMax + spacing <= viewBounds.Height ? (viewBounds.Height - rowMax) / 2 : spacing / 2 - offset;
        // scrollY is snapped to the row's top plus that offset.
        scrollY = pageTops[left] + offset;
        // The shorter page is centred within the row height.
        int pageTop = top + (rowMax - pageHeights[left]) / 2;
        leftSourceY = Math.Max(0, -pageTop);
        leftDestY = Math.Max(0, pageTop);
        // The height is clipped at both the top and the bottom of the view.
        leftHeight = Math.Min(pageHeights[left] - leftSourceY, viewBounds.Height - leftDestY);
        // A page becomes visible only if the caller's flag was set and some of it falls inside the
        // view.
        leftVisible = leftVisible && leftHeight > 0;
        if (right == -1)
        {
            rightVisible = false;
            return;
        }
        pageTop = top + (rowMax - pageHeights[right]) / 2;
        rightSourceY = Math.Max(0, -pageTop);
        rightDestY = Math.Max(0, pageTop);
        rightHeight = Math.Min(pageHeights[right] - rightSourceY, viewBounds.Height - rightDestY);
        rightVisible = rightVisible && rightHeight > 0;
    }

    private void UpdateScrollExtents(int rowHeight, int scrollY, int rowWidth, bool cover, int columns)
    {
        // The extents never fall below the whole document's size.
        extentHeight = Math.Max(totalHeight, rowHeight);
        extentWidth = Math.Max(rowWidth, totalWidth);
        viewTop = scrollY;
        columnCount = columns;
    }
}

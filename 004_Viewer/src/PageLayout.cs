/*
 * Turns scaled page sizes into a virtual scroll space and, for a given scroll position, into the
 * page rectangles to draw in the viewport. A layout pass (continuous, facing or cover-facing)
 * fills pageWidths, pageHeights and pageTops from originalWidths and originalHeights, along with
 * totalHeight and the column widths. A view pass then reads those arrays with scrollX and scrollY,
 * picks the visible page or pair, clamps the scroll values it was given by ref, and rebuilds
 * sections with one PageSection per visible page. The arrays must hold pageCount entries and be
 * laid out before any view pass, since index 0 is read unconditionally.
 */
using System;
using System.Collections;
using System.Drawing;
using ceTe.BelleTor.Viewer;

internal partial class PageLayout
{
    internal object AttachedData;
    /// <summary>
    /// Zoom factor changed in place by FitZoomToWidth, which can only lower it.
    /// </summary>
    internal float ZoomScale;
    /// <summary>
    /// Timestamp in DateTime ticks (100-nanosecond units of local time), written by MarkRenderTime
    /// and exposed through RenderTicks.
    /// </summary>
    private long renderTicks;
    /// <summary>
    /// PageSection entries for the current view. Every view pass clears it and adds at most one
    /// entry per visible page, so its contents hold only until the next pass.
    /// </summary>
    private ArrayList sections;
    /// <summary>
    /// Page sizes in layout pixels after scaling, indexed by page number. Each layout pass rewrites
    /// the entries it reaches from originalWidths and originalHeights.
    /// </summary>
    private int[] pageWidths;
    private int[] pageHeights;
    /// <summary>
    /// Unscaled page sizes. The ratio of pageWidths to originalWidths gives the scale stored with
    /// each PageSection.
    /// </summary>
    private int[] originalWidths;
    private int[] originalHeights;
    /// <summary>
    /// Height of the whole scroll space: the bottom of the last row plus one trailing pageSpacing.
    /// </summary>
    private int totalHeight;
    private int pageCount;
    /// <summary>
    /// After a facing or cover-facing layout, this is the widest page in the left column plus
    /// margin. rightColumnWidth is computed the same way for the right column.
    /// </summary>
    private int leftColumnWidth;
    private int rightColumnWidth;
    /// <summary>
    /// Vertical position of each page in the scroll space, starting at 0 for page 0. Pages that
    /// share a row in the facing layouts get the same top.
    /// </summary>
    private int[] pageTops;
    /// <summary>
    /// Widest page plus one margin on each side; set only by the continuous layouts.
    /// </summary>
    private int totalWidth;
    private int viewLeft;
    private int viewTop;
    /// <summary>
    /// Vertical gap between rows. It also pads below the last row, and the single-page view puts
    /// half of it above the page.
    /// </summary>
    private int pageSpacing;
    /// <summary>
    /// Horizontal gap between the two pages of a row.
    /// </summary>
    private int columnGap;
    private RenderWorker renderWorker;
    private RangeEventArgs rangeArgs;
    private PdfDocument document;
    private ViewerSettings settings;
    /// <summary>
    /// Viewport; only its Width and Height are read here, so scroll values live in the same pixel
    /// space as pageTops.
    /// </summary>
    private Rectangle viewBounds;
    /// <summary>
    /// Pages chosen by the last view pass. secondVisiblePage is -1 when the row has no right-hand
    /// page, and lastVisiblePage then equals firstVisiblePage.
    /// </summary>
    private int firstVisiblePage;
    private int secondVisiblePage;
    private int lastVisiblePage;
    /// <summary>
    /// How far scrollY lies into the first visible page, as a fraction of that page's height; for
    /// example, 300 pixels into a 1200-pixel page gives 0.25.
    /// </summary>
    private float pageOffsetRatio;
    /// <summary>
    /// Horizontal space kept on each side of the pages in the scroll space.
    /// </summary>
    private int margin;
    private int columnCount;
    private bool layoutPending;
    private int extentWidth;
    private int extentHeight;
    private float scaleFactor;

    internal long RenderTicks
    {
        get { return renderTicks; }
    }

    /// <summary>
    /// The arrays are returned by reference, not copied, so a caller sees every later layout pass,
    /// and any change the caller makes alters the layout itself.
    /// </summary>
    internal int[] PageWidths
    {
        get { return pageWidths; }
    }

    internal int[] PageHeights
    {
        get { return pageHeights; }
    }

    internal ArrayList Sections
    {
        get { return sections; }
    }

    internal int[] PageTops
    {
        get { return pageTops; }
    }

    internal int FirstVisiblePage
    {
        get { return firstVisiblePage; }
    }

    internal int SecondVisiblePage
    {
        get { return secondVisiblePage; }
    }

    internal int LastVisiblePage
    {
        get { return lastVisiblePage; }
    }

    internal int LeftColumnWidth
    {
        get { return leftColumnWidth; }
    }

    internal float PageOffsetRatio
    {
        get { return pageOffsetRatio; }
    }

    internal int ExtentWidth
    {
        get { return extentWidth; }
    }

    internal int ExtentHeight
    {
        get { return extentHeight; }
    }

    internal float ScaleFactor
    {
        get { return scaleFactor; }
        set { scaleFactor = value; }
    }

    internal int[] OriginalWidths
    {
        get { return originalWidths; }
    }

    internal int[] OriginalHeights
    {
        get { return originalHeights; }
    }

    internal RangeEventArgs RangeArgs
    {
        get { return rangeArgs; }
    }

    internal void ApplyZoom(float zoom)
    {
        SetZoom(zoom);
    }

    internal void ApplyZoom(Zoom zoom)
    {
        SetZoom(zoom);
    }

    /// <summary>
    /// Stores the current local time in ticks for RenderTicks.
    /// </summary>
    internal void MarkRenderTime()
    {
        renderTicks = DateTime.Now.Ticks;
    }

    internal void RefreshLayout(int scrollX, int scrollY, bool resetView)
    {
        UpdateLayout(scrollX, scrollY, resetView);
    }

    /// <summary>
    /// Steps ZoomScale down by 0.001 until the scaled page width no longer exceeds availableWidth.
    /// It never raises ZoomScale, so a page that already fits keeps its zoom. Example: pageWidth
    /// 1000, availableWidth 800 and ZoomScale 1.0 take about 200 steps to reach roughly 0.8; float
    /// rounding in the repeated subtraction can leave the result slightly off the exact ratio.
    /// </summary>
    internal void FitZoomToWidth(int pageWidth, int availableWidth)
    {
        float width = pageWidth;
        double available = (float)availableWidth;
        while ((double)ZoomScale * (double)width > available)
        {
            ZoomScale = ZoomScale - 0.001f;
        }
    }

    /// <summary>
    /// Stacks pages in one column like LayoutContinuous, but each page takes its own scale from
    /// GetPageScale. Sizes are truncated by the int cast rather than rounded, so a width of 793.9
    /// becomes 793 here but 794 in LayoutContinuous.
    /// </summary>
    private void LayoutContinuousForZoom(Zoom zoom)
    {
        float scale = GetPageScale(0, zoom);
        pageWidths[0] = (int)((float)originalWidths[0] * (double)scale);
        pageHeights[0] = (int)((float)originalHeights[0] * (double)scale);
        // Page 0 is handled before the loop because every later top is derived from the page above
        // it.
        pageTops[0] = 0;
        totalWidth = pageWidths[0] + margin * 2;
        for (int i = 1; i < pageCount; i++)
        {
            scale = GetPageScale(i, zoom);
            pageWidths[i] = (int)((float)originalWidths[i] * (double)scale);
            pageHeights[i] = (int)((float)originalHeights[i] * (double)scale);
            totalWidth = Math.Max(totalWidth, pageWidths[i] + margin * 2);
            // Each top is the previous top plus the previous height plus spacing; heights 100, 200
            // and 150 with spacing 10 give tops 0, 110 and 320.
            pageTops[i] = pageHeights[i - 1] + pageTops[i - 1] + pageSpacing;
        }
        int last = pageCount - 1;
        // Continuing that example, totalHeight is 320 + 150 + 10 = 480, so the trailing spacing is
        // part of the scroll space.
        totalHeight = pageTops[last] + pageHeights[last] + pageSpacing;
    }

    /// <summary>
    /// Single-column layout with one scale for every page. Convert.ToInt32 rounds to the nearest
    /// integer, with halves going to the even neighbour, so sizes can differ by one pixel from the
    /// truncating variant.
    /// </summary>
    private void LayoutContinuous(float scale)
    {
        pageWidths[0] = Convert.ToInt32((float)((float)originalWidths[0] * (double)scale));
        pageHeights[0] = Convert.ToInt32((float)((float)originalHeights[0] * (double)scale));
        pageTops[0] = 0;
        totalWidth = pageWidths[0] + margin * 2;
        for (int i = 1; i < pageCount; i++)
        {
            pageWidths[i] = Convert.ToInt32((float)((float)originalWidths[i] * (double)scale));
            pageHeights[i] = Convert.ToInt32((float)((float)originalHeights[i] * (double)scale));
            totalWidth = Math.Max(totalWidth, pageWidths[i] + margin * 2);
            pageTops[i] = pageHeights[i - 1] + pageTops[i - 1] + pageSpacing;
        }
        int last = pageCount - 1;
        totalHeight = pageTops[last] + pageHeights[last] + pageSpacing;
    }

    /// <summary>
    /// Two-column layout in rows (0,1), (2,3) and so on: even pages go left, odd pages go right,
    /// and each row starts below the taller page of the row above. An odd last page sits alone in
    /// the left column. Column widths grow to the widest page in each column, and each column gets
    /// one margin added at the end.
    /// </summary>
    private void LayoutFacing(float scale)
    {
        pageWidths[0] = Convert.ToInt32((float)((float)originalWidths[0] * (double)scale));
        pageHeights[0] = Convert.ToInt32((float)((float)originalHeights[0] * (double)scale));
        pageTops[0] = 0;
        leftColumnWidth = pageWidths[0];
        // With a single page, only the left column is measured.
        if (pageCount > 1)
        {
            pageWidths[1] = Convert.ToInt32((float)((float)originalWidths[1] * (double)scale));
            pageHeights[1] = Convert.ToInt32((float)((float)originalHeights[1] * (double)scale));
            pageTops[1] = 0;
            rightColumnWidth = pageWidths[1];
        }
        // The loop covers only complete pairs after the first, so i + 1 is always a valid index.
        // The first row is handled above because it has no row above it.
        for (int i = 2; i + 1 < pageCount; i += 2)
        {
            pageWidths[i + 1] = Convert.ToInt32((float)((float)originalWidths[i + 1] * (double)scale));
            pageHeights[i + 1] = Convert.ToInt32((float)((float)originalHeights[i + 1] * (double)scale));
            pageWidths[i] = Convert.ToInt32((float)((float)originalWidths[i] * (double)scale));
            pageHeights[i] = Convert.ToInt32((float)((float)originalHeights[i] * (double)scale));
            leftColumnWidth = Math.Max(leftColumnWidth, pageWidths[i]);
            rightColumnWidth = Math.Max(rightColumnWidth, pageWidths[i + 1]);
            // pageTops[i - 1] is the top of the previous row, shared by both of its pages; with
            // all heights 100 and spacing 10, five pages get tops 0, 0, 110, 110 and 220.
            pageTops[i] = Math.Max(pageHeights[i - 2], pageHeights[i - 1]) + pageTops[i - 1] + pageSpacing;
            pageTops[i + 1] = pageTops[i];
        }
        int count = pageCount;
        // An odd count leaves one page after the last pair; the count > 1 check keeps a
        // single-page document from indexing before page 0.
        if (count % 2 == 1)
        {
            if (count > 1)
            {
                pageWidths[count - 1] = Convert.ToInt32((float)((float)originalWidths[count - 1] * (double)scale));
                pageHeights[count - 1] = Convert.ToInt32((float)((float)originalHeights[count - 1] * (double)scale));
                leftColumnWidth = Math.Max(leftColumnWidth, pageWidths[count - 1]);
                pageTops[count - 1] = Math.Max(pageHeights[count - 3], pageHeights[count - 2]) + pageTops[count - 2] + pageSpacing;
            }
            int last = count - 1;
            // For the five-page example this gives 220 + 100 + 10 = 330; a single page gives its
            // own height plus spacing.
            totalHeight = pageTops[last] + pageHeights[last] + pageSpacing;
        }
        else
        {
            // With an even count the last row is a full pair, so its taller page sets the bottom;
            // pageTops[count - 1] equals the top of that row.
            totalHeight = Math.Max(pageHeights[count - 1], pageHeights[count - 2]) + pageTops[count - 1] + pageSpacing;
        }
        leftColumnWidth = leftColumnWidth + margin;
        rightColumnWidth = rightColumnWidth + margin;
    }

    /// <summary>
    /// Facing layout with page 0 alone as a cover row, followed by rows (1,2), (3,4) and so on: odd
    /// pages go left and even pages go right. An even page count ends with the last odd page alone
    /// in the left column.
    /// </summary>
    private void LayoutCoverFacing(float scale)
    {
        pageWidths[0] = Convert.ToInt32((float)((float)originalWidths[0] * (double)scale));
        pageHeights[0] = Convert.ToInt32((float)((float)originalHeights[0] * (double)scale));
        pageTops[0] = 0;
        totalHeight = pageHeights[0] + pageSpacing;
        // Each column starts at half of the cover width minus the gap, so the two columns plus the
        // gap span the cover; a 600-pixel cover with gap 20 starts both columns at 290.
        leftColumnWidth = (pageWidths[0] - columnGap) / 2;
        rightColumnWidth = (pageWidths[0] - columnGap) / 2;
        // The loop visits each even page i and lays out the row (i - 1, i); with five pages it
        // handles rows (1,2) and (3,4).
        for (int i = 2; i < pageCount; i += 2)
        {
            pageWidths[i] = Convert.ToInt32((float)((float)originalWidths[i] * (double)scale));
            pageHeights[i] = Convert.ToInt32((float)((float)originalHeights[i] * (double)scale));
            pageWidths[i - 1] = Convert.ToInt32((float)((float)originalWidths[i - 1] * (double)scale));
            pageHeights[i - 1] = Convert.ToInt32((float)((float)originalHeights[i - 1] * (double)scale));
            leftColumnWidth = Math.Max(leftColumnWidth, pageWidths[i - 1]);
            rightColumnWidth = Math.Max(rightColumnWidth, pageWidths[i]);
            // The first pair row sits directly under the cover. Later rows start below the taller
            // page of the previous pair, whose top is pageTops[i - 2].
            if (i == 2)
            {
                pageTops[1] = pageHeights[0] + pageSpacing;
            }
            else
            {
                pageTops[i - 1] = Math.Max(pageHeights[i - 3], pageHeights[i - 2]) + pageTops[i - 2] + pageSpacing;
            }
            pageTops[i] = pageTops[i - 1];
        }
        int count = pageCount;
        // An even count leaves page count - 1 without a partner. It goes in the left column below
        // the last pair, whose top is pageTops[count - 3].
        if (count % 2 == 0 && count > 1)
        {
            pageWidths[count - 1] = Convert.ToInt32((float)((float)originalWidths[count - 1] * (double)scale));
            pageHeights[count - 1] = Convert.ToInt32((float)((float)originalHeights[count - 1] * (double)scale));
            leftColumnWidth = Math.Max(leftColumnWidth, pageWidths[count - 1]);
            if (count == 2)
            {
                pageTops[1] = pageHeights[0] + pageSpacing;
            }
            else
            {
                pageTops[count - 1] = Math.Max(pageHeights[count - 3], pageHeights[count - 2]) + pageTops[count - 3] + pageSpacing;
            }
        }
        // A single page keeps the cover height plus spacing set before the loop; otherwise the
        // last row decides. Five pages of height 100 with spacing 10 have tops 0, 110, 110, 220
        // and 220, and totalHeight 330.
        if (count != 1)
        {
            if (count % 2 == 0)
            {
                int last = count - 1;
                totalHeight = pageTops[last] + pageHeights[last] + pageSpacing;
            }
            else
            {
                totalHeight = Math.Max(pageHeights[count - 1], pageHeights[count - 2]) + pageTops[count - 1] + pageSpacing;
            }
        }
        leftColumnWidth = leftColumnWidth + margin;
        rightColumnWidth = rightColumnWidth + margin;
    }

    /// <summary>
    /// Shows only the page under scrollY, clamps scrollX and scrollY to that page, and emits one
    /// PageSection for the part of it inside viewBounds. The page is the one before the first page
    /// whose top is greater than scrollY; when that search yields -1, the last page is used.
    /// </summary>
    private void ComputeSinglePageView(ref int scrollX, ref int scrollY)
    {
        int pageIndex = -1;
        for (int i = 0; i < pageCount; i++)
        {
            if (scrollY < pageTops[i])
            {
                pageIndex = i - 1;
                break;
            }
        }
        if (pageIndex == -1)
        {
            pageIndex = pageCount - 1;
        }

        // The horizontal scroll range is this page's width plus both margins minus the view width,
        // never below 0, so moving to a narrower page pulls scrollX back.
        int maxScrollX = margin * 2 - viewBounds.Width + pageWidths[pageIndex];
        if (maxScrollX < 0)
        {
            maxScrollX = 0;
        }
        if (scrollX > maxScrollX)
        {
            scrollX = maxScrollX;
        }
        // Offset of scrollY into the page. pageOffsetRatio is computed before the vertical clamp
        // below, so it reflects the requested position.
        int offsetY = scrollY - pageTops[pageIndex];
        pageOffsetRatio = (float)offsetY / (float)pageHeights[pageIndex];

        int viewRight = viewBounds.Width + scrollX;
        int pageWidth = pageWidths[pageIndex];
        int sourceX;
        int visibleWidth;
        int destX;
        // There are three horizontal cases. If the page and margins fit, the page is centred. If
        // the left margin is still visible, the page is drawn from its left edge, shifted right by
        // the visible margin. Otherwise the view starts inside the page, so drawing begins at
        // scrollX - margin at x = 0. Example: width 1000, margin 10, view 500 and scrollX 300 give
        // sourceX 290 and a visible width of 710, clipped to 500.
        if (margin * 2 + pageWidth <= viewBounds.Width)
        {
            sourceX = 0;
            visibleWidth = pageWidth;
            destX = (viewBounds.Width - pageWidths[pageIndex]) / 2;
        }
        else if (scrollX <= margin)
        {
            sourceX = 0;
            visibleWidth = Math.Min(viewRight - margin, pageWidth);
            destX = margin - scrollX;
        }
        else
        {
            sourceX = scrollX - margin;
            visibleWidth = pageWidth - sourceX;
            if (visibleWidth > viewBounds.Width)
            {
                visibleWidth = viewBounds.Width;
            }
            destX = 0;
        }

        // Within a page, the vertical range stops once the page bottom plus one spacing reaches
        // the view bottom; beyond that, both the offset and the caller's scrollY are pulled back.
        int maxOffsetY = pageHeights[pageIndex] - viewBounds.Height + pageSpacing;
        if (maxOffsetY < 0)
        {
            maxOffsetY = 0;
        }
        if (offsetY > maxOffsetY)
        {
            offsetY = maxOffsetY;
            scrollY = pageTops[pageIndex] + maxOffsetY;
        }
        // Half the spacing is kept above the page while its top is in view.
        int destY = pageSpacing / 2;
        int viewBottom = viewBounds.Height + offsetY;
        int pageHeight = pageHeights[pageIndex];
        int sourceY;
        int visibleHeight;
        // A page that fits vertically is centred and scrollY snaps to its top, so scrolling within
        // a short page has no effect.
        if (pageSpacing + pageHeight <= viewBounds.Height)
        {
            destY = (viewBounds.Height - pageHeight) / 2;
            sourceY = 0;
            visibleHeight = pageHeight;
            scrollY = pageTops[pageIndex];
        }
        else if (offsetY <= destY)
        {
            sourceY = 0;
            visibleHeight = viewBottom - destY;
            destY = destY - offsetY;
            if (visibleHeight > pageHeight)
            {
                visibleHeight = pageHeight;
            }
        }
        else
        {
            // Once past the top padding, the source row is the offset minus that padding and
            // drawing starts at the top of the view.
            sourceY = offsetY - destY;
            visibleHeight = pageHeight - sourceY;
            destY = 0;
            if (visibleHeight > viewBounds.Height)
            {
                visibleHeight = viewBounds.Height;
            }
        }

        // The section list is rebuilt from scratch. A zero-sized visible part adds nothing, but
        // the visible page indices are still set.
        sections.Clear();
        if (visibleWidth > 0 && visibleHeight > 0)
        {
            // Scale is the scaled width over the original width, so a page of original width 612
            // shown 918 wide carries 1.5.
            float scale = (float)((double)Convert.ToSingle(pageWidths[pageIndex]) / Convert.ToSingle(originalWidths[pageIndex]));
            sections.Add(new PageSection(pageIndex, new Point(sourceX, sourceY), new Point(destX, destY), new Size(visibleWidth, visibleHeight), scale));
        }
        firstVisiblePage = pageIndex;
        lastVisiblePage = pageIndex;
    }

    /// <summary>
    /// Two-up counterpart of ComputeSinglePageView for the facing layout. FindFacingPair picks the
    /// row under scrollY, the horizontal cases below clip the left and right pages against the
    /// view, ComputeVerticalPlacement clips them vertically, and up to two PageSections are
    /// emitted. The right page is positioned relative to the left one, so leftDestX is set even
    /// when the left page is not drawn.
    /// </summary>
    private void ComputeFacingView(ref int scrollX, ref int scrollY)
    {
        int leftSourceX = 0;
        int leftSourceY = 0;
        int leftDestY = 0;
        int leftVisibleHeight = 0;
        int leftVisibleWidth;
        int leftDestX;
        int rightSourceX = 0;
        int rightSourceY = 0;
        int rightDestY = 0;
        int rightVisibleWidth = 0;
        int rightVisibleHeight = 0;
        // FindFacingPair resets these flags and indices; -1 means no page.
        bool showLeft = true;
        bool showRight = true;
        int leftPage = -1;
        int rightPage = -1;

        FindFacingPair(ref showLeft, ref showRight, ref leftPage, ref rightPage, scrollY);
        // The ratio is taken against the left page even when the right page is taller.
        pageOffsetRatio = (float)(scrollY - pageTops[leftPage]) / (float)pageHeights[leftPage];

        int rowWidth;
        int rowHeight;
        if (rightPage != -1)
        {
            rowWidth = pageWidths[rightPage] + pageWidths[leftPage] + margin * 2 + columnGap;
            rowHeight = Math.Max(pageHeights[leftPage], pageHeights[rightPage]) + pageSpacing;
        }
        else
        {
            rowWidth = (pageWidths[leftPage] + margin) * 2 + columnGap;
            rowHeight = pageHeights[leftPage] + pageSpacing;
        }

        // leftEdge is the right edge of the left page in row coordinates, and rightStart is the
        // left edge of the right page; both assume the left page begins at margin.
        int leftEdge = pageWidths[leftPage] + margin;
        int rightStart = leftEdge + columnGap;
        int viewRight = viewBounds.Width + scrollX;
        int maxScrollX = rowWidth - viewBounds.Width;
        if (maxScrollX < 0)
        {
            maxScrollX = 0;
        }
        if (scrollX > maxScrollX)
        {
            scrollX = maxScrollX;
        }

        // The cases, in order: the whole row fits and is centred; the view ends before the right
        // page, so only the left page is clipped; the view starts past the left page, so only the
        // right page shows; the view starts inside the left page; or the left margin is still
        // visible.
        if (rowWidth < viewBounds.Width)
        {
            leftSourceX = 0;
            leftVisibleWidth = pageWidths[leftPage];
            if (rightPage != -1)
            {
                rightSourceX = 0;
                rightVisibleWidth = pageWidths[rightPage];
            }
            leftDestX = (viewBounds.Width - rowWidth) / 2 + margin;
        }
        else if (viewRight <= rightStart)
        {
            showRight = false;
            if (scrollX <= margin)
            {
                leftSourceX = 0;
                leftVisibleWidth = Math.Min(viewRight - margin, pageWidths[leftPage]);
                leftDestX = margin - scrollX;
            }
            else
            {
                leftSourceX = scrollX - margin;
                leftVisibleWidth = pageWidths[leftPage] - leftSourceX;
                leftDestX = 0;
                if (leftVisibleWidth > viewBounds.Width)
                {
                    leftVisibleWidth = viewBounds.Width;
                }
            }
        }
        else if (scrollX > leftEdge && rightPage != -1)
        {
            leftVisibleWidth = 0;
            int rightWidth = pageWidths[rightPage];
            // Scrolled past the right page's right edge, nothing in this row is drawn.
            if (scrollX > rightWidth + rightStart)
            {
                showRight = false;
                rightVisibleWidth = 0;
                leftDestX = viewBounds.Width;
            }
            else if (scrollX <= rightStart)
            {
                rightSourceX = 0;
                rightVisibleWidth = viewRight - rightStart;
                leftDestX = leftEdge - scrollX;
                if (rightVisibleWidth > rightWidth)
                {
                    rightVisibleWidth = rightWidth;
                }
            }
            else
            {
                rightSourceX = scrollX - rightStart;
                rightVisibleWidth = rightWidth - rightSourceX;
                leftDestX = -columnGap;
                if (rightVisibleWidth > viewBounds.Width)
                {
                    rightVisibleWidth = viewBounds.Width;
                }
            }
        }
        else if (scrollX > margin)
        {
            leftSourceX = scrollX - margin;
            leftVisibleWidth = pageWidths[leftPage] - leftSourceX;
            if (rightPage != -1)
            {
                rightSourceX = 0;
                rightVisibleWidth = Math.Min(viewRight - rightStart, pageWidths[rightPage]);
            }
            leftDestX = 0;
        }
        else
        {
            leftDestX = margin - scrollX;
            leftSourceX = 0;
            leftVisibleWidth = pageWidths[leftPage];
            if (rightPage != -1)
            {
                rightSourceX = 0;
                rightVisibleWidth = Math.Min(viewRight - rightStart, pageWidths[rightPage]);
            }
        }

        // Vertical clipping sets both pages' source rows, heights and destinations, and may hide
        // either page.
        ComputeVerticalPlacement(ref showRight, ref showLeft, ref leftSourceY, ref rightSourceY, ref leftVisibleHeight, ref rightVisibleHeight, pageSpacing, leftPage, rightPage, ref scrollY, ref leftDestY, ref rightDestY);

        sections.Clear();
        if (showLeft && leftVisibleWidth > 0 && leftVisibleHeight > 0)
        {
            float leftScale = (float)((double)Convert.ToSingle(pageWidths[leftPage]) / Convert.ToSingle(originalWidths[leftPage]));
            sections.Add(new PageSection(leftPage, new Point(leftSourceX, leftSourceY), new Point(leftDestX, leftDestY), new Size(leftVisibleWidth, leftVisibleHeight), leftScale));
        }
        // The right page's x follows the left page's drawn width, so it stays columnGap to the
        // right of whatever part of the left page is visible.
        if (showRight)
        {
            int rightDestX = columnGap + leftDestX + leftVisibleWidth;
            if (rightVisibleWidth > 0 && rightVisibleHeight > 0)
            {
                float rightScale = (float)((double)Convert.ToSingle(pageWidths[rightPage]) / Convert.ToSingle(originalWidths[rightPage]));
                sections.Add(new PageSection(rightPage, new Point(rightSourceX, rightSourceY), new Point(rightDestX, rightDestY), new Size(rightVisibleWidth, rightVisibleHeight), rightScale));
            }
        }
        firstVisiblePage = leftPage;
        secondVisiblePage = rightPage;
        // With no right page, the left page is also the last visible one.
        lastVisiblePage = leftPage;
        if (rightPage != -1)
        {
            lastVisiblePage = rightPage;
        }
        UpdateScrollExtents(rowHeight, scrollY, rowWidth, false, 2);
    }

    /// <summary>
    /// Follows the same flow as ComputeFacingView but for the cover-facing layout. The cover row
    /// holds page 0 alone, and the horizontal cases are delegated to ComputeHorizontalPlacement
    /// with coverLayout set.
    /// </summary>
    private void ComputeCoverView(ref int scrollX, ref int scrollY)
    {
        int leftSourceX = 0;
        int leftSourceY = 0;
        int leftVisibleWidth = 0;
        int leftVisibleHeight = 0;
        int leftDestX = 0;
        int leftDestY = 0;
        int rightSourceX = 0;
        int rightSourceY = 0;
        int rightVisibleWidth = 0;
        int rightVisibleHeight = 0;
        int rightDestY = 0;
        bool showLeft = true;
        bool showRight = true;
        int leftPage = -1;
        int rightPage = -1;

        FindCoverPair(ref showLeft, ref showRight, ref leftPage, ref rightPage, scrollY);
        pageOffsetRatio = (float)(scrollY - pageTops[leftPage]) / (float)pageHeights[leftPage];

        int rowWidth;
        int rowHeight;
        // The cover row is only as wide as page 0 plus its margins, so a narrow cover is centred
        // on its own rather than within a two-page row.
        if (leftPage == 0)
        {
            rowWidth = pageWidths[0] + margin * 2;
            rowHeight = pageHeights[0] + pageSpacing;
        }
        else if (rightPage != -1)
        {
            rowWidth = pageWidths[rightPage] + pageWidths[leftPage] + margin * 2 + columnGap;
            rowHeight = Math.Max(pageHeights[leftPage], pageHeights[rightPage]) + pageSpacing;
        }
        else
        {
            rowWidth = (pageWidths[leftPage] + margin) * 2 + columnGap;
            rowHeight = pageHeights[leftPage] + pageSpacing;
        }

        ComputeHorizontalPlacement(ref showRight, ref showLeft, ref leftSourceX, ref rightSourceX, ref leftVisibleWidth, ref rightVisibleWidth, columnGap, leftPage, rightPage, ref scrollX, ref leftDestX, true, rowWidth);
        ComputeVerticalPlacement(ref showRight, ref showLeft, ref leftSourceY, ref rightSourceY, ref leftVisibleHeight, ref rightVisibleHeight, pageSpacing, leftPage, rightPage, ref scrollY, ref leftDestY, ref rightDestY);

        sections.Clear();
        if (showLeft && leftVisibleWidth > 0 && leftVisibleHeight > 0)
        {
            float leftScale = (float)((double)Convert.ToSingle(pageWidths[leftPage]) / Convert.ToSingle(originalWidths[leftPage]));
            sections.Add(new PageSection(leftPage, new Point(leftSourceX, leftSourceY), new Point(leftDestX, leftDestY), new Size(leftVisibleWidth, leftVisibleHeight), leftScale));
        }
        if (showRight)
        {
            int rightDestX = columnGap + leftDestX + leftVisibleWidth;
            if (rightVisibleWidth > 0 && rightVisibleHeight > 0)
            {
                float rightScale = (float)((double)Convert.ToSingle(pageWidths[rightPage]) / Convert.ToSingle(originalWidths[rightPage]));
                sections.Add(new PageSection(rightPage, new Point(rightSourceX, rightSourceY), new Point(rightDestX, rightDestY), new Size(rightVisibleWidth, rightVisibleHeight), rightScale));
            }
        }
        lastVisiblePage = leftPage;
        if (rightPage != -1)
        {
            lastVisiblePage = rightPage;
        }
        firstVisiblePage = leftPage;
        secondVisiblePage = rightPage;
        UpdateScrollExtents(rowHeight, scrollY, rowWidth, true, 2);
    }

    /// <summary>
    /// Clips a row of one or two pages against the view horizontally. It writes each page's source
    /// x and visible width and the primary page's destination x; the caller derives the secondary
    /// page's x from these. It clamps scrollX to rowWidth minus the view width and never changes
    /// showPrimary.
    /// </summary>
    private void ComputeHorizontalPlacement(ref bool showSecondary, ref bool showPrimary, ref int primarySourceX, ref int secondarySourceX, ref int primaryWidth, ref int secondaryWidth, int gap, int primaryPage, int secondaryPage, ref int scrollX, ref int primaryDestX, bool coverLayout, int rowWidth)
    {
        int leftEdge = pageWidths[primaryPage] + margin;
        int secondStart = leftEdge + gap;
        int viewRight = viewBounds.Width + scrollX;
        int maxScrollX = rowWidth - viewBounds.Width;
        if (maxScrollX < 0)
        {
            maxScrollX = 0;
        }
        if (scrollX > maxScrollX)
        {
            scrollX = maxScrollX;
        }

        // In the cover row, page 0 is treated like a single page: centred when the row fits,
        // otherwise clipped against its margins, with no secondary page.
        if (coverLayout && primaryPage == 0)
        {
            showSecondary = false;
            if (rowWidth < viewBounds.Width)
            {
                primarySourceX = 0;
                primaryWidth = pageWidths[0];
                primaryDestX = (viewBounds.Width - pageWidths[0]) / 2;
            }
            else if (scrollX <= margin)
            {
                primarySourceX = 0;
                primaryWidth = Math.Min(viewRight - margin, pageWidths[0]);
                primaryDestX = margin - scrollX;
            }
            else
            {
                primarySourceX = scrollX - margin;
                primaryWidth = pageWidths[0] - primarySourceX;
                if (primaryWidth > viewBounds.Width)
                {
                    primaryWidth = viewBounds.Width;
                }
                primaryDestX = 0;
            }
        }
        else if (rowWidth < viewBounds.Width)
        {
            primarySourceX = 0;
            primaryWidth = pageWidths[primaryPage];
            if (secondaryPage != -1)
            {
                secondarySourceX = 0;
                secondaryWidth = pageWidths[secondaryPage];
            }
            primaryDestX = (viewBounds.Width - rowWidth) / 2 + margin;
        }
        else if (viewRight <= secondStart)
        {
            showSecondary = false;
            if (scrollX <= margin)
            {
                primarySourceX = 0;
                primaryWidth = Math.Min(viewRight - margin, pageWidths[primaryPage]);
                primaryDestX = margin - scrollX;
            }
            else
            {
                primarySourceX = scrollX - margin;
                primaryWidth = pageWidths[primaryPage] - primarySourceX;
                primaryDestX = 0;
                if (primaryWidth > viewBounds.Width)
                {
                    primaryWidth = viewBounds.Width;
                }
            }
        }
        else if (scrollX > leftEdge && secondaryPage != -1)
        {
            primaryWidth = 0;
            if (scrollX > pageWidths[secondaryPage] + secondStart)
            {
                showSecondary = false;
                secondaryWidth = 0;
                primaryDestX = viewBounds.Width;
            }
            else if (scrollX <= secondStart)
            {
                secondarySourceX = 0;
                secondaryWidth = Math.Min(viewRight - secondStart, pageWidths[secondaryPage]);
                primaryDestX = leftEdge - scrollX;
            }
            else
            {
                secondarySourceX = scrollX - secondStart;
                secondaryWidth = pageWidths[secondaryPage] - secondarySourceX;
                primaryDestX = -gap;
                if (secondaryWidth > viewBounds.Width)
                {
                    secondaryWidth = viewBounds.Width;
                }
            }
        }
        else if (scrollX > margin)
        {
            primarySourceX = scrollX - margin;
            primaryWidth = pageWidths[primaryPage] - primarySourceX;
            if (secondaryPage != -1)
            {
                secondarySourceX = 0;
                secondaryWidth = Math.Min(viewRight - secondStart, pageWidths[secondaryPage]);
            }
            primaryDestX = 0;
        }
        else
        {
            primaryDestX = margin - scrollX;
            primarySourceX = 0;
            primaryWidth = pageWidths[primaryPage];
            if (secondaryPage != -1)
            {
                secondarySourceX = 0;
                secondaryWidth = Math.Min(viewRight - secondStart, pageWidths[secondaryPage]);
            }
        }
    }

    /// <summary>
    /// Variant of ComputeHorizontalPlacement for rows laid out in fixed columns. The primary page
    /// is right-aligned in a column leftColumnWidth wide, so a narrower left page sits against the
    /// gap. Unlike the other variant, it can also hide the primary page when the view lies wholly
    /// to one side of it.
    /// </summary>
    private void ComputeCenteredHorizontalPlacement(ref bool showSecondary, ref bool showPrimary, ref int primarySourceX, ref int secondarySourceX, ref int primaryWidth, ref int secondaryWidth, int primaryPage, int secondaryPage, ref int scrollX, ref int primaryDestX, bool coverLayout, int rowWidth)
    {
        // Example: leftColumnWidth 410 and a 380-wide page give an offset of 30, page edges at 30
        // and 410, and a secondary page starting at 410 + columnGap.
        int columnOffset = leftColumnWidth - pageWidths[primaryPage];
        primaryDestX = columnOffset;
        int pageLeft = columnOffset;
        int pageRight = pageWidths[primaryPage] + columnOffset;
        int secondStart = columnGap + pageRight;
        int viewRight = viewBounds.Width + scrollX;
        int maxScrollX = rowWidth - viewBounds.Width;
        if (maxScrollX < 0)
        {
            maxScrollX = 0;
        }
        if (scrollX > maxScrollX)
        {
            scrollX = maxScrollX;
        }

        if (coverLayout && primaryPage == 0)
        {
            showSecondary = false;
            // The cover is centred in the row rather than aligned to the left column.
            int centerOffset = (rowWidth - pageWidths[0]) / 2;
            primaryDestX = centerOffset;
            pageLeft = centerOffset;
            pageRight = pageWidths[0] + centerOffset;
            if (rowWidth < viewBounds.Width)
            {
                primarySourceX = 0;
                primaryWidth = pageWidths[0];
                primaryDestX = (viewBounds.Width - pageWidths[0]) / 2;
            }
            else if (viewRight > primaryDestX && scrollX <= pageRight)
            {
                if (scrollX <= pageLeft)
                {
                    primarySourceX = 0;
                    primaryWidth = Math.Min(viewRight - pageLeft, pageWidths[0]);
                    primaryDestX = primaryDestX - scrollX;
                }
                else
                {
                    primarySourceX = scrollX - pageLeft;
                    primaryWidth = pageWidths[0] - primarySourceX;
                    if (primaryWidth > viewBounds.Width)
                    {
                        primaryWidth = viewBounds.Width;
                    }
                    primaryDestX = 0;
                }
            }
            else
            {
                showPrimary = false;
                primaryWidth = 0;
                primaryDestX = viewBounds.Width;
            }
        }
        else if (rowWidth < viewBounds.Width)
        {
            primarySourceX = 0;
            primaryWidth = pageWidths[primaryPage];
            if (secondaryPage != -1)
            {
                secondarySourceX = 0;
                secondaryWidth = pageWidths[secondaryPage];
            }
            int centerOffset = (viewBounds.Width - rowWidth) / 2;
            // The row is centred in the view, and the primary page is then shifted right by the
            // slack in its column.
            primaryDestX = centerOffset - pageWidths[primaryPage] + leftColumnWidth;
        }
        else if (viewRight <= secondStart)
        {
            showSecondary = false;
            if (scrollX <= pageRight && viewRight > primaryDestX)
            {
                if (scrollX <= pageLeft)
                {
                    primarySourceX = 0;
                    primaryWidth = Math.Min(viewRight - pageLeft, pageWidths[primaryPage]);
                    primaryDestX = primaryDestX - scrollX;
                }
                else
                {
                    primarySourceX = scrollX - pageLeft;
                    primaryWidth = pageWidths[primaryPage] - primarySourceX;
                    primaryDestX = 0;
                    if (primaryWidth > viewBounds.Width)
                    {
                        primaryWidth = viewBounds.Width;
                    }
                }
            }
            else
            {
                showPrimary = false;
                primaryDestX = viewBounds.Width;
            }
        }
        else if (scrollX > pageRight && secondaryPage != -1)
        {
            primaryWidth = 0;
            if (scrollX > pageWidths[secondaryPage] + secondStart)
            {
                showSecondary = false;
                secondaryWidth = 0;
                primaryDestX = viewBounds.Width;
            }
            else if (scrollX <= secondStart)
            {
                secondarySourceX = 0;
                secondaryWidth = Math.Min(viewRight - secondStart, pageWidths[secondaryPage]);
                primaryDestX = pageRight - scrollX;
            }
            else
            {
                secondarySourceX = scrollX - secondStart;
                secondaryWidth = pageWidths[secondaryPage] - secondarySourceX;
                primaryDestX = -columnGap;
                if (secondaryWidth > viewBounds.Width)
                {
                    secondaryWidth = viewBounds.Width;
                }
            }
        }
        else if (scrollX > pageLeft)
        {
            primarySourceX = scrollX - pageLeft;
            primaryWidth = pageWidths[primaryPage] - primarySourceX;
            if (secondaryPage != -1)
            {
                secondarySourceX = 0;
                secondaryWidth = Math.Min(viewRight - secondStart, pageWidths[secondaryPage]);
            }
            primaryDestX = 0;
        }
        else
        {
            primaryDestX = primaryDestX - scrollX;
            primarySourceX = 0;
            primaryWidth = pageWidths[primaryPage];
            if (secondaryPage != -1)
            {
                secondarySourceX = 0;
                secondaryWidth = Math.Min(viewRight - secondStart, pageWidths[secondaryPage]);
            }
        }
    }

    /// <summary>
    /// Clips a row against the view vertically. Each page is centred in a row whose height is the
    /// taller page plus pageSpacing, at (rowHeight - height) / 2 from the row top, and offsetY
    /// measures scrollY from that row top. It writes each page's source y, visible height and
    /// destination y, hides a page lying outside the view, and sets primaryBottomGap to the row
    /// space below the primary page, which is 0 when the page fills the view.
    /// </summary>
    private void ComputeVerticalPlacement(ref bool showSecondary, ref bool showPrimary, ref int primarySourceY, ref int secondarySourceY, ref int primaryHeight, ref int secondaryHeight, int spacing, int primaryPage, int secondaryPage, int scrollY, int viewHeight, ref int primaryDestY, ref int secondaryDestY, ref int primaryBottomGap)
    {
        int offsetY = scrollY - pageTops[primaryPage];
        int viewBottom = offsetY + viewHeight;
        // A secondary index past the last page is treated as absent.
        bool hasSecondary = secondaryPage != -1 && secondaryPage < pageCount;
        int rowHeight;
        if (hasSecondary)
        {
            rowHeight = Math.Max(pageHeights[primaryPage], pageHeights[secondaryPage]) + pageSpacing;
        }
        else
        {
            rowHeight = pageHeights[primaryPage] + pageSpacing;
        }

        // When the whole document is shorter than the view and the first row is shown, both pages
        // are drawn whole and shifted down by half the leftover height, which centres the
        // document.
        if (totalHeight < viewBounds.Height && primaryPage == 0)
        {
            secondaryHeight = 0;
            if (hasSecondary)
            {
                secondarySourceY = 0;
                secondaryHeight = pageHeights[secondaryPage];
                secondaryDestY = (rowHeight - pageHeights[secondaryPage]) / 2 + (viewBounds.Height - totalHeight) / 2;
            }
            primarySourceY = 0;
            primaryHeight = pageHeights[0];
            primaryDestY = (rowHeight - pageHeights[0]) / 2 + (viewBounds.Height - totalHeight) / 2;
            primaryBottomGap = (rowHeight - pageHeights[0]) / 2;
            return;
        }

        if (hasSecondary)
        {
            // The secondary page shows if its top is above the view bottom and the view starts no
            // lower than its bottom.
            int secondaryTop = (rowHeight - pageHeights[secondaryPage]) / 2;
            secondaryDestY = secondaryTop;
            if (secondaryTop < viewBottom && offsetY <= pageHeights[secondaryPage] + secondaryTop)
            {
                if (offsetY < secondaryTop)
                {
                    secondarySourceY = 0;
                    secondaryHeight = viewBottom - secondaryDestY;
                    secondaryDestY = secondaryDestY - offsetY;
                    if (secondaryHeight > pageHeights[secondaryPage])
                    {
                        secondaryHeight = pageHeights[secondaryPage];
                    }
                }
                else
                {
                    secondarySourceY = offsetY - secondaryTop;
                    secondaryHeight = pageHeights[secondaryPage] - secondarySourceY;
                    secondaryDestY = 0;
                    if (secondaryHeight > viewHeight)
                    {
                        secondaryHeight = viewHeight;
                    }
                }
            }
            else
            {
                showSecondary = false;
                secondaryHeight = 0;
                // A hidden secondary reports where the row ends relative to the view, capped at
                // viewHeight.
                secondaryDestY = rowHeight - offsetY;
                if (secondaryDestY > viewHeight)
                {
                    secondaryDestY = viewHeight;
                }
            }
        }

        // Example: heights 1200 and 1000 with spacing 10 give rowHeight 1210 and tops 5 and 105.
        int primaryTop = (rowHeight - pageHeights[primaryPage]) / 2;
        primaryDestY = primaryTop;
        // The primary cases, in order: below the view, fully scrolled past, top still in view, or
        // cropped from above. Example of the last: top 5, offsetY 100 and viewHeight 600 give
        // source row 95 and a height of 1105, capped to 600, with no gap below.
        if (primaryTop >= viewBottom)
        {
            showPrimary = false;
            primaryHeight = 0;
            primaryDestY = viewHeight;
            primaryBottomGap = 0;
        }
        else if (offsetY > pageHeights[primaryPage] + primaryTop)
        {
            showPrimary = false;
            primaryHeight = 0;
            primaryDestY = 0;
            primaryBottomGap = rowHeight - offsetY;
            if (primaryBottomGap > viewHeight)
            {
                primaryBottomGap = viewHeight;
            }
        }
        else if (offsetY < primaryTop)
        {
            primarySourceY = 0;
            primaryHeight = viewBottom - primaryDestY;
            primaryBottomGap = 0;
            if (primaryHeight > pageHeights[primaryPage])
            {
                primaryHeight = pageHeights[primaryPage];
                primaryBottomGap = rowHeight - primaryDestY - pageHeights[primaryPage];
            }
            primaryDestY = primaryDestY - offsetY;
        }
        else
        {
            primarySourceY = offsetY - primaryTop;
            primaryHeight = pageHeights[primaryPage] - primarySourceY;
            primaryBottomGap = rowHeight - primaryDestY - pageHeights[primaryPage];
            primaryDestY = 0;
            if (primaryHeight > viewHeight)
            {
                primaryHeight = viewHeight;
                primaryBottomGap = 0;
            }
        }
    }

    /// <summary>
    /// Finds the row of the cover-facing layout that contains scrollY. Rows are page 0 alone, then
    /// (1,2), (3,4) and so on. The loop steps through even pages i and tests scrollY against the
    /// top of page i + 1, the first page of the next row, so a match selects row (i - 1, i), or the
    /// cover when i is 0.
    /// </summary>
    private void FindCoverPair(ref bool showLeft, ref bool showRight, ref int leftPage, ref int rightPage, int scrollY)
    {
        leftPage = -1;
        rightPage = -1;
        showLeft = true;
        showRight = true;
        int count = pageCount;
        if (count == 1)
        {
            leftPage = 0;
            showRight = false;
        }
        else
        {
            for (int i = 0; i <= count - 2; i += 2)
            {
                if (scrollY < pageTops[i + 1])
                {
                    leftPage = i - 1;
                    rightPage = i;
                    if (leftPage == -1)
                    {
                        leftPage = 0;
                        rightPage = -1;
                        showRight = false;
                    }
                    break;
                }
            }
        }
        // If no row matched, scrollY is in the last row: an even count ends with one odd page
        // alone, and an odd count ends with a pair. Example: five pages with tops 0, 110, 110, 220
        // and 220 map scrollY 150 to (1,2) and scrollY 250 to (3,4).
        if (leftPage == -1)
        {
            if (count % 2 == 0)
            {
                leftPage = count - 1;
                showRight = false;
            }
            else
            {
                leftPage = count - 2;
                rightPage = pageCount - 1;
            }
        }
        // A hidden right page is reported as -1, so callers can test the index alone.
        if (!showRight)
        {
            rightPage = -1;
        }
    }

    /// <summary>
    /// Finds the facing row containing scrollY. Rows are (0,1), (2,3) and so on, and the candidate
    /// row starting at i is accepted when scrollY is above the next row's top, pageTops[i + 2].
    /// One-page and two-page documents are handled directly.
    /// </summary>
    private void FindFacingPair(ref bool showLeft, ref bool showRight, ref int leftPage, ref int rightPage, int scrollY)
    {
        leftPage = -1;
        rightPage = -1;
        showLeft = true;
        showRight = true;
        int count = pageCount;
        if (count == 1)
        {
            leftPage = 0;
            showRight = false;
        }
        else if (count == 2)
        {
            leftPage = 0;
            rightPage = 1;
        }
        else
        {
            for (int i = 0; i <= count - 3; i += 2)
            {
                if (scrollY < pageTops[i + 2])
                {
                    leftPage = i;
                    rightPage = i + 1;
                    break;
                }
            }
        }
        // Past every tested row, an odd count ends with the last page alone and an even count ends
        // with the last pair. Example: five pages with tops 0, 0, 110, 110 and 220 map scrollY 150
        // to (2,3) and scrollY 300 to page 4 alone.
        if (leftPage == -1)
        {
            if (count % 2 == 1)
            {
                leftPage = count - 1;
                showRight = false;
            }
            else
            {
                leftPage = count - 2;
                rightPage = pageCount - 1;
            }
        }
        if (!showRight)
        {
            rightPage = -1;
        }
    }
}

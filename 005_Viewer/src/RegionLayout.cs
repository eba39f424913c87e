/*
 * Lays out document pages on a scrolling canvas and works out which parts of which pages fall
 * inside the viewport. The Layout methods scale each page's original size into pageWidths and
 * pageHeights, stack rows of one or two pages into pageOffsets and totalHeight, and in two-page
 * modes track the width of each column. The Compute…Regions methods take a scroll position by
 * reference, find the page or page pair under scrollY, clamp the scroll values and rebuild
 * visibleRegions. Each entry in visibleRegions is a PageLayout that pairs a source rectangle in
 * the scaled page with a destination point in the viewport. Helpers split that work into finding a
 * row's pages and slicing pages horizontally and vertically. A Layout method must have run for the
 * current page count and zoom before any Compute…Regions call, because those calls read the same
 * arrays together with margin, pageSpacing, columnGap and viewport.
 */
using System;
using System.Collections;
using System.Drawing;
using ceTe.BelleTor.Viewer;

internal partial class RegionLayout
{
	internal object Context;
	/// <summary>
	/// Mutable zoom multiplier; ShrinkZoomToFit lowers it in place until a scaled size fits.
	/// </summary>
	internal float ZoomFactor;

    /// <summary>
    /// Tick count, in 100-nanosecond units of local time, from the last StampRefreshTime call; zero
    /// until that call.
    /// </summary>
    private long refreshTime;

    /// <summary>
    /// PageLayout entries for the current viewport, cleared and refilled by each Compute…Regions
    /// call; it ends up with zero, one or two entries depending on the mode and the scroll
    /// position.
    /// </summary>
    private ArrayList visibleRegions;

    private int[] pageWidths = null; // stores the page widths
    private int[] pageHeights = null; // stores the page heights
    private int[] originalWidths = null; // Stores the orginal page widths
    private int[] originalHeights = null; // Stores the original page heights
    private int totalHeight; // The overall height of the pages
    private int pageCount; // The number of pages in the layout
    private int leftColumnWidth;
    private int rightColumnWidth;
    /// <summary>
    /// Top edge of each page in canvas pixels, measured from the top of the first row; both pages
    /// of a two-page row share one offset.
    /// </summary>
    private int[] pageOffsets;
    /// <summary>
    /// Widest scaled page plus a margin on each side, set only by the continuous layouts.
    /// </summary>
    private int maxRowWidth;
    private int columnWidth;
    private int rowHeight;
    /// <summary>
    /// Vertical space added after each row; in single-page mode half of it shows as a gap above the
    /// page.
    /// </summary>
    private int pageSpacing;
    /// <summary>
    /// Horizontal space between the left and right page of a two-page row.
    /// </summary>
    private int columnGap;
    private RenderWorker renderWorker;
    private RangeEventArgs range;
    private PdfDocument document;
    private ViewerSettings settings;
    /// <summary>
    /// Only Width and Height are read here, to clamp scrolling and to size the visible slices.
    /// </summary>
    private Rectangle viewport;
    private int firstVisiblePage = 0;
    /// <summary>
    /// Right-hand page of the current row in two-page modes, or -1 when the row holds one page.
    /// </summary>
    private int secondVisiblePage = 0;
    private int lastVisiblePage = 0;
    /// <summary>
    /// How far scrollY sits into the current (left) page as a share of its height; for example, 550
    /// pixels into an 1100-pixel page gives 0.5.
    /// </summary>
    private float pageFraction;
    /// <summary>
    /// Horizontal margin left of the first column and right of the last; it is also added into the
    /// column widths.
    /// </summary>
    private int margin;
    private int scrollOffset;
    private bool needsLayout;
    private int extentWidth;
    private int extentHeight;
    private float zoomValue;

	internal long RefreshTime
	{
		get
		{
			return this.refreshTime;
		}
	}

	/// <summary>
	/// Hands out the internal array itself, so anything a caller writes into it changes the layout.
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
	internal ArrayList VisibleRegions
	{
		get
		{
			return this.visibleRegions;
		}
	}
	internal int[] PageOffsets
	{
		get
		{
			return this.pageOffsets;
		}
	}
	internal int FirstVisiblePage
	{
		get
		{
            return this.firstVisiblePage;
		}
	}
    internal int SecondVisiblePage
    {
        get
        {
            return this.secondVisiblePage;
        }
    }
    internal int LastVisiblePage
    {
        get
        {
            return this.lastVisiblePage;
        }
    }
	internal int LeftColumnWidth
	{
		get
		{
			return this.leftColumnWidth;
		}
	}
    internal float PageFraction
    {
        get
        {
            return this.pageFraction;
        }
    }
	internal int ExtentWidth
	{
        get
        {
            return this.extentWidth;
        }
	}
	internal int ExtentHeight
	{
		get
		{
			return this.extentHeight;
		}
	}
	internal float ZoomValue
	{
        get
        {
            return this.zoomValue;
        }
        set
        {
            this.zoomValue = value;
        }
	}
	internal int[] OriginalWidths
	{
		get
		{
			return this.originalWidths;
		}
	}
	internal int[] OriginalHeights
	{
		get
		{
			return this.originalHeights;
		}
	}
	internal RangeEventArgs Range
	{
		get
		{
			return this.range;
		}
	}

	/// <summary>
	/// Forwards a numeric zoom to SetZoomFactor; the overload below takes a Zoom mode and forwards
	/// it to SetZoomMode instead.
	/// </summary>
	internal void SetZoom(float zoom)
	{
		this.SetZoomFactor(zoom);
	}

	internal void SetZoom(Zoom zoom)
	{
		this.SetZoomMode(zoom);
	}

	/// <summary>
	/// Records the time of the last refresh as DateTime.Now ticks, which RefreshTime exposes.
	/// </summary>
	internal void StampRefreshTime()
	{
		DateTime now = DateTime.Now;
		this.refreshTime = now.Ticks;
	}

	/// <summary>
	/// Forwards to SetViewport; the MarshalAs attribute makes force travel as a single byte when
	/// the call comes through interop.
	/// </summary>
	internal void RefreshLayout(int width, int height, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool force)
	{
		this.SetViewport(width, height, force);
	}

    /// <summary>
    /// Lowers ZoomFactor in steps of 0.001 until ZoomFactor times size no longer exceeds available,
    /// and leaves it alone if it already fits. Example: size 1000, available 800 and ZoomFactor 1.0
    /// take about 200 steps and end near 0.8; rounding in the repeated float subtraction can leave
    /// the result slightly below the exact ratio.
    /// </summary>
    internal void ShrinkZoomToFit(int size, int available)
	{
		float pageSize = (float)size;
		float limit = (float)available;
        if ((double)this.ZoomFactor * pageSize > limit)
        {
            do
            {
                this.ZoomFactor -= 0.001f;
            } while ((double)this.ZoomFactor * pageSize > limit);
        }
    }

	/// <summary>
	/// Stacks every page in a single column and scales each one by its own factor from GetZoomScale
	/// for the given mode, so pages of different sizes can end up with different scales. The (int)
	/// casts truncate, unlike the rounding in the float overload. It needs pageCount of at least
	/// one and arrays of that length, because index 0 is written unconditionally.
	/// </summary>
	private void LayoutContinuous(Zoom zoom)
	{
		float scale = this.GetZoomScale(0, zoom);
		this.pageWidths[0] = (int)((double)this.originalWidths[0] * scale);
		this.pageHeights[0] = (int)((double)this.originalHeights[0] * scale);
		this.pageOffsets[0] = 0;
		// Canvas row width: the widest page so far plus a margin on each side.
		this.maxRowWidth = this.margin * 2 + this.pageWidths[0];
		int index = 1;
		if (1 < this.pageCount)
		{
			do
			{
				scale = this.GetZoomScale(index, zoom);
				this.pageWidths[index] = (int)((double)this.originalWidths[index] * scale);
				this.pageHeights[index] = (int)((double)this.originalHeights[index] * scale);
                this.maxRowWidth = System.Math.Max(this.maxRowWidth, this.margin * 2 + this.pageWidths[index]);
                // Each page starts below the previous one plus pageSpacing; for example, heights
                // of 1100 and spacing 10 give offsets 0, 1110 and 2220.
                this.pageOffsets[index] = this.pageHeights[index - 1] + this.pageOffsets[index - 1] + this.pageSpacing;
				index++;
			}
			while (index < this.pageCount);
		}
		int last = this.pageCount - 1;
		// The canvas ends one pageSpacing below the last page; three 1100-pixel pages with spacing
		// 10 give 2220 + 1100 + 10 = 3330.
		this.totalHeight = this.pageOffsets[last] + this.pageHeights[last] + this.pageSpacing;
	}

	/// <summary>
	/// Same single-column stacking, but every page gets one scale and Convert.ToInt32 rounds to the
	/// nearest integer (ties to even) rather than truncating. Sizes can therefore differ by a pixel
	/// from the Zoom overload.
	/// </summary>
	private void LayoutContinuous(float scale)
	{
		this.pageWidths[0] = System.Convert.ToInt32(this.originalWidths[0] * scale);
		this.pageHeights[0] = System.Convert.ToInt32(this.originalHeights[0] * scale);
		this.pageOffsets[0] = 0;
		this.maxRowWidth = this.margin * 2 + this.pageWidths[0];
		int index = 1;
		if (1 < this.pageCount)
		{
			do
			{
				this.pageWidths[index] = System.Convert.ToInt32(this.originalWidths[index] * scale);
				this.pageHeights[index] = System.Convert.ToInt32(this.originalHeights[index] * scale);
                this.maxRowWidth = System.Math.Max(this.maxRowWidth, this.margin * 2 + this.pageWidths[index]);
                this.pageOffsets[index] = this.pageHeights[index - 1] + this.pageOffsets[index - 1] + this.pageSpacing;
				index++;
			}
			while (index < this.pageCount);
		}
		int last = this.pageCount - 1;
		this.totalHeight = this.pageOffsets[last] + this.pageHeights[last] + this.pageSpacing;
	}

    /// <summary>
    /// Lays pages out two per row, with even indexes in the left column and odd ones in the right,
    /// starting with pages 0 and 1 side by side. Both pages of a row get the same offset, and the
    /// next row starts below the taller of the two plus pageSpacing. leftColumnWidth and
    /// rightColumnWidth track the widest page in each column, and each is then widened by one
    /// margin.
    /// </summary>
    private void LayoutFacing(float scale)
    {
        this.pageWidths[0] = Convert.ToInt32((this.originalWidths[0] * scale));
        this.pageHeights[0] = Convert.ToInt32((this.originalHeights[0] * scale));
        this.pageOffsets[0] = 0;
        this.leftColumnWidth = this.pageWidths[0];
        if (this.pageCount > 1)
        {
            this.pageWidths[1] = Convert.ToInt32((this.originalWidths[1] * scale));
            this.pageHeights[1] = Convert.ToInt32((this.originalHeights[1] * scale));
            this.pageOffsets[1] = 0;
            this.rightColumnWidth = this.pageWidths[1];
        }
        // The loop handles only full pairs from index 2 on, so it runs only when there are at
        // least four pages; a trailing unpaired page is placed after it.
        int index = 2;
        if (index + 1 < this.pageCount)
        {
            do
            {
                this.pageWidths[index + 1] = Convert.ToInt32((this.originalWidths[index + 1] * scale));
                this.pageHeights[index + 1] = Convert.ToInt32((this.originalHeights[index + 1] * scale));
                this.pageWidths[index] = Convert.ToInt32((this.originalWidths[index] * scale));
                this.pageHeights[index] = Convert.ToInt32((this.originalHeights[index] * scale));
                this.leftColumnWidth = System.Math.Max(this.leftColumnWidth, this.pageWidths[index]);
                this.rightColumnWidth = System.Math.Max(this.rightColumnWidth, this.pageWidths[index + 1]);
                int previousRight = this.pageHeights[index - 1];
                int previousLeft = this.pageHeights[index - 2];
                // The next row's offset comes from the taller page of the previous row; for
                // example, heights 100 and 120 at offset 0 with spacing 10 put pages 2 and 3 at
                // 130.
                this.pageOffsets[index] = System.Math.Max(previousRight, previousLeft) + this.pageOffsets[index - 2] + this.pageSpacing;
                this.pageOffsets[index + 1] = this.pageOffsets[index];
                index += 2;
            }
            while (index + 1 < this.pageCount);
        }
        int count = this.pageCount;
        // An odd count leaves the last page alone in the left column; a single page keeps offset 0
        // and only needs the total height.
        if (count % 2 == 1)
        {
            if (count > 1)
            {
                this.pageWidths[this.pageCount - 1] = Convert.ToInt32((this.originalWidths[count - 1] * scale));
                this.pageHeights[this.pageCount - 1] = Convert.ToInt32((this.originalHeights[this.pageCount - 1] * scale));
                this.leftColumnWidth = System.Math.Max(this.leftColumnWidth, this.pageWidths[this.pageCount - 1]);
                count = this.pageCount;
                int previousLeft = this.pageHeights[count - 3];
                int previousRight = this.pageHeights[count - 2];
                // Placed below the last full pair, using the taller page of that pair (indexes
                // count-3 and count-2); with three pages that pair is pages 0 and 1.
                this.pageOffsets[count - 1] = System.Math.Max(previousLeft, previousRight) + this.pageOffsets[count - 2] + this.pageSpacing;
            }
            int last = this.pageCount - 1;
            this.totalHeight = this.pageOffsets[last] + this.pageHeights[last] + this.pageSpacing;
        }
        else
        {
            // With an even count the last row is a pair, so the canvas ends below its taller page.
            // Four pages of height 100 with spacing 10 have offsets 0, 0, 110 and 110, and a
            // totalHeight of 100 + 110 + 10 = 220.
            int lastRight = this.pageHeights[count - 1];
            int lastLeft = this.pageHeights[count - 2];
            this.totalHeight = System.Math.Max(lastRight, lastLeft) + this.pageOffsets[this.pageCount - 1] + this.pageSpacing;
        }
		// ComputeAlignedHorizontal subtracts a page width from leftColumnWidth, so this margin
		// ends up to the left of each left page.
		int border = this.margin;
		this.leftColumnWidth += border;
        this.rightColumnWidth += border;
    }

	/// <summary>
	/// Lays out page 0 alone as a cover row, then pairs (1,2), (3,4) and so on, with odd indexes in
	/// the left column and even ones in the right. Each column starts at half the cover's width
	/// less the gap, so the two columns plus the gap span at least the cover. With one page,
	/// totalHeight stays at the cover height plus pageSpacing, as set here.
	/// </summary>
	private void LayoutCoverFacing(float scale)
	{
		this.pageWidths[0] = Convert.ToInt32((this.originalWidths[0] * scale));
		this.pageHeights[0] = Convert.ToInt32((this.originalHeights[0] * scale));
		this.pageOffsets[0] = 0;
		this.totalHeight = this.pageHeights[0] + this.pageSpacing;
		this.leftColumnWidth = (this.pageWidths[0] - this.columnGap) / 2;
		this.rightColumnWidth = (this.pageWidths[0] - this.columnGap) / 2;
		// Each pass scales the pair (index-1, index), so the loop runs only while a right-hand
		// page exists; a last page left at an odd index is handled after the loop.
		int index = 2;
		if (2 < this.pageCount)
		{
			do
			{
				this.pageWidths[index] = Convert.ToInt32((this.originalWidths[index] * scale));
				this.pageHeights[index] = Convert.ToInt32((this.originalHeights[index] * scale));
				this.pageWidths[index - 1] = Convert.ToInt32((this.originalWidths[index - 1] * scale));
				this.pageHeights[index - 1] = Convert.ToInt32((this.originalHeights[index - 1] * scale));
				this.leftColumnWidth = System.Math.Max(this.leftColumnWidth, this.pageWidths[index - 1]);
				this.rightColumnWidth = System.Math.Max(this.rightColumnWidth, this.pageWidths[index]);
				// The first pair sits directly below the cover. Later pairs sit below the taller
				// page of the previous pair, and both pages of that pair share one offset.
				if (index == 2)
				{
					this.pageOffsets[1] = this.pageHeights[0] + this.pageSpacing;
				}
				else
				{
					int previous = index - 2;
					int[] heights = this.pageHeights;
					this.pageOffsets[index - 1] = System.Math.Max(heights[index - 3], heights[previous]) + this.pageOffsets[previous] + this.pageSpacing;
				}
				this.pageOffsets[index] = this.pageOffsets[index - 1];
				index += 2;
			}
			while (index < this.pageCount);
		}
		int count = this.pageCount;
		// An even count leaves the last page, which has an odd index, alone in the left column.
		if (count % 2 == 0 && count > 1)
		{
			this.pageWidths[this.pageCount - 1] = Convert.ToInt32((this.originalWidths[count - 1] * scale));
			this.pageHeights[this.pageCount - 1] = Convert.ToInt32((this.originalHeights[this.pageCount - 1] * scale));
			this.leftColumnWidth = System.Math.Max(this.leftColumnWidth, this.pageWidths[this.pageCount - 1]);
			count = this.pageCount;
			if (count == 2)
			{
				this.pageOffsets[1] = this.pageHeights[0] + this.pageSpacing;
			}
			else
			{
				int[] heights = this.pageHeights;
				// Example: four pages of height 100 with spacing 10 give offsets 0, 110 and 110,
				// then 100 + 110 + 10 = 220 for page 3.
				this.pageOffsets[count - 1] = System.Math.Max(heights[count - 3], heights[count - 2]) + this.pageOffsets[count - 3] + this.pageSpacing;
			}
		}
        int total = this.pageCount;
        // A single page keeps the cover-only total from the start; an even count ends on a lone
        // page, and an odd count ends on a pair measured by its taller page.
        if (total != 1)
        {
            if (total % 2 == 0)
            {
                int last = total - 1;
                this.totalHeight = this.pageOffsets[last] + this.pageHeights[last] + this.pageSpacing;
            }
            else
            {
                int[] heights = this.pageHeights;
                this.totalHeight = System.Math.Max(heights[total - 1], heights[total - 2]) + this.pageOffsets[this.pageCount - 1] + this.pageSpacing;
            }
        }
		int border = this.margin;
		this.leftColumnWidth += border;
		this.rightColumnWidth += border;
	}

    /// <summary>
    /// Shows one page at a time. It picks the page under scrollY, clamps scrollX and scrollY to
    /// that page, and stores at most one PageLayout whose source is a slice of the scaled page and
    /// whose destination is a point in the viewport. scrollX and scrollY are written back, so the
    /// caller sees the corrected position. Only one page is ever visible, so the first and last
    /// visible page are the same.
    /// </summary>
    private void ComputeSinglePageRegions(ref int scrollX, ref int scrollY)
    {
        int page = -1;
        // The chosen page is the one just before the first page that starts below scrollY; if no
        // later page starts below it, the last page is used. Example: offsets 0, 1110 and 2220
        // with scrollY 1500 stop at index 2 and select page 1.
        for (int index = 0; index < this.pageCount; index++)
        {
            if (scrollY < this.pageOffsets[index])
            {
                page = index - 1;
                break;
            }
        }
        if (page == -1)
        {
            page = this.pageCount - 1;
        }

        // Horizontal scroll is limited to the page plus both margins; a page that fits with its
        // margins allows no horizontal scroll at all.
        int maxX = this.margin * 2 - this.viewport.Width + this.pageWidths[page];
        if (maxX < 0)
        {
            maxX = 0;
        }
        if (scrollX > maxX)
        {
            scrollX = maxX;
        }
        int offsetInPage = scrollY - this.pageOffsets[page];
        // Taken before the vertical clamp below, so it reflects the requested scrollY.
        this.pageFraction = offsetInPage / (float)this.pageHeights[page];
        int viewRight = this.viewport.Width + scrollX;
        int pageWidth = this.pageWidths[page];
        int sourceX;
        int visibleWidth;
        int destX;
        // There are three horizontal cases: the page and its margins fit and the page is centred,
        // the view still shows part of the left margin, or the view starts inside the page.
        // Example with margin 10, viewport width 500 and page width 800: scrollX 5 gives a width
        // of 495 drawn at x 5, while scrollX 100 reads from x 90 with the width capped at 500 and
        // draws at 0.
        if (this.margin * 2 + pageWidth <= this.viewport.Width)
        {
            sourceX = 0;
            visibleWidth = pageWidth;
            destX = (this.viewport.Width - pageWidth) / 2;
        }
        else if (scrollX <= this.margin)
        {
            sourceX = 0;
            visibleWidth = viewRight - this.margin;
            if (visibleWidth > pageWidth)
            {
                visibleWidth = pageWidth;
            }
            destX = this.margin - scrollX;
        }
        else
        {
            sourceX = scrollX - this.margin;
            visibleWidth = pageWidth - sourceX;
            if (visibleWidth > this.viewport.Width)
            {
                visibleWidth = this.viewport.Width;
            }
            destX = 0;
        }

        int pageHeight = this.pageHeights[page];
        // Scrolling within the page stops once the page bottom plus the spacing reaches the
        // viewport bottom, and the clamp rewrites scrollY to match.
        int maxY = pageHeight - this.viewport.Height + this.pageSpacing;
        if (maxY < 0)
        {
            maxY = 0;
        }
        if (offsetInPage > maxY)
        {
            offsetInPage = maxY;
            scrollY = this.pageOffsets[page] + maxY;
        }
        // While the view is near the top of the page, half the spacing shows as a gap above it.
        int destY = this.pageSpacing / 2;
        int viewBottom = this.viewport.Height + offsetInPage;
        int sourceY;
        int visibleHeight;
        // A page that fits with its spacing is centred vertically, and scrollY snaps to the page's
        // own offset.
        if (this.pageSpacing + pageHeight <= this.viewport.Height)
        {
            destY = (this.viewport.Height - pageHeight) / 2;
            sourceY = 0;
            visibleHeight = pageHeight;
            scrollY = this.pageOffsets[page];
        }
        else if (offsetInPage <= destY)
        {
            // Still inside the top gap: the page is drawn from its first row, pushed down by what
            // remains of the gap. With spacing 10, viewport height 600 and page height 1000, an
            // offset of 3 gives destY 2 and height 598.
            sourceY = 0;
            visibleHeight = viewBottom - destY;
            destY -= offsetInPage;
            if (visibleHeight > pageHeight)
            {
                visibleHeight = pageHeight;
            }
        }
        else
        {
            // Past the gap: the source starts half the spacing above the scroll offset, so an
            // offset of 200 with spacing 10 reads from row 195, with the height capped at the
            // viewport height.
            sourceY = offsetInPage - destY;
            visibleHeight = pageHeight - sourceY;
            destY = 0;
            if (visibleHeight > this.viewport.Height)
            {
                visibleHeight = this.viewport.Height;
            }
        }
        // Cleared before the size check, so an empty slice leaves no entry from an earlier call.
        this.visibleRegions.Clear();
        if (visibleWidth > 0 && visibleHeight > 0)
        {
            // Ratio of scaled to original width; for example, 800 over 600 gives about 1.33.
            float scale = (float)this.pageWidths[page] / (float)this.originalWidths[page];
            Size size = new Size(visibleWidth, visibleHeight);
            Point destination = new Point(destX, destY);
            Point source = new Point(sourceX, sourceY);
            PageLayout region = new PageLayout(page, source, destination, size, scale);
            this.visibleRegions.Add(region);
        }
        this.firstVisiblePage = page;
        this.lastVisiblePage = page;
    }

    /// <summary>
    /// Two-page version for the plain facing layout. It finds the pair under scrollY, clamps
    /// scrollX to the row width and slices each page horizontally inline. ComputeRowVertical does
    /// the vertical part, and then visibleRegions is rebuilt with up to two entries. The right page
    /// is placed at columnGap + leftDestX + leftWidth, so every horizontal case sets leftDestX,
    /// even when the left page is not drawn.
    /// </summary>
    private void ComputeFacingRegions(ref int scrollX, ref int scrollY)
    {
        bool leftVisible = true;
        bool rightVisible = true;
        int left = -1;
        int right = -1;
        int leftSourceX = 0;
        int leftSourceY = 0;
        int leftWidth = 0;
        int leftHeight = 0;
        int leftDestX = 0;
        int leftDestY = 0;
        int rightSourceX = 0;
        int rightSourceY = 0;
        int rightWidth = 0;
        int rightHeight = 0;
        int rightDestY = 0;
        int y = scrollY;
        // Fills the left and right page indexes for scrollY; right is -1 when the row holds one
        // page.
        this.FindFacingRowPages(ref leftVisible, ref rightVisible, ref left, ref right, y);
        // Measured against the left page only.
        this.pageFraction = (y - this.pageOffsets[left]) / (float)this.pageHeights[left];
        int totalWidth;
        int currentRowHeight;
        if (right != -1)
        {
            totalWidth = this.margin * 2 + (this.pageWidths[right] + this.pageWidths[left]) + this.columnGap;
            currentRowHeight = System.Math.Max(this.pageHeights[left], this.pageHeights[right]) + this.pageSpacing;
        }
        else
        {
            // A lone page reserves room as if a right page of the same width followed it.
            totalWidth = (this.pageWidths[left] + this.margin) * 2 + this.columnGap;
            currentRowHeight = this.pageHeights[left] + this.pageSpacing;
        }
        int gap = this.columnGap;
        // Canvas x positions within the row: the left page ends at leftEnd, and the right page
        // starts columnGap after it.
        int leftEnd = this.pageWidths[left] + this.margin;
        int rightStart = leftEnd + gap;
        int viewRight = this.viewport.Width + scrollX;
        int maxX = totalWidth - this.viewport.Width;
        if (maxX < 0)
        {
            maxX = 0;
        }
        if (scrollX > maxX)
        {
            scrollX = maxX;
        }
        // The row is narrower than the viewport, so both pages are shown whole, the row is
        // centred, and the left page is drawn one margin in from the row's left edge.
        if (totalWidth < this.viewport.Width)
        {
            leftSourceX = 0;
            leftWidth = this.pageWidths[left];
            if (right != -1)
            {
                rightSourceX = 0;
                rightWidth = this.pageWidths[right];
            }
            leftDestX = (this.viewport.Width - totalWidth) / 2 + this.margin;
        }
        else if (viewRight <= rightStart)
        {
            // The view ends before the right page starts, so only the left page can show, and it
            // is sliced as in single-page mode.
            rightVisible = false;
            int x = scrollX;
            if (x <= this.margin)
            {
                leftSourceX = 0;
                leftWidth = viewRight - this.margin;
                if (leftWidth > this.pageWidths[left])
                {
                    leftWidth = this.pageWidths[left];
                }
                leftDestX = this.margin - x;
            }
            else
            {
                leftSourceX = x - this.margin;
                leftWidth = this.pageWidths[left] - leftSourceX;
                leftDestX = 0;
                if (leftWidth > this.viewport.Width)
                {
                    leftWidth = this.viewport.Width;
                }
            }
        }
        else
        {
            int x = scrollX;
            // Scrolled past the left page: its width is zero, and leftDestX only anchors the right
            // page. It is the viewport width when the right page is also passed, leftEnd - x while
            // the gap is still on screen, and -columnGap once the right page reaches the left
            // edge, which puts that page at 0.
            if (x > leftEnd && right != -1)
            {
                leftWidth = 0;
                int rightPageWidth = this.pageWidths[right];
                if (x > rightPageWidth + rightStart)
                {
                    rightVisible = false;
                    rightWidth = 0;
                    leftDestX = this.viewport.Width;
                }
                else if (x <= rightStart)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    leftDestX = leftEnd - x;
                    if (rightWidth > rightPageWidth)
                    {
                        rightWidth = rightPageWidth;
                    }
                }
                else
                {
                    rightSourceX = x - rightStart;
                    rightWidth = rightPageWidth - rightSourceX;
                    leftDestX = -gap;
                    if (rightWidth > this.viewport.Width)
                    {
                        rightWidth = this.viewport.Width;
                    }
                }
            }
            else if (x > this.margin)
            {
                // The left page is cut on its left side, and its remaining width plus the gap
                // lands the right page at rightStart - x on screen. Example: margin 10, left width
                // 400, gap 20 and scrollX 50 give a left source of 40 and width of 360, with the
                // right page drawn at 380.
                leftSourceX = x - this.margin;
                leftWidth = this.pageWidths[left] - leftSourceX;
                if (right != -1)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    if (rightWidth > this.pageWidths[right])
                    {
                        rightWidth = this.pageWidths[right];
                    }
                }
                leftDestX = 0;
            }
            else
            {
                // This branch is reached only with viewRight past rightStart, so the whole left
                // page is on screen and needs no cap; it is drawn margin - x in from the left.
                leftDestX = this.margin - x;
                leftSourceX = 0;
                leftWidth = this.pageWidths[left];
                if (right != -1)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    if (rightWidth > this.pageWidths[right])
                    {
                        rightWidth = this.pageWidths[right];
                    }
                }
            }
        }
        // Passes the visibility flags, source rows, heights, destination rows and scrollY by
        // reference for ComputeRowVertical to fill in.
        this.ComputeRowVertical(ref rightVisible, ref leftVisible, ref leftSourceY, ref rightSourceY, ref leftHeight, ref rightHeight, this.pageSpacing, left, right, ref scrollY, ref leftDestY, ref rightDestY);
        this.visibleRegions.Clear();
        // The left page is added only when its flag is set and its slice is not empty.
        if (leftVisible && leftWidth > 0 && leftHeight > 0)
        {
            float scale = (float)this.pageWidths[left] / (float)this.originalWidths[left];
            Size size = new Size(leftWidth, leftHeight);
            Point destination = new Point(leftDestX, leftDestY);
            Point source = new Point(leftSourceX, leftSourceY);
            PageLayout region = new PageLayout(left, source, destination, size, scale);
            this.visibleRegions.Add(region);
        }
        if (rightVisible)
        {
            // The right page's x is derived from the left page's destination and width plus the
            // gap.
            int rightDestX = this.columnGap + leftDestX + leftWidth;
            if (rightWidth > 0 && rightHeight > 0)
            {
                float scale = (float)this.pageWidths[right] / (float)this.originalWidths[right];
                Size size = new Size(rightWidth, rightHeight);
                Point destination = new Point(rightDestX, rightDestY);
                Point source = new Point(rightSourceX, rightSourceY);
                PageLayout region = new PageLayout(right, source, destination, size, scale);
                this.visibleRegions.Add(region);
            }
        }
        this.firstVisiblePage = left;
        this.secondVisiblePage = right;
        // The last visible page is the right page when the row has one, and the left page
        // otherwise.
        this.lastVisiblePage = left;
        if (right != -1)
        {
            this.lastVisiblePage = right;
        }
        // Hands UpdateExtent the row height, the corrected scrollY and the row width, with false
        // where the cover version passes true.
        this.UpdateExtent(currentRowHeight, scrollY, totalWidth, false, 2);
    }

    /// <summary>
    /// Same flow as ComputeFacingRegions, but for the cover layout. FindCoverRowPages picks the
    /// row, and a cover row (left page 0) is sized as one page with its margins.
    /// ComputeCoverHorizontal then slices horizontally with cover set to true, and
    /// ComputeRowVertical fills in the vertical part.
    /// </summary>
    private void ComputeCoverFacingRegions(ref int scrollX, ref int scrollY)
    {
        bool leftVisible = true;
        bool rightVisible = true;
        int left = -1;
        int right = -1;
        int leftSourceX = 0;
        int leftSourceY = 0;
        int leftWidth = 0;
        int leftHeight = 0;
        int leftDestX = 0;
        int leftDestY = 0;
        int rightSourceX = 0;
        int rightSourceY = 0;
        int rightWidth = 0;
        int rightHeight = 0;
        int rightDestY = 0;
        int y = scrollY;
        this.FindCoverRowPages(ref leftVisible, ref rightVisible, ref left, ref right, y);
        this.pageFraction = (y - this.pageOffsets[left]) / (float)this.pageHeights[left];
        int totalWidth;
        int currentRowHeight;
        // The cover row is page 0 plus both margins, with no gap, because nothing sits beside it.
        if (left == 0)
        {
            totalWidth = this.margin * 2 + this.pageWidths[0];
            currentRowHeight = this.pageHeights[0] + this.pageSpacing;
        }
        else if (right != -1)
        {
            totalWidth = this.margin * 2 + (this.pageWidths[right] + this.pageWidths[left]) + this.columnGap;
            currentRowHeight = System.Math.Max(this.pageHeights[left], this.pageHeights[right]) + this.pageSpacing;
        }
        else
        {
            // A lone last page reserves room as if a right page of the same width followed it.
            totalWidth = (this.pageWidths[left] + this.margin) * 2 + this.columnGap;
            currentRowHeight = this.pageHeights[left] + this.pageSpacing;
        }
        this.ComputeCoverHorizontal(ref rightVisible, ref leftVisible, ref leftSourceX, ref rightSourceX, ref leftWidth, ref rightWidth, this.columnGap, left, right, ref scrollX, ref leftDestX, true, totalWidth);
        this.ComputeRowVertical(ref rightVisible, ref leftVisible, ref leftSourceY, ref rightSourceY, ref leftHeight, ref rightHeight, this.pageSpacing, left, right, ref scrollY, ref leftDestY, ref rightDestY);
        this.visibleRegions.Clear();
        if (leftVisible && leftWidth > 0 && leftHeight > 0)
        {
            float scale = (float)this.pageWidths[left] / (float)this.originalWidths[left];
            Size size = new Size(leftWidth, leftHeight);
            Point destination = new Point(leftDestX, leftDestY);
            Point source = new Point(leftSourceX, leftSourceY);
            PageLayout region = new PageLayout(left, source, destination, size, scale);
            this.visibleRegions.Add(region);
        }
        if (rightVisible)
        {
            int rightDestX = this.columnGap + leftDestX + leftWidth;
            if (rightWidth > 0 && rightHeight > 0)
            {
                float scale = (float)this.pageWidths[right] / (float)this.originalWidths[right];
                Size size = new Size(rightWidth, rightHeight);
                Point destination = new Point(rightDestX, rightDestY);
                Point source = new Point(rightSourceX, rightSourceY);
                PageLayout region = new PageLayout(right, source, destination, size, scale);
                this.visibleRegions.Add(region);
            }
        }
        this.lastVisiblePage = left;
        if (right != -1)
        {
            this.lastVisiblePage = right;
        }
        this.firstVisiblePage = left;
        this.secondVisiblePage = right;
        this.UpdateExtent(currentRowHeight, scrollY, totalWidth, true, 2);
    }

    /// <summary>
    /// Horizontal slicing for a two-page row. It writes source x and width for each page, plus
    /// leftDestX, which also anchors the right page at gap + leftDestX + leftWidth. scrollX is
    /// clamped to totalWidth minus the viewport width. With cover set and left at 0, the row holds
    /// only the cover and is handled like a single page; otherwise the cases match the inline code
    /// in ComputeFacingRegions.
    /// </summary>
    private void ComputeCoverHorizontal(ref bool rightVisible, ref bool leftVisible, ref int leftSourceX, ref int rightSourceX, ref int leftWidth, ref int rightWidth, int gap, int left, int right, ref int scrollX, ref int leftDestX, bool cover, int totalWidth)
    {
        int border = this.margin;
        int leftEnd = this.pageWidths[left] + border;
        int rightStart = leftEnd + gap;
        int viewRight = this.viewport.Width + scrollX;
        int maxX = totalWidth - this.viewport.Width;
        if (maxX < 0)
        {
            maxX = 0;
        }
        if (scrollX > maxX)
        {
            scrollX = maxX;
        }
        // Cover row: the right page is hidden. If the row fits, the cover alone is centred in the
        // viewport; otherwise it is sliced against the margin as in single-page mode.
        if (cover && left == 0)
        {
            rightVisible = false;
            if (totalWidth < this.viewport.Width)
            {
                leftSourceX = 0;
                leftWidth = this.pageWidths[0];
                leftDestX = (this.viewport.Width - this.pageWidths[0]) / 2;
            }
            else if (scrollX <= border)
            {
                leftSourceX = 0;
                leftWidth = viewRight - border;
                if (leftWidth > this.pageWidths[0])
                {
                    leftWidth = this.pageWidths[0];
                }
                leftDestX = this.margin - scrollX;
            }
            else
            {
                leftSourceX = scrollX - border;
                leftWidth = this.pageWidths[0] - leftSourceX;
                if (leftWidth > this.viewport.Width)
                {
                    leftWidth = this.viewport.Width;
                }
                leftDestX = 0;
            }
        }
        else if (totalWidth < this.viewport.Width)
        {
            leftSourceX = 0;
            leftWidth = this.pageWidths[left];
            if (right != -1)
            {
                rightSourceX = 0;
                rightWidth = this.pageWidths[right];
            }
            leftDestX = (this.viewport.Width - totalWidth) / 2 + this.margin;
        }
        else if (viewRight <= rightStart)
        {
            // The right page lies entirely off to the right, so it is hidden and only the left
            // page is sliced.
            rightVisible = false;
            int x = scrollX;
            if (x <= border)
            {
                leftSourceX = 0;
                leftWidth = viewRight - border;
                if (leftWidth > this.pageWidths[left])
                {
                    leftWidth = this.pageWidths[left];
                }
                leftDestX = this.margin - scrollX;
            }
            else
            {
                leftSourceX = x - this.margin;
                leftWidth = this.pageWidths[left] - leftSourceX;
                leftDestX = 0;
                if (leftWidth > this.viewport.Width)
                {
                    leftWidth = this.viewport.Width;
                }
            }
        }
        else
        {
            int x = scrollX;
            if (x > leftEnd && right != -1)
            {
                // The left page is scrolled past, so leftDestX only positions the right page.
                leftWidth = 0;
                if (x > this.pageWidths[right] + rightStart)
                {
                    rightVisible = false;
                    rightWidth = 0;
                    leftDestX = this.viewport.Width;
                }
                else if (x <= rightStart)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    leftDestX = leftEnd - scrollX;
                    if (rightWidth > this.pageWidths[right])
                    {
                        rightWidth = this.pageWidths[right];
                    }
                }
                else
                {
                    rightSourceX = x - rightStart;
                    rightWidth = this.pageWidths[right] - rightSourceX;
                    leftDestX = -gap;
                    if (rightWidth > this.viewport.Width)
                    {
                        rightWidth = this.viewport.Width;
                    }
                }
            }
            else if (x > border)
            {
                leftSourceX = x - border;
                leftWidth = this.pageWidths[left] - leftSourceX;
                if (right != -1)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    if (rightWidth > this.pageWidths[right])
                    {
                        rightWidth = this.pageWidths[right];
                    }
                }
                leftDestX = 0;
            }
            else
            {
                // Reached only with viewRight past rightStart, so the whole left page is on screen
                // and needs no cap.
                leftDestX = this.margin - x;
                leftSourceX = 0;
                leftWidth = this.pageWidths[left];
                if (right != -1)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    if (rightWidth > this.pageWidths[right])
                    {
                        rightWidth = this.pageWidths[right];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Variant of the horizontal slicing that right-aligns each left page against the inner edge of
    /// the left column. leftStart is leftColumnWidth minus the page width, so narrower left pages
    /// keep their right edge next to the gap, and the right page starts at the same x in every row.
    /// Example: leftColumnWidth 610 and a 500-pixel left page give leftStart 110, leftEnd 610 and a
    /// right page at 610 + columnGap. A cover page is centred in totalWidth instead.
    /// </summary>
    private void ComputeAlignedHorizontal(ref bool rightVisible, ref bool leftVisible, ref int leftSourceX, ref int rightSourceX, ref int leftWidth, ref int rightWidth, int left, int right, ref int scrollX, ref int leftDestX, bool cover, int totalWidth)
    {
        int leftStart = this.leftColumnWidth - this.pageWidths[left];
        leftDestX = leftStart;
        int leftEnd = this.pageWidths[left] + leftStart;
        int rightStart = this.columnGap + leftEnd;
        int viewRight = this.viewport.Width + scrollX;
        int maxX = totalWidth - this.viewport.Width;
        if (maxX < 0)
        {
            maxX = 0;
        }
        if (scrollX > maxX)
        {
            scrollX = maxX;
        }
        // Cover row: the page is centred within the row, then either centred in the viewport when
        // the row fits, sliced when the view overlaps it, or hidden with leftDestX at the viewport
        // width. The returns stop the hidden-page lines below from overwriting a slice once it is
        // set.
        if (cover && left == 0)
        {
            rightVisible = false;
            int centered = (totalWidth - this.pageWidths[0]) / 2;
            leftDestX = centered;
            leftStart = centered;
            leftEnd = this.pageWidths[0] + centered;
            if (totalWidth < this.viewport.Width)
            {
                leftSourceX = 0;
                leftWidth = this.pageWidths[0];
                leftDestX = (this.viewport.Width - this.pageWidths[0]) / 2;
            }
            else
            {
                if (viewRight > leftDestX)
                {
                    int x = scrollX;
                    if (x <= leftEnd)
                    {
                        if (x <= leftStart)
                        {
                            leftSourceX = 0;
                            leftWidth = viewRight - leftStart;
                            if (leftWidth > this.pageWidths[0])
                            {
                                leftWidth = this.pageWidths[0];
                            }
                            leftDestX -= scrollX;
                            return;
                        }
                        leftSourceX = x - leftStart;
                        leftWidth = this.pageWidths[0] - leftSourceX;
                        if (leftWidth > this.viewport.Width)
                        {
                            leftWidth = this.viewport.Width;
                        }
                        leftDestX = 0;
                        return;
                    }
                }
                leftVisible = false;
                leftWidth = 0;
                leftDestX = this.viewport.Width;
            }
        }
        else if (totalWidth < this.viewport.Width)
        {
            leftSourceX = 0;
            leftWidth = this.pageWidths[left];
            if (right != -1)
            {
                rightSourceX = 0;
                rightWidth = this.pageWidths[right];
            }
            // Centres the row in the viewport and keeps the same right-alignment offset inside the
            // left column.
            int offset = (this.viewport.Width - totalWidth) / 2;
            leftDestX = offset - this.pageWidths[left] + this.leftColumnWidth;
        }
        else if (viewRight <= rightStart)
        {
            rightVisible = false;
            int x = scrollX;
            // The left page shows only while scrollX has not passed its right edge and the view
            // still reaches its left edge.
            if (x <= leftEnd && viewRight > leftDestX)
            {
                if (x <= leftStart)
                {
                    leftSourceX = 0;
                    leftWidth = viewRight - leftStart;
                    if (leftWidth > this.pageWidths[left])
                    {
                        leftWidth = this.pageWidths[left];
                    }
                    leftDestX -= scrollX;
                }
                else
                {
                    leftSourceX = x - leftStart;
                    leftWidth = this.pageWidths[left] - leftSourceX;
                    leftDestX = 0;
                    if (leftWidth > this.viewport.Width)
                    {
                        leftWidth = this.viewport.Width;
                    }
                }
            }
            else
            {
                leftVisible = false;
                leftDestX = this.viewport.Width;
            }
        }
        else
        {
            int x = scrollX;
            if (x > leftEnd && right != -1)
            {
                leftWidth = 0;
                if (x > this.pageWidths[right] + rightStart)
                {
                    rightVisible = false;
                    rightWidth = 0;
                    leftDestX = this.viewport.Width;
                }
                else if (x <= rightStart)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    leftDestX = leftEnd - scrollX;
                    if (rightWidth > this.pageWidths[right])
                    {
                        rightWidth = this.pageWidths[right];
                    }
                }
                else
                {
                    rightSourceX = x - rightStart;
                    rightWidth = this.pageWidths[right] - rightSourceX;
                    leftDestX = -this.columnGap;
                    if (rightWidth > this.viewport.Width)
                    {
                        rightWidth = this.viewport.Width;
                    }
                }
            }
            else if (x > leftStart)
            {
                // The test is against leftStart rather than the margin, because the aligned page
                // can start further in.
                leftSourceX = x - leftStart;
                leftWidth = this.pageWidths[left] - leftSourceX;
                if (right != -1)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    if (rightWidth > this.pageWidths[right])
                    {
                        rightWidth = this.pageWidths[right];
                    }
                }
                leftDestX = 0;
            }
            else
            {
                // leftDestX still holds leftStart here, so the page is drawn at leftStart - x.
                leftDestX -= x;
                leftSourceX = 0;
                leftWidth = this.pageWidths[left];
                if (right != -1)
                {
                    rightSourceX = 0;
                    rightWidth = viewRight - rightStart;
                    if (rightWidth > this.pageWidths[right])
                    {
                        rightWidth = this.pageWidths[right];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Vertical slicing for a two-page row in which each page is centred vertically within the row
    /// height, which is the taller page plus pageSpacing. offset is how far scrollY lies below the
    /// row's top. For each page it works out the source row, height and destination y, and
    /// bottomGap receives how much of the row shows below the left page. Example: heights 1000 and
    /// 800 with spacing 10 make a 1010-pixel row, with the taller page's top at 5 and the shorter's
    /// at 105.
    /// </summary>
    private void ComputeVertical(ref bool rightVisible, ref bool leftVisible, ref int leftSourceY, ref int rightSourceY, ref int leftHeight, ref int rightHeight, int spacing, int left, int right, int scrollY, int viewHeight, ref int leftDestY, ref int rightDestY, ref int bottomGap)
    {
        int offset = scrollY - this.pageOffsets[left];
        int viewBottom = offset + viewHeight;
        int currentRowHeight;
        // A right index at or beyond the page count is treated like a missing right page.
        if (right != -1 && right < this.pageCount)
        {
            currentRowHeight = System.Math.Max(this.pageHeights[left], this.pageHeights[right]) + this.pageSpacing;
        }
        else
        {
            currentRowHeight = this.pageHeights[left] + this.pageSpacing;
        }
        // When the whole canvas is shorter than the viewport and this is the first row, both pages
        // are drawn whole, with the canvas centred vertically and each page centred in the row.
        if (this.totalHeight < this.viewport.Height && left == 0)
        {
            rightHeight = 0;
            if (right != -1 && right < this.pageCount)
            {
                rightSourceY = 0;
                rightHeight = this.pageHeights[right];
                int top = (this.viewport.Height - this.totalHeight) / 2;
                rightDestY = (currentRowHeight - this.pageHeights[right]) / 2 + top;
            }
            leftSourceY = 0;
            leftHeight = this.pageHeights[0];
            int leftTop = (this.viewport.Height - this.totalHeight) / 2;
            leftDestY = (currentRowHeight - this.pageHeights[0]) / 2 + leftTop;
            bottomGap = (currentRowHeight - this.pageHeights[0]) / 2;
        }
        else
        {
            if (right != -1 && right < this.pageCount)
            {
                int rightTop = (currentRowHeight - this.pageHeights[right]) / 2;
                rightDestY = rightTop;
                // The right page is visible when its top lies above the view bottom and the offset
                // has not passed its bottom.
                if (rightTop < viewBottom && offset <= this.pageHeights[right] + rightTop)
                {
                    // The offset is still above the page top, so the page is drawn from row 0,
                    // shifted down by the rest of the space above it.
                    if (offset < rightTop)
                    {
                        rightSourceY = 0;
                        rightHeight = viewBottom - rightDestY;
                        rightDestY -= offset;
                        if (rightHeight > this.pageHeights[right])
                        {
                            rightHeight = this.pageHeights[right];
                        }
                    }
                    else
                    {
                        rightSourceY = offset - rightTop;
                        rightHeight = this.pageHeights[right] - rightSourceY;
                        rightDestY = 0;
                        if (rightHeight > viewHeight)
                        {
                            rightHeight = viewHeight;
                        }
                    }
                }
                else
                {
                    rightVisible = false;
                    rightHeight = 0;
                    // For a hidden right page, rightDestY marks where the row ends on screen,
                    // capped at the view height.
                    rightDestY = currentRowHeight - offset;
                    if (rightDestY > viewHeight)
                    {
                        rightDestY = viewHeight;
                    }
                }
            }
            int pageTop = (currentRowHeight - this.pageHeights[left]) / 2;
            leftDestY = pageTop;
            // The left page has four cases: its top is below the view, the view has scrolled past
            // its bottom, the view starts above it, or the view starts inside it.
            if (pageTop >= viewBottom)
            {
                leftVisible = false;
                leftHeight = 0;
                leftDestY = viewHeight;
                bottomGap = 0;
            }
            else if (offset > this.pageHeights[left] + pageTop)
            {
                leftVisible = false;
                leftHeight = 0;
                leftDestY = 0;
                // Only the rest of the row below the page shows, and that amount is reported as
                // bottomGap.
                bottomGap = currentRowHeight - offset;
                if (bottomGap > viewHeight)
                {
                    bottomGap = viewHeight;
                }
            }
            else if (offset < pageTop)
            {
                leftSourceY = 0;
                leftHeight = viewBottom - leftDestY;
                bottomGap = 0;
                if (leftHeight > this.pageHeights[left])
                {
                    leftHeight = this.pageHeights[left];
                    // The whole page fits, so bottomGap is the row space left below it.
                    bottomGap = currentRowHeight - leftDestY - this.pageHeights[left];
                }
                leftDestY -= offset;
            }
            else
            {
                leftSourceY = offset - pageTop;
                leftHeight = this.pageHeights[left] - leftSourceY;
                bottomGap = currentRowHeight - leftDestY - this.pageHeights[left];
                leftDestY = 0;
                if (leftHeight > viewHeight)
                {
                    leftHeight = viewHeight;
                    // The page fills the view, so no gap shows below it.
                    bottomGap = 0;
                }
            }
        }
    }

    /// <summary>
    /// Finds the row under y for the cover layout, whose rows are page 0 alone, then (1,2), (3,4)
    /// and so on. The loop tests the offset of the first page of each following row (pages 1, 3, 5
    /// and so on), and the first one below y ends the search. If none is below y, y is in the last
    /// row: a lone left page for an even count, or the final pair for an odd count. Example: five
    /// pages of height 100 with spacing 10 have offsets 0, 110, 110, 220 and 220, so y 150 gives
    /// pages 1 and 2 and y 300 gives pages 3 and 4.
    /// </summary>
    private void FindCoverRowPages(ref bool firstVisible, ref bool secondVisible, ref int first, ref int second, int y)
    {
        first = -1;
        second = -1;
        firstVisible = true;
        secondVisible = true;
        int count = this.pageCount;
        if (count == 1)
        {
            first = 0;
            secondVisible = false;
        }
        else
        {
            for (int index = 0; index <= count - 2; index += 2)
            {
                if (y < this.pageOffsets[index + 1])
                {
                    // A y before page 1's offset means the cover row, which has no right page.
                    if (index == 0)
                    {
                        first = 0;
                        second = -1;
                        secondVisible = false;
                    }
                    else
                    {
                        first = index - 1;
                        second = index;
                    }
                    break;
                }
            }
        }
        if (first == -1)
        {
            count = this.pageCount;
            if (count % 2 == 0)
            {
                first = count - 1;
                secondVisible = false;
            }
            else
            {
                first = count - 2;
                second = this.pageCount - 1;
            }
        }
        // A false secondVisible always leaves second at -1, so callers can test either value.
        if (!secondVisible)
        {
            second = -1;
        }
    }

    /// <summary>
    /// Finds the row under y for the facing layout, whose rows are (0,1), (2,3) and so on. Counts
    /// of one and two skip the search; otherwise each row ends at the offset of the row after it
    /// (pages 2, 4 and so on). Falling out of the loop means the last row: a lone page for an odd
    /// count, or else the final pair. Example: five pages with offsets 0, 0, 110, 110 and 220 put y
    /// 150 on pages 2 and 3 and y 250 on page 4 alone.
    /// </summary>
    private void FindFacingRowPages(ref bool firstVisible, ref bool secondVisible, ref int first, ref int second, int y)
    {
        first = -1;
        second = -1;
        firstVisible = true;
        secondVisible = true;
        int count = this.pageCount;
        if (count == 1)
        {
            first = 0;
            secondVisible = false;
        }
        else if (count == 2)
        {
            // Two pages always form one row, whatever the value of y.
            first = 0;
            second = 1;
        }
        else
        {
            for (int index = 0; index <= count - 3; index += 2)
            {
                if (y < this.pageOffsets[index + 2])
                {
                    first = index;
                    second = index + 1;
                    break;
                }
            }
        }
        if (first == -1)
        {
            count = this.pageCount;
            if (count % 2 == 1)
            {
                first = count - 1;
                secondVisible = false;
            }
            else
            {
                first = count - 2;
                second = this.pageCount - 1;
            }
        }
        if (!secondVisible)
        {
            second = -1;
        }
    }
}

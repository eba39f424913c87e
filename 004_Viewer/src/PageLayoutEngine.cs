/*
 * Lays out a document's pages for a scrolling viewer and works out which parts of them the
 * viewport shows. Layout methods scale each page's original size by a zoom factor into pageWidths
 * and pageHeights, then stack pages into pageOffsets in one of three arrangements: one column, two
 * columns, or two columns with page 0 alone as a cover. The section builders take a scroll
 * position, find the page or the row of two pages that holds it, clamp the scroll values, and
 * refill sections with one PageSection per visible page, giving its source point, destination
 * point, size and scale. All of these share the parallel per-page arrays, so a layout must run
 * before sections are built from it. Navigation methods clamp a page index and scroll to a point
 * just above and to the left of that page.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ceTe.BelleTor.Viewer;

internal partial class PageLayoutEngine
{
	/// <summary>
	/// Backing delegate for ViewChanged; the event's add and remove accessors combine into it and
	/// remove from it, and OnViewChanged invokes it.
	/// </summary>
	private ViewChangedHandler viewChanged;

	/// <summary>
	/// Zoom multiplier that FitZoomToWidth lowers in steps of 0.001.
	/// </summary>
	internal float ZoomFactor;

	internal ViewChangedEventArgs LastViewChange;

	/// <summary>
	/// Set by MarkRenderTime to DateTime.Now ticks, which are 100-nanosecond units of local time,
	/// and returned by LastRenderTicks.
	/// </summary>
	private long renderTicks;

	/// <summary>
	/// Holds the PageSection entries for the current scroll position; each section builder here
	/// clears it and then adds at most one entry per visible page, so at most two.
	/// </summary>
	private ArrayList sections;

	/// <summary>
	/// Page widths after scaling, indexed by page and truncated toward zero by the int cast in the
	/// layout methods.
	/// </summary>
	private int[] pageWidths;

	private int[] pageHeights;

	/// <summary>
	/// Unscaled page sizes; layouts multiply these by the zoom factor, and the section builders
	/// divide the scaled width by the original width to get each section's scale.
	/// </summary>
	private int[] originalWidths;

	private int[] originalHeights;

	/// <summary>
	/// Height of the whole stacked layout: the last row's offset plus its tallest page plus one
	/// pageSpacing.
	/// </summary>
	private int totalHeight;

	/// <summary>
	/// Number of pages; every per-page array is indexed from 0 to pageCount - 1.
	/// </summary>
	private int pageCount;

	/// <summary>
	/// Widest left-hand page, plus one margin once layout ends; in the cover layout it starts at
	/// half of the cover's width less the column gap.
	/// </summary>
	private int leftColumnWidth;

	private int rightColumnWidth;

	private int rowCount;

	/// <summary>
	/// Page recorded by GoToPage when select is true, and always by GoToFirstPage and GoToLastPage.
	/// </summary>
	private int selectedPage;

	/// <summary>
	/// Top y of each page in layout coordinates; both pages of a two-page row get the same value,
	/// so either page's offset gives the row's top.
	/// </summary>
	private int[] pageOffsets;

	/// <summary>
	/// Set only by the single-column layout: the widest scaled page plus a margin on each side.
	/// </summary>
	private int totalWidth;

	private int extentWidth;

	private int extentHeight;

	/// <summary>
	/// Vertical space added below each row; the single-page builder also uses half of it as the gap
	/// above a page.
	/// </summary>
	private int pageSpacing;

	/// <summary>
	/// Horizontal gap between the two pages of a row.
	/// </summary>
	private int columnSpacing;

	private RenderWorker renderWorker;

	private RangeEventArgs eventArgs;

	private PdfDocument document;

	private ViewerSettings settings;

	/// <summary>
	/// The visible area; its Width and Height bound every span computed for a section.
	/// </summary>
	private Rectangle viewport;

	/// <summary>
	/// Index of the page that holds the scroll position, or the left page of the visible row; every
	/// section builder overwrites it.
	/// </summary>
	private int currentPage;

	/// <summary>
	/// Right-hand page of the visible row, or -1 when the row shows one page.
	/// </summary>
	private int secondPage;

	/// <summary>
	/// Highest page index shown by the last section build: the partner when there is one, otherwise
	/// the current page.
	/// </summary>
	private int lastVisiblePage;

	private int anchorPage;

	/// <summary>
	/// How far the scroll position lies into the current page, as a fraction of its height; 200
	/// pixels into an 800-pixel page gives 0.25.
	/// </summary>
	private float scrollFraction;

	private float anchorFraction;

	/// <summary>
	/// Horizontal space kept to the left of the first page and to the right of the last page in a
	/// row.
	/// </summary>
	private int margin;

	private int verticalMargin;

	private bool isLayoutDirty;

	private int horizontalScroll;

	private int verticalScroll;

	private float displayScale;

	private Zoom zoom;

	private Orientation orientation;

	private PageDisplayMode pageDisplayMode;

	internal event ViewChangedHandler ViewChanged
	{
		// Synchronized locks the instance around add and remove, so concurrent subscriptions do
		// not lose each other's delegates.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.viewChanged = (ViewChangedHandler)Delegate.Combine(this.viewChanged, value);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.viewChanged = (ViewChangedHandler)Delegate.Remove(this.viewChanged, value);
		}
	}

	/// <summary>
	/// Raises ViewChanged with the given sender and arguments, and does nothing when no handler is
	/// subscribed.
	/// </summary>
	protected void OnViewChanged(object sender, RangeEventArgs e)
	{
		// The delegate is copied to a local first, so a handler removed on another thread between
		// the null check and the call cannot leave a null to invoke.
		ViewChangedHandler handler = this.viewChanged;
		if (handler != null)
		{
			handler(sender, e);
		}
	}

	internal long LastRenderTicks
	{
		get
		{
			return this.renderTicks;
		}
	}

	/// <summary>
	/// Returns the live array rather than a copy, so a caller that writes into it changes the
	/// layout that the section builders read.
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

	/// <summary>
	/// Returns the live list, which the next section build clears and refills.
	/// </summary>
	internal ArrayList Sections
	{
		get
		{
			return this.sections;
		}
	}

	internal int[] PageOffsets
	{
		get
		{
			return this.pageOffsets;
		}
	}

	/// <summary>
	/// The setter stores any value without clamping; the next section build overwrites it.
	/// </summary>
	internal int CurrentPage
	{
		get
		{
			return this.currentPage;
		}
		set
		{
			this.currentPage = value;
		}
	}

	internal float ScrollFraction
	{
		get
		{
			return this.scrollFraction;
		}
	}

	internal float DisplayScale
	{
		get
		{
			return this.displayScale;
		}
		set
		{
			this.displayScale = value;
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

	internal Zoom Zoom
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

	internal Orientation Orientation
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

	internal PageDisplayMode PageDisplayMode
	{
		get
		{
			return this.pageDisplayMode;
		}
		set
		{
			this.pageDisplayMode = value;
		}
	}

	/// <summary>
	/// Forwards to the UpdateLayout overload that takes a float; ApplyZoomMode below forwards to
	/// the one that takes a Zoom.
	/// </summary>
	internal void ApplyZoomFactor(float factor)
	{
		this.UpdateLayout(factor);
	}

	internal void ApplyZoomMode(Zoom zoomMode)
	{
		this.UpdateLayout(zoomMode);
	}

	internal void MarkRenderTime()
	{
		this.renderTicks = DateTime.Now.Ticks;
	}

	/// <summary>
	/// The U1 attribute only sets the bool's interop size to one byte; all three arguments are
	/// passed on unchanged.
	/// </summary>
	internal void ScrollTo(int x, int y, [MarshalAs(UnmanagedType.U1)] bool notify)
	{
		this.SetScrollPosition(x, y, notify);
	}

	/// <summary>
	/// Builds a scroll target just above and to the left of a page: 2 pixels above its top, and 4
	/// pixels to the left for the first page of a row or 1 pixel for the second. A partner of -1
	/// means the page sits alone, and the lower index of a pair counts as first.
	/// </summary>
	internal Point GetPageAnchor(int page)
	{
		int partner = this.GetRowPartner(page);
		bool isFirstInRow = partner == -1 || page < partner;
		Point location = this.GetPageLocation(page);
		Point anchor;
		if (isFirstInRow)
		{
			anchor = new Point(location.X - 4, location.Y - 2);
		}
		else
		{
			anchor = new Point(location.X - 1, location.Y - 2);
		}
		return anchor;
	}

	/// <summary>
	/// Lowers ZoomFactor by 0.001 at a time until the scaled page width no longer exceeds the
	/// available width; a factor that already fits is left alone and is never raised. With a factor
	/// of 1.0, a 600-pixel page and 540 pixels available, about 100 steps bring it near 0.9, apart
	/// from float rounding.
	/// </summary>
	internal void FitZoomToWidth(int pageWidth, int availableWidth)
	{
		float width = pageWidth;
		double limit = (float)availableWidth;
		while ((double)this.ZoomFactor * (double)width > limit)
		{
			this.ZoomFactor -= 0.001f;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal bool IsFirstInRow(int page)
	{
		int partner = this.GetRowPartner(page);
		return partner == -1 || page < partner;
	}

	/// <summary>
	/// Clamps page to the range 0 through pageCount - 1 before scrolling, so 12 in a ten-page
	/// document goes to page 9. The scroll is made without notification, and selectedPage changes
	/// only when select is true.
	/// </summary>
	internal void GoToPage(int page, [MarshalAs(UnmanagedType.U1)] bool select)
	{
		page = (page >= 0) ? page : 0;
		int lastPage = this.pageCount - 1;
		page = (page <= lastPage) ? page : lastPage;
		Point anchor = this.GetPageAnchor(page);
		this.SetScrollPosition(anchor.X, anchor.Y, false);
		if (select)
		{
			this.selectedPage = page;
		}
	}

	/// <summary>
	/// Always selects the page it scrolls to, unlike GoToPage.
	/// </summary>
	internal void GoToLastPage()
	{
		int lastPage = this.pageCount - 1;
		// The second clamp changes page only when there are no pages, and then makes it -1.
		int page = (lastPage >= 0) ? lastPage : 0;
		page = (page <= lastPage) ? page : lastPage;
		Point anchor = this.GetPageAnchor(page);
		this.SetScrollPosition(anchor.X, anchor.Y, false);
		this.selectedPage = page;
	}

	internal void GoToFirstPage()
	{
		// Targets page 0, or -1 when there are no pages.
		int lastPage = this.pageCount - 1;
		int page = (0 <= lastPage) ? 0 : lastPage;
		Point anchor = this.GetPageAnchor(page);
		this.SetScrollPosition(anchor.X, anchor.Y, false);
		this.selectedPage = page;
	}

	/// <summary>
	/// Returns the y just below a page's row, including the spacing. For a pair the taller page
	/// counts: offset 1000, heights 800 and 820 and spacing 10 give 1830. Both pages of a pair
	/// share an offset, so either index gives the same result.
	/// </summary>
	internal int GetPageBottom(int page)
	{
		int partner = this.GetRowPartner(page);
		if (partner == -1)
		{
			return this.pageHeights[page] + this.pageOffsets[page] + this.pageSpacing;
		}
		return Math.Max(this.pageHeights[page], this.pageHeights[partner]) + this.pageOffsets[page] + this.pageSpacing;
	}

	/// <summary>
	/// Stacks pages from top to bottom and asks GetZoomFactor for a factor per page, so pages can
	/// scale differently. Each offset is the previous page's offset plus its height plus
	/// pageSpacing: heights 800 and 600 with spacing 10 give offsets 0 and 810 and a total height
	/// of 1420. Index 0 is written before the loop, so at least one page is expected.
	/// </summary>
	private void LayoutSingleColumn(Zoom zoomMode)
	{
		float factor = this.GetZoomFactor(0, zoomMode);
		this.pageWidths[0] = (int)((float)this.originalWidths[0] * (double)factor);
		this.pageHeights[0] = (int)((float)this.originalHeights[0] * (double)factor);
		this.pageOffsets[0] = 0;
		this.totalWidth = this.pageWidths[0] + this.margin * 2;
		for (int page = 1; page < this.pageCount; page++)
		{
			factor = this.GetZoomFactor(page, zoomMode);
			this.pageWidths[page] = (int)((float)this.originalWidths[page] * (double)factor);
			this.pageHeights[page] = (int)((float)this.originalHeights[page] * (double)factor);
			this.totalWidth = Math.Max(this.totalWidth, this.pageWidths[page] + this.margin * 2);
			int previous = page - 1;
			this.pageOffsets[page] = this.pageHeights[previous] + this.pageOffsets[previous] + this.pageSpacing;
		}
		int lastPage = this.pageCount - 1;
		this.totalHeight = this.pageOffsets[lastPage] + this.pageHeights[lastPage] + this.pageSpacing;
	}

	/// <summary>
	/// Stacks pages the same way as the Zoom overload but uses one factor for every page; 612 × 1.5
	/// gives 918, and 595 × 1.333 gives 793 after truncation.
	/// </summary>
	private void LayoutSingleColumn(float factor)
	{
		this.pageWidths[0] = (int)((float)this.originalWidths[0] * (double)factor);
		this.pageHeights[0] = (int)((float)this.originalHeights[0] * (double)factor);
		this.pageOffsets[0] = 0;
		this.totalWidth = this.pageWidths[0] + this.margin * 2;
		for (int page = 1; page < this.pageCount; page++)
		{
			this.pageWidths[page] = (int)((float)this.originalWidths[page] * (double)factor);
			this.pageHeights[page] = (int)((float)this.originalHeights[page] * (double)factor);
			this.totalWidth = Math.Max(this.totalWidth, this.pageWidths[page] + this.margin * 2);
			int previous = page - 1;
			this.pageOffsets[page] = this.pageHeights[previous] + this.pageOffsets[previous] + this.pageSpacing;
		}
		int lastPage = this.pageCount - 1;
		this.totalHeight = this.pageOffsets[lastPage] + this.pageHeights[lastPage] + this.pageSpacing;
	}

	/// <summary>
	/// Places pages in pairs, even index on the left and odd index on the right, with both pages of
	/// a pair on the row's offset. Each row starts below the taller page of the previous pair, and
	/// an odd last page sits alone in the left column. For example, spacing 10 and heights 800,
	/// 800, 600 and 700 give offsets 0, 0, 810 and 810 and a total height of 700 + 810 + 10 = 1520.
	/// </summary>
	private void LayoutTwoColumn(float factor)
	{
		this.pageWidths[0] = (int)((float)this.originalWidths[0] * (double)factor);
		this.pageHeights[0] = (int)((float)this.originalHeights[0] * (double)factor);
		this.pageOffsets[0] = 0;
		this.leftColumnWidth = this.pageWidths[0];
		if (this.pageCount > 1)
		{
			this.pageWidths[1] = (int)((float)this.originalWidths[1] * (double)factor);
			this.pageHeights[1] = (int)((float)this.originalHeights[1] * (double)factor);
			this.pageOffsets[1] = 0;
			this.rightColumnWidth = this.pageWidths[1];
		}
		// The pair loop starts at the third page and needs a whole pair, so with three pages it is
		// skipped and page 2 is handled below as the odd last page.
		if (3 < this.pageCount)
		{
			int page = 2;
			do
			{
				this.pageWidths[page + 1] = (int)((float)this.originalWidths[page + 1] * (double)factor);
				this.pageHeights[page + 1] = (int)((float)this.originalHeights[page + 1] * (double)factor);
				this.pageWidths[page] = (int)((float)this.originalWidths[page] * (double)factor);
				this.pageHeights[page] = (int)((float)this.originalHeights[page] * (double)factor);
				this.leftColumnWidth = Math.Max(this.leftColumnWidth, this.pageWidths[page]);
				this.rightColumnWidth = Math.Max(this.rightColumnWidth, this.pageWidths[page + 1]);
				int previous = page - 1;
				// previous - 1 and previous are the two pages of the row above, so this row starts
				// below the taller of them.
				this.pageOffsets[page] = Math.Max(this.pageHeights[previous - 1], this.pageHeights[previous]) + this.pageOffsets[previous] + this.pageSpacing;
				this.pageOffsets[page + 1] = this.pageOffsets[page];
				page += 2;
			}
			while (page + 1 < this.pageCount);
		}
		int count = this.pageCount;
		if (count % 2 == 1)
		{
			// A single page has no row above it to measure from, so for one page only the total
			// height below is computed.
			if (count > 1)
			{
				int last = count - 1;
				this.pageWidths[last] = (int)((float)this.originalWidths[last] * (double)factor);
				this.pageHeights[last] = (int)((float)this.originalHeights[last] * (double)factor);
				this.leftColumnWidth = Math.Max(this.leftColumnWidth, this.pageWidths[last]);
				this.pageOffsets[last] = Math.Max(this.pageHeights[count - 3], this.pageHeights[count - 2]) + this.pageOffsets[count - 2] + this.pageSpacing;
			}
			int lastPage = this.pageCount - 1;
			this.totalHeight = this.pageOffsets[lastPage] + this.pageHeights[lastPage] + this.pageSpacing;
		}
		else
		{
			// Even counts end on a full pair, so the taller page of that pair sets the total
			// height.
			this.totalHeight = Math.Max(this.pageHeights[count - 1], this.pageHeights[count - 2]) + this.pageOffsets[this.pageCount - 1] + this.pageSpacing;
		}
		// Margins are added once, after every page has been measured, so the maxima compare bare
		// page widths.
		this.leftColumnWidth += this.margin;
		this.rightColumnWidth += this.margin;
	}

	/// <summary>
	/// Puts page 0 alone on the first row, then pairs pages with the odd index on the left and the
	/// even index on the right: (1,2), (3,4) and so on. With four pages of height 800 and spacing
	/// 10, pages 1 and 2 start at 810, page 3 sits alone at 1620, and the total height is 2430.
	/// </summary>
	private void LayoutTwoColumnCover(float factor)
	{
		this.pageWidths[0] = (int)((float)this.originalWidths[0] * (double)factor);
		this.pageHeights[0] = (int)((float)this.originalHeights[0] * (double)factor);
		this.pageOffsets[0] = 0;
		this.totalHeight = this.pageHeights[0] + this.pageSpacing;
		// Each column starts at half the cover's width less the column gap, so the two columns
		// plus the gap span about the cover's width; wider later pages raise them.
		this.leftColumnWidth = (this.pageWidths[0] - this.columnSpacing) / 2;
		this.rightColumnWidth = (this.pageWidths[0] - this.columnSpacing) / 2;
		int page = 2;
		// The loop requires page < pageCount at each step, so with an even count the last page,
		// which has an odd index, is left for the block after the loop.
		if (2 < this.pageCount)
		{
			do
			{
				this.pageWidths[page] = (int)((float)this.originalWidths[page] * (double)factor);
				this.pageHeights[page] = (int)((float)this.originalHeights[page] * (double)factor);
				this.pageWidths[page - 1] = (int)((float)this.originalWidths[page - 1] * (double)factor);
				this.pageHeights[page - 1] = (int)((float)this.originalHeights[page - 1] * (double)factor);
				this.leftColumnWidth = Math.Max(this.leftColumnWidth, this.pageWidths[page - 1]);
				this.rightColumnWidth = Math.Max(this.rightColumnWidth, this.pageWidths[page]);
				// The first pair sits directly below the cover; later pairs start below the taller
				// page of the pair above, whose pages are page - 3 and page - 2.
				if (page == 2)
				{
					this.pageOffsets[1] = this.pageHeights[0] + this.pageSpacing;
				}
				else
				{
					int previousRow = page - 2;
					this.pageOffsets[page - 1] = Math.Max(this.pageHeights[page - 3], this.pageHeights[previousRow]) + this.pageOffsets[previousRow] + this.pageSpacing;
				}
				this.pageOffsets[page] = this.pageOffsets[page - 1];
				page += 2;
			}
			while (page < this.pageCount);
		}
		int count = this.pageCount;
		if (count % 2 == 0 && count > 1)
		{
			int last = count - 1;
			this.pageWidths[last] = (int)((float)this.originalWidths[last] * (double)factor);
			this.pageHeights[last] = (int)((float)this.originalHeights[last] * (double)factor);
			this.leftColumnWidth = Math.Max(this.leftColumnWidth, this.pageWidths[last]);
			if (count == 2)
			{
				this.pageOffsets[1] = this.pageHeights[0] + this.pageSpacing;
			}
			else
			{
				this.pageOffsets[last] = Math.Max(this.pageHeights[count - 3], this.pageHeights[count - 2]) + this.pageOffsets[count - 3] + this.pageSpacing;
			}
		}
		// With one page, totalHeight keeps the cover's value set at the start.
		if (count != 1)
		{
			if (count % 2 == 0)
			{
				int lastPage = count - 1;
				this.totalHeight = this.pageOffsets[lastPage] + this.pageHeights[lastPage] + this.pageSpacing;
			}
			else
			{
				this.totalHeight = Math.Max(this.pageHeights[count - 1], this.pageHeights[count - 2]) + this.pageOffsets[this.pageCount - 1] + this.pageSpacing;
			}
		}
		this.leftColumnWidth += this.margin;
		this.rightColumnWidth += this.margin;
	}

	/// <summary>
	/// Shows one page at a time: it finds the page that holds scrollY, clamps both scroll values to
	/// that page, and builds at most one section. scrollX and scrollY are passed by ref, so the
	/// caller gets the clamped values. page indexes the arrays directly, so at least one page is
	/// needed.
	/// </summary>
	private void ComputeSinglePageSections(ref int scrollX, ref int scrollY)
	{
		int page = this.pageCount - 1;
		if (0 < this.pageCount)
		{
			int index = 0;
			do
			{
				// The first page whose offset is past scrollY ends the search, and the page before
				// it holds scrollY. A scrollY past every offset keeps the last page.
				if (scrollY < this.pageOffsets[index])
				{
					if (index - 1 != -1)
					{
						page = index - 1;
					}
					break;
				}
				index++;
			}
			while (index < this.pageCount);
		}
		// The largest useful scroll puts the page's right margin at the viewport's right edge; a
		// page narrower than the viewport gives 0.
		int maxScrollX = this.margin * 2 - this.viewport.Width + this.pageWidths[page];
		maxScrollX = (maxScrollX >= 0) ? maxScrollX : 0;
		if (scrollX > maxScrollX)
		{
			scrollX = maxScrollX;
		}
		int offsetInPage = scrollY - this.pageOffsets[page];
		this.scrollFraction = (float)((double)(float)offsetInPage / (double)(float)this.pageHeights[page]);
		int rightEdge = this.viewport.Width + scrollX;
		int width = this.pageWidths[page];
		int sourceX;
		int visibleWidth;
		int destX;
		// There are three horizontal cases. If the page with its margins fits, it is centred. If
		// the view starts in the left margin, the page is drawn from its left edge, shifted by the
		// unscrolled margin and cut at the viewport. Otherwise the source skips scrollX - margin
		// pixels. Margin 10, width 1000, viewport 800 and scrollX 5 give a width of 795 at destX
		// 5.
		if (this.margin * 2 + width <= this.viewport.Width)
		{
			sourceX = 0;
			visibleWidth = width;
			destX = (this.viewport.Width - this.pageWidths[page]) / 2;
		}
		else
		{
			if (scrollX <= this.margin)
			{
				sourceX = 0;
				visibleWidth = rightEdge - this.margin;
				visibleWidth = (visibleWidth <= width) ? visibleWidth : width;
				destX = this.margin - scrollX;
			}
			else
			{
				sourceX = scrollX - this.margin;
				visibleWidth = width - sourceX;
				if (visibleWidth > this.viewport.Width)
				{
					visibleWidth = this.viewport.Width;
				}
				destX = 0;
			}
		}
		// The offset inside the page may go no further than the point where the page bottom plus
		// the row spacing sits at the viewport's bottom; when the offset is clamped, scrollY is
		// rewritten to match.
		int maxOffset = this.pageHeights[page] - this.viewport.Height + this.pageSpacing;
		maxOffset = (maxOffset >= 0) ? maxOffset : 0;
		if (offsetInPage > maxOffset)
		{
			offsetInPage = maxOffset;
			scrollY = this.pageOffsets[page] + maxOffset;
		}
		int destY = this.pageSpacing / 2;
		int bottomEdge = this.viewport.Height + offsetInPage;
		int height = this.pageHeights[page];
		int sourceY;
		int visibleHeight;
		// A page shorter than the viewport is centred vertically and scrollY snaps to its top, so
		// vertical scrolling has no effect there.
		if (this.pageSpacing + height <= this.viewport.Height)
		{
			destY = (this.viewport.Height - height) / 2;
			sourceY = 0;
			visibleHeight = height;
			scrollY = this.pageOffsets[page];
		}
		else if (offsetInPage <= destY)
		{
			// The view still starts inside the top gap, so the page is drawn from its top and
			// lowered by the part of the gap that is left.
			sourceY = 0;
			visibleHeight = bottomEdge - destY;
			destY -= offsetInPage;
			if (visibleHeight > height)
			{
				visibleHeight = height;
			}
		}
		else
		{
			// Past the gap, the source skips the scrolled part of the page and drawing starts at
			// the viewport's top.
			sourceY = offsetInPage - destY;
			visibleHeight = height - sourceY;
			destY = 0;
			if (visibleHeight > this.viewport.Height)
			{
				visibleHeight = this.viewport.Height;
			}
		}
		this.sections.Clear();
		// A zero or negative span means no part of the page is on screen, so no section is added.
		if (visibleWidth > 0 && visibleHeight > 0)
		{
			// The scale is the scaled width over the original width; for example, 918 / 612 = 1.5.
			float scale = (float)((double)Convert.ToSingle(this.pageWidths[page]) / Convert.ToSingle(this.originalWidths[page]));
			this.sections.Add(new PageSection(page, new Point(sourceX, sourceY), new Point(destX, destY), new Size(visibleWidth, visibleHeight), scale));
		}
		this.currentPage = page;
		this.lastVisiblePage = page;
		this.secondPage = -1;
		// The values passed on are one page plus spacing for the height, one page plus both
		// margins for the width, and 1 for the column count.
		this.UpdateScrollBounds(this.pageHeights[page] + this.pageSpacing, scrollY, this.pageWidths[page] + this.margin * 2, false, 1);
	}

	/// <summary>
	/// Builds up to two sections for the row that holds scrollY in the plain two-column layout. The
	/// horizontal pass is written inline here with the same cases as ComputeHorizontalSpans minus
	/// its cover branch, and a vertical pass then fills in the row's spans. The first section is
	/// drawn at destX; the second is placed after the first section's drawn width plus
	/// columnSpacing.
	/// </summary>
	private void ComputeTwoColumnSections(ref int scrollX, ref int scrollY)
	{
		int sourceY1 = 0;
		int height1 = 0;
		bool firstVisible = true;
		int page = -1;
		int sourceX2 = 0;
		int sourceY2 = 0;
		int width2 = 0;
		int height2 = 0;
		bool secondVisible = true;
		int partner = -1;
		int destY1 = 0;
		int destY2 = 0;
		int sourceX1 = 0;
		int width1;
		int destX;
		this.FindTwoColumnRow(ref firstVisible, ref secondVisible, ref page, ref partner, scrollY);
		// scrollFraction is measured against the left page only.
		this.scrollFraction = (float)((double)(float)(scrollY - this.pageOffsets[page]) / (double)(float)this.pageHeights[page]);
		int rowWidth;
		int rowHeight;
		if (partner != -1)
		{
			rowWidth = this.pageWidths[partner] + this.pageWidths[page] + this.margin * 2 + this.columnSpacing;
			rowHeight = Math.Max(this.pageHeights[page], this.pageHeights[partner]) + this.pageSpacing;
		}
		else
		{
			// A lone page reserves room for a partner of its own width, so an odd last page keeps
			// the column position of the rows above it.
			rowWidth = (this.pageWidths[page] + this.margin) * 2 + this.columnSpacing;
			rowHeight = this.pageHeights[page] + this.pageSpacing;
		}
		int firstRight = this.pageWidths[page] + this.margin;
		int secondLeft = firstRight + this.columnSpacing;
		int rightEdge = this.viewport.Width + scrollX;
		int maxScrollX = rowWidth - this.viewport.Width;
		maxScrollX = (maxScrollX >= 0) ? maxScrollX : 0;
		if (scrollX > maxScrollX)
		{
			scrollX = maxScrollX;
		}
		// The cases, in order: the whole row fits and is centred; the view ends before the
		// partner's left edge, so only the first page can show; the view starts past the first
		// page, so only the partner can show; or both pages share the view.
		if (rowWidth < this.viewport.Width)
		{
			sourceX1 = 0;
			width1 = this.pageWidths[page];
			if (partner != -1)
			{
				sourceX2 = 0;
				width2 = this.pageWidths[partner];
			}
			destX = (this.viewport.Width - rowWidth) / 2 + this.margin;
		}
		else if (rightEdge <= secondLeft)
		{
			secondVisible = false;
			if (scrollX <= this.margin)
			{
				sourceX1 = 0;
				width1 = rightEdge - this.margin;
				int pageWidth = this.pageWidths[page];
				width1 = (width1 <= pageWidth) ? width1 : pageWidth;
				destX = this.margin - scrollX;
			}
			else
			{
				sourceX1 = scrollX - this.margin;
				width1 = this.pageWidths[page] - sourceX1;
				destX = 0;
				if (width1 > this.viewport.Width)
				{
					width1 = this.viewport.Width;
				}
			}
		}
		else
		{
			// Take margin 10, pages 500 wide and a gap of 20: the first page ends at 510 and the
			// partner begins at 530. With a viewport of 400 and scrollX 520, the first width is 0,
			// the partner shows 390 pixels and destX is -10, so the partner lands at 20 - 10 + 0 =
			// 10, which equals 530 - 520.
			if (scrollX > firstRight && partner != -1)
			{
				width1 = 0;
				int partnerWidth = this.pageWidths[partner];
				if (scrollX > partnerWidth + secondLeft)
				{
					secondVisible = false;
					width2 = 0;
					// The view is past both pages, so nothing is drawn and destX is pushed to the
					// viewport's right edge.
					destX = this.viewport.Width;
				}
				else if (scrollX <= secondLeft)
				{
					sourceX2 = 0;
					width2 = rightEdge - secondLeft;
					destX = firstRight - scrollX;
					if (width2 > partnerWidth)
					{
						width2 = partnerWidth;
					}
				}
				else
				{
					sourceX2 = scrollX - secondLeft;
					width2 = partnerWidth - sourceX2;
					// A negative destX cancels the column gap added where the partner is placed.
					destX = -this.columnSpacing;
					if (width2 > this.viewport.Width)
					{
						width2 = this.viewport.Width;
					}
				}
			}
			else if (scrollX > this.margin)
			{
				sourceX1 = scrollX - this.margin;
				width1 = this.pageWidths[page] - sourceX1;
				if (partner != -1)
				{
					sourceX2 = 0;
					width2 = rightEdge - secondLeft;
					int partnerWidth = this.pageWidths[partner];
					width2 = (width2 <= partnerWidth) ? width2 : partnerWidth;
				}
				destX = 0;
			}
			else
			{
				destX = this.margin - scrollX;
				sourceX1 = 0;
				width1 = this.pageWidths[page];
				if (partner != -1)
				{
					sourceX2 = 0;
					width2 = rightEdge - secondLeft;
					int partnerWidth = this.pageWidths[partner];
					width2 = (width2 <= partnerWidth) ? width2 : partnerWidth;
				}
			}
		}
		// The vertical pass comes next, and its ref results, including the visibility flags, feed
		// the checks below, so this call must come before the sections are built.
		this.ComputeVerticalSpans(ref secondVisible, ref firstVisible, ref sourceY1, ref sourceY2, ref height1, ref height2, this.pageSpacing, page, partner, ref scrollY, ref destY1, ref destY2);
		this.sections.Clear();
		if (firstVisible && width1 > 0 && height1 > 0)
		{
			float scale = (float)((double)Convert.ToSingle(this.pageWidths[page]) / Convert.ToSingle(this.originalWidths[page]));
			this.sections.Add(new PageSection(page, new Point(sourceX1, sourceY1), new Point(destX, destY1), new Size(width1, height1), scale));
		}
		if (secondVisible)
		{
			// The partner follows the first page's drawn width plus the gap; when the first page
			// is cut or hidden, destX was set so that this sum still lands on the partner's true
			// position.
			int secondDestX = this.columnSpacing + destX + width1;
			if (width2 > 0 && height2 > 0)
			{
				float scale2 = (float)((double)Convert.ToSingle(this.pageWidths[partner]) / Convert.ToSingle(this.originalWidths[partner]));
				this.sections.Add(new PageSection(partner, new Point(sourceX2, sourceY2), new Point(secondDestX, destY2), new Size(width2, height2), scale2));
			}
		}
		this.currentPage = page;
		this.secondPage = partner;
		this.lastVisiblePage = page;
		if (partner != -1)
		{
			this.lastVisiblePage = partner;
		}
		// Row height and row width are passed on with a column count of 2 and false, where the
		// cover builder passes true.
		this.UpdateScrollBounds(rowHeight, scrollY, rowWidth, false, 2);
	}

	/// <summary>
	/// Follows the same flow as the two-column builder but for the cover layout, using FindCoverRow
	/// and the shared ComputeHorizontalSpans pass with its cover branch turned on. Row 0 holds only
	/// the cover, so its width is the cover plus both margins.
	/// </summary>
	private void ComputeCoverSections(ref int scrollX, ref int scrollY)
	{
		int sourceX1 = 0;
		int sourceY1 = 0;
		int width1 = 0;
		int height1 = 0;
		bool firstVisible = true;
		int page = -1;
		int sourceX2 = 0;
		int sourceY2 = 0;
		int width2 = 0;
		int height2 = 0;
		bool secondVisible = true;
		int partner = -1;
		int destY1 = 0;
		int destY2 = 0;
		int destX = 0;
		this.FindCoverRow(ref firstVisible, ref secondVisible, ref page, ref partner, scrollY);
		this.scrollFraction = (float)((double)(float)(scrollY - this.pageOffsets[page]) / (double)(float)this.pageHeights[page]);
		int rowWidth;
		int rowHeight;
		if (page == 0)
		{
			rowWidth = this.pageWidths[0] + this.margin * 2;
			rowHeight = this.pageHeights[0] + this.pageSpacing;
		}
		else if (partner != -1)
		{
			rowWidth = this.pageWidths[partner] + this.pageWidths[page] + this.margin * 2 + this.columnSpacing;
			rowHeight = Math.Max(this.pageHeights[page], this.pageHeights[partner]) + this.pageSpacing;
		}
		else
		{
			rowWidth = (this.pageWidths[page] + this.margin) * 2 + this.columnSpacing;
			rowHeight = this.pageHeights[page] + this.pageSpacing;
		}
		this.ComputeHorizontalSpans(ref secondVisible, ref firstVisible, ref sourceX1, ref sourceX2, ref width1, ref width2, this.columnSpacing, page, partner, ref scrollX, ref destX, true, rowWidth);
		this.ComputeVerticalSpans(ref secondVisible, ref firstVisible, ref sourceY1, ref sourceY2, ref height1, ref height2, this.pageSpacing, page, partner, ref scrollY, ref destY1, ref destY2);
		this.sections.Clear();
		if (firstVisible && width1 > 0 && height1 > 0)
		{
			float scale = (float)((double)Convert.ToSingle(this.pageWidths[page]) / Convert.ToSingle(this.originalWidths[page]));
			this.sections.Add(new PageSection(page, new Point(sourceX1, sourceY1), new Point(destX, destY1), new Size(width1, height1), scale));
		}
		if (secondVisible)
		{
			int secondDestX = this.columnSpacing + destX + width1;
			if (width2 > 0 && height2 > 0)
			{
				float scale2 = (float)((double)Convert.ToSingle(this.pageWidths[partner]) / Convert.ToSingle(this.originalWidths[partner]));
				this.sections.Add(new PageSection(partner, new Point(sourceX2, sourceY2), new Point(secondDestX, destY2), new Size(width2, height2), scale2));
			}
		}
		this.lastVisiblePage = page;
		if (partner != -1)
		{
			this.lastVisiblePage = partner;
		}
		this.currentPage = page;
		this.secondPage = partner;
		this.UpdateScrollBounds(rowHeight, scrollY, rowWidth, true, 2);
	}

	/// <summary>
	/// Works out, for one row, which horizontal part of each page is visible and where the first
	/// page is drawn. scrollX is first clamped so the row's right edge cannot pass the viewport's
	/// right edge. Results come back through the ref parameters, and only those the chosen case
	/// touches change; ComputeCoverSections starts them at 0. The partner's destination is not
	/// returned, since the caller places it at destX + width + gap.
	/// </summary>
	private void ComputeHorizontalSpans(ref bool secondVisible, ref bool firstVisible, ref int sourceX, ref int partnerSourceX, ref int width, ref int partnerWidth, int gap, int page, int partner, ref int scrollX, ref int destX, [MarshalAs(UnmanagedType.U1)] bool coverMode, int rowWidth)
	{
		int firstRight = this.pageWidths[page] + this.margin;
		int secondLeft = firstRight + gap;
		int rightEdge = this.viewport.Width + scrollX;
		int maxScrollX = rowWidth - this.viewport.Width;
		maxScrollX = (maxScrollX >= 0) ? maxScrollX : 0;
		if (scrollX > maxScrollX)
		{
			scrollX = maxScrollX;
		}
		// In coverMode, page 0 is the lone cover: it is centred when its row fits and otherwise
		// clipped against the margin like a single page, and the partner is never shown.
		if (coverMode && page == 0)
		{
			secondVisible = false;
			if (rowWidth < this.viewport.Width)
			{
				sourceX = 0;
				width = this.pageWidths[0];
				destX = (this.viewport.Width - this.pageWidths[0]) / 2;
			}
			else
			{
				if (scrollX <= this.margin)
				{
					sourceX = 0;
					width = rightEdge - this.margin;
					if (width > this.pageWidths[0])
					{
						width = this.pageWidths[0];
					}
					destX = this.margin - scrollX;
				}
				else
				{
					sourceX = scrollX - this.margin;
					width = this.pageWidths[0] - sourceX;
					if (width > this.viewport.Width)
					{
						width = this.viewport.Width;
					}
					destX = 0;
				}
			}
		}
		else if (rowWidth < this.viewport.Width)
		{
			sourceX = 0;
			width = this.pageWidths[page];
			if (partner != -1)
			{
				partnerSourceX = 0;
				partnerWidth = this.pageWidths[partner];
			}
			destX = (this.viewport.Width - rowWidth) / 2 + this.margin;
		}
		else if (rightEdge <= secondLeft)
		{
			// The view ends before the partner's left edge, so only the first page is clipped.
			secondVisible = false;
			if (scrollX <= this.margin)
			{
				sourceX = 0;
				width = rightEdge - this.margin;
				if (width > this.pageWidths[page])
				{
					width = this.pageWidths[page];
				}
				destX = this.margin - scrollX;
			}
			else
			{
				sourceX = scrollX - this.margin;
				width = this.pageWidths[page] - sourceX;
				destX = 0;
				if (width > this.viewport.Width)
				{
					width = this.viewport.Width;
				}
			}
		}
		else
		{
			// When scrollX is past the first page's right edge, only the partner is left: it is
			// hidden once the view is past its right edge, drawn from its left edge while the view
			// still starts in the gap, and drawn from scrollX - secondLeft otherwise.
			if (scrollX > firstRight && partner != -1)
			{
				width = 0;
				if (scrollX > this.pageWidths[partner] + secondLeft)
				{
					secondVisible = false;
					partnerWidth = 0;
					destX = this.viewport.Width;
				}
				else if (scrollX <= secondLeft)
				{
					partnerSourceX = 0;
					partnerWidth = rightEdge - secondLeft;
					destX = firstRight - scrollX;
					if (partnerWidth > this.pageWidths[partner])
					{
						partnerWidth = this.pageWidths[partner];
					}
				}
				else
				{
					partnerSourceX = scrollX - secondLeft;
					partnerWidth = this.pageWidths[partner] - partnerSourceX;
					destX = -gap;
					if (partnerWidth > this.viewport.Width)
					{
						partnerWidth = this.viewport.Width;
					}
				}
			}
			else if (scrollX > this.margin)
			{
				sourceX = scrollX - this.margin;
				width = this.pageWidths[page] - sourceX;
				if (partner != -1)
				{
					partnerSourceX = 0;
					partnerWidth = rightEdge - secondLeft;
					if (partnerWidth > this.pageWidths[partner])
					{
						partnerWidth = this.pageWidths[partner];
					}
				}
				destX = 0;
			}
			else
			{
				// The view starts in the left margin, so the whole first page is drawn, shifted
				// right by the unscrolled margin, and the partner is cut at the viewport's right
				// edge.
				destX = this.margin - scrollX;
				sourceX = 0;
				width = this.pageWidths[page];
				if (partner != -1)
				{
					partnerSourceX = 0;
					partnerWidth = rightEdge - secondLeft;
					if (partnerWidth > this.pageWidths[partner])
					{
						partnerWidth = this.pageWidths[partner];
					}
				}
			}
		}
	}

	/// <summary>
	/// A variant of the horizontal pass in which the first page is pushed right to the end of the
	/// left column, so left pages of different widths share a right edge next to the gap. With
	/// leftColumnWidth 610 and a 500-pixel page, the page spans 110 to 610 and the partner starts
	/// at 610 + columnSpacing. Unlike ComputeHorizontalSpans, it also clears firstVisible when the
	/// view misses the first page.
	/// </summary>
	private void ComputeAlignedHorizontalSpans(ref bool secondVisible, ref bool firstVisible, ref int sourceX, ref int partnerSourceX, ref int width, ref int partnerWidth, int page, int partner, ref int scrollX, ref int destX, [MarshalAs(UnmanagedType.U1)] bool coverMode, int rowWidth)
	{
		int columnStart = this.leftColumnWidth - this.pageWidths[page];
		destX = columnStart;
		int pageLeft = columnStart;
		int firstRight = this.pageWidths[page] + columnStart;
		int secondLeft = this.columnSpacing + firstRight;
		int rightEdge = this.viewport.Width + scrollX;
		int maxScrollX = rowWidth - this.viewport.Width;
		maxScrollX = (maxScrollX >= 0) ? maxScrollX : 0;
		if (scrollX > maxScrollX)
		{
			scrollX = maxScrollX;
		}
		if (coverMode && page == 0)
		{
			secondVisible = false;
			// The cover is centred in its row rather than aligned to the column.
			int centered = (rowWidth - this.pageWidths[0]) / 2;
			destX = centered;
			pageLeft = centered;
			firstRight = this.pageWidths[0] + centered;
			if (rowWidth < this.viewport.Width)
			{
				sourceX = 0;
				width = this.pageWidths[0];
				destX = (this.viewport.Width - this.pageWidths[0]) / 2;
			}
			else if (rightEdge > destX && scrollX <= firstRight)
			{
				if (scrollX <= pageLeft)
				{
					sourceX = 0;
					width = rightEdge - pageLeft;
					if (width > this.pageWidths[0])
					{
						width = this.pageWidths[0];
					}
					destX -= scrollX;
				}
				else
				{
					sourceX = scrollX - pageLeft;
					width = this.pageWidths[0] - sourceX;
					if (width > this.viewport.Width)
					{
						width = this.viewport.Width;
					}
					destX = 0;
				}
			}
			else
			{
				// The view lies wholly to the left or right of the cover, so nothing is drawn and
				// destX moves to the viewport's right edge.
				firstVisible = false;
				width = 0;
				destX = this.viewport.Width;
			}
		}
		else if (rowWidth < this.viewport.Width)
		{
			sourceX = 0;
			width = this.pageWidths[page];
			if (partner != -1)
			{
				partnerSourceX = 0;
				partnerWidth = this.pageWidths[partner];
			}
			int centerOffset = (this.viewport.Width - rowWidth) / 2;
			// The row is centred in the viewport and then shifted by the first page's start inside
			// its column.
			destX = centerOffset - this.pageWidths[page] + this.leftColumnWidth;
		}
		else if (rightEdge <= secondLeft)
		{
			secondVisible = false;
			// Only the first page can show here, and only when the view overlaps the span between
			// pageLeft and firstRight.
			if (scrollX <= firstRight && rightEdge > destX)
			{
				if (scrollX <= pageLeft)
				{
					sourceX = 0;
					width = rightEdge - pageLeft;
					if (width > this.pageWidths[page])
					{
						width = this.pageWidths[page];
					}
					destX -= scrollX;
				}
				else
				{
					sourceX = scrollX - pageLeft;
					width = this.pageWidths[page] - sourceX;
					destX = 0;
					if (width > this.viewport.Width)
					{
						width = this.viewport.Width;
					}
				}
			}
			else
			{
				firstVisible = false;
				destX = this.viewport.Width;
			}
		}
		else
		{
			if (scrollX > firstRight && partner != -1)
			{
				width = 0;
				if (scrollX > this.pageWidths[partner] + secondLeft)
				{
					secondVisible = false;
					partnerWidth = 0;
					destX = this.viewport.Width;
				}
				else if (scrollX <= secondLeft)
				{
					partnerSourceX = 0;
					partnerWidth = rightEdge - secondLeft;
					destX = firstRight - scrollX;
					if (partnerWidth > this.pageWidths[partner])
					{
						partnerWidth = this.pageWidths[partner];
					}
				}
				else
				{
					partnerSourceX = scrollX - secondLeft;
					partnerWidth = this.pageWidths[partner] - partnerSourceX;
					destX = -this.columnSpacing;
					if (partnerWidth > this.viewport.Width)
					{
						partnerWidth = this.viewport.Width;
					}
				}
			}
			else if (scrollX > pageLeft)
			{
				sourceX = scrollX - pageLeft;
				width = this.pageWidths[page] - sourceX;
				if (partner != -1)
				{
					partnerSourceX = 0;
					partnerWidth = rightEdge - secondLeft;
					if (partnerWidth > this.pageWidths[partner])
					{
						partnerWidth = this.pageWidths[partner];
					}
				}
				destX = 0;
			}
			else
			{
				destX -= scrollX;
				sourceX = 0;
				width = this.pageWidths[page];
				if (partner != -1)
				{
					partnerSourceX = 0;
					partnerWidth = rightEdge - secondLeft;
					if (partnerWidth > this.pageWidths[partner])
					{
						partnerWidth = this.pageWidths[partner];
					}
				}
			}
		}
	}

	/// <summary>
	/// The vertical counterpart of the horizontal passes, for one row. Both pages are centred
	/// vertically in a row as tall as the taller page plus pageSpacing, and each page is clipped
	/// against a view visibleHeight tall that starts at scrollY. For example, heights 800 and 760
	/// with spacing 20 give a row height of 820 and page tops of 10 and 30, so with scrollY at the
	/// row top and visibleHeight 500 the pages show 490 and 470 pixels at y 10 and 30.
	/// </summary>
	private void ComputeVerticalSpans(ref bool secondVisible, ref bool firstVisible, ref int sourceY, ref int partnerSourceY, ref int height, ref int partnerHeight, int spacing, int page, int partner, int scrollY, int visibleHeight, ref int destY, ref int partnerDestY, ref int bottomGap)
	{
		// From here on, scrollY is relative to the row top, which is the first page's offset.
		scrollY -= this.pageOffsets[page];
		int viewBottom = scrollY + visibleHeight;
		int rowHeight;
		// A partner index at or past pageCount is treated as no partner.
		if (partner != -1 && partner < this.pageCount)
		{
			rowHeight = Math.Max(this.pageHeights[page], this.pageHeights[partner]) + this.pageSpacing;
		}
		else
		{
			rowHeight = this.pageHeights[page] + this.pageSpacing;
		}
		// When the whole document is shorter than the viewport and this is the first row, the
		// layout is centred vertically as a block and nothing is clipped.
		if (this.totalHeight < this.viewport.Height && page == 0)
		{
			partnerHeight = 0;
			if (partner != -1 && partner < this.pageCount)
			{
				partnerSourceY = 0;
				partnerHeight = this.pageHeights[partner];
				int partnerTop = (this.viewport.Height - this.totalHeight) / 2;
				partnerDestY = (rowHeight - this.pageHeights[partner]) / 2 + partnerTop;
			}
			sourceY = 0;
			height = this.pageHeights[0];
			int top = (this.viewport.Height - this.totalHeight) / 2;
			destY = (rowHeight - this.pageHeights[0]) / 2 + top;
			bottomGap = (rowHeight - this.pageHeights[0]) / 2;
		}
		else
		{
			if (partner != -1 && partner < this.pageCount)
			{
				int partnerTop = (rowHeight - this.pageHeights[partner]) / 2;
				partnerDestY = partnerTop;
				// The partner is visible when its top is above the view's bottom and the view has
				// not passed the partner's bottom.
				if (partnerTop < viewBottom && scrollY <= this.pageHeights[partner] + partnerTop)
				{
					if (scrollY < partnerTop)
					{
						partnerSourceY = 0;
						partnerHeight = viewBottom - partnerDestY;
						partnerDestY -= scrollY;
						if (partnerHeight > this.pageHeights[partner])
						{
							partnerHeight = this.pageHeights[partner];
						}
					}
					else
					{
						partnerSourceY = scrollY - partnerTop;
						partnerHeight = this.pageHeights[partner] - partnerSourceY;
						partnerDestY = 0;
						if (partnerHeight > visibleHeight)
						{
							partnerHeight = visibleHeight;
						}
					}
				}
				else
				{
					secondVisible = false;
					partnerHeight = 0;
					// A hidden partner's destination marks where the row ends in the view, capped
					// at the view height.
					partnerDestY = rowHeight - scrollY;
					if (partnerDestY > visibleHeight)
					{
						partnerDestY = visibleHeight;
					}
				}
			}
			int pageTop = (rowHeight - this.pageHeights[page]) / 2;
			destY = pageTop;
			// There are four cases for the first page: it starts below the view, the view is past
			// its bottom, the view starts above its top, or the view starts inside it; bottomGap
			// gets the row space below the page that lies in view, or 0.
			if (pageTop >= viewBottom)
			{
				firstVisible = false;
				height = 0;
				destY = visibleHeight;
				bottomGap = 0;
			}
			else if (scrollY > this.pageHeights[page] + pageTop)
			{
				firstVisible = false;
				height = 0;
				destY = 0;
				bottomGap = rowHeight - scrollY;
				if (bottomGap > visibleHeight)
				{
					bottomGap = visibleHeight;
				}
			}
			else if (scrollY < pageTop)
			{
				sourceY = 0;
				height = viewBottom - destY;
				bottomGap = 0;
				int pageHeight = this.pageHeights[page];
				if (height > pageHeight)
				{
					height = pageHeight;
					bottomGap = rowHeight - destY - this.pageHeights[page];
				}
				destY -= scrollY;
			}
			else
			{
				sourceY = scrollY - pageTop;
				height = this.pageHeights[page] - sourceY;
				bottomGap = rowHeight - destY - this.pageHeights[page];
				destY = 0;
				if (height > visibleHeight)
				{
					height = visibleHeight;
					bottomGap = 0;
				}
			}
		}
	}

	/// <summary>
	/// Maps a y position to a row of the cover layout: page 0 alone, or a pair with an odd page on
	/// the left and an even page on the right. With five pages at offsets 0, 810, 810, 1620 and
	/// 1620, y 900 gives pages 1 and 2, while y 2000 finds no row start below it and falls back to
	/// the last pair, pages 3 and 4.
	/// </summary>
	private void FindCoverRow(ref bool firstVisible, ref bool secondVisible, ref int page, ref int partner, int y)
	{
		page = -1;
		partner = -1;
		firstVisible = true;
		secondVisible = true;
		int count = this.pageCount;
		if (count == 1)
		{
			page = 0;
			secondVisible = false;
		}
		else
		{
			int index = 0;
			int limit = count - 2;
			if (0 <= limit)
			{
				do
				{
					// Row starts are read from pageOffsets[index+1], the first page of the next row;
					// index steps by 2 over even pages, which are the right-hand pages.
					if (y < this.pageOffsets[index + 1])
					{
						page = index - 1;
						partner = index;
						// A y above page 1's offset is on the cover row, which has no partner.
						if (page == -1)
						{
							page = 0;
							partner = -1;
							secondVisible = false;
						}
						break;
					}
					index += 2;
				}
				while (index <= limit);
			}
		}
		if (page == -1)
		{
			// With an even count the last page sits alone; with an odd count the last row is a
			// full pair.
			if (count % 2 == 0)
			{
				page = count - 1;
				secondVisible = false;
			}
			else
			{
				page = count - 2;
				partner = this.pageCount - 1;
			}
		}
		// partner is reset whenever the second slot is off, so callers can test partner against -1
		// alone.
		if (!secondVisible)
		{
			partner = -1;
		}
	}

	/// <summary>
	/// Maps a y position to a two-column row, with even pages on the left and odd pages on the
	/// right. One page gives page 0 alone, and two pages always give 0 and 1 whatever y is. With
	/// five pages at offsets 0, 0, 810, 810 and 1620, y 1000 gives pages 2 and 3, while y 2000
	/// passes every row start checked and falls back to page 4 alone, since the count is odd.
	/// </summary>
	private void FindTwoColumnRow(ref bool firstVisible, ref bool secondVisible, ref int page, ref int partner, int y)
	{
		page = -1;
		partner = -1;
		firstVisible = true;
		secondVisible = true;
		int count = this.pageCount;
		if (count == 1)
		{
			page = 0;
			secondVisible = false;
		}
		else if (count == 2)
		{
			page = 0;
			partner = 1;
		}
		else
		{
			int index = 0;
			int limit = count - 3;
			if (0 <= limit)
			{
				do
				{
					// The next row starts at pageOffsets[index+2], so y above it puts this row at
					// index and index+1.
					if (y < this.pageOffsets[index + 2])
					{
						page = index;
						partner = index + 1;
						break;
					}
					index += 2;
				}
				while (index <= limit);
			}
		}
		if (page == -1)
		{
			if (count % 2 == 1)
			{
				page = count - 1;
				secondVisible = false;
			}
			else
			{
				page = count - 2;
				partner = this.pageCount - 1;
			}
		}
		if (!secondVisible)
		{
			partner = -1;
		}
	}

	/// <summary>
	/// The signature for ViewChanged handlers: the sender and the RangeEventArgs passed to
	/// OnViewChanged.
	/// </summary>
	internal delegate void ViewChangedHandler(object sender, RangeEventArgs e);
}

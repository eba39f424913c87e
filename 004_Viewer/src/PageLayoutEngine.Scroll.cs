/*
 * Works out zoom factors, the page layout and the visible page sections for a PDF viewer, keeping
 * its state in fields: base pixel sizes, the zoom factor and mode, the display mode and a dirty
 * flag. A zoom change runs UpdateLayout, then ApplyFactorKeepingPosition, which notes the current
 * page and how far into it the view is, lays the pages out at the new factor, and scrolls back to
 * that spot. SetScrollPosition lays out again if needed, clamps the position, fills the sections
 * for the mode and raises the view-changed event when asked. Row pairing uses one parity rule: in
 * cover modes page 0 stands alone and odd pages start a row.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using ceTe.BelleTor.Viewer;

/// <summary>
/// The engine's zoom, layout and scroll half: base sizes are points times DisplayScale (pixels a
/// point), scaled by ZoomFactor; the scroll position (x, y) is the document point at the
/// viewport's top left.
/// </summary>
internal partial class PageLayoutEngine
{
	internal PageLayoutEngine(PdfDocument document, Rectangle viewport, RenderWorker renderWorker = null, ViewerSettings settings = null, float dpi = 96f)
	{
		this.document = document;
		this.viewport = viewport;
		this.renderWorker = renderWorker;
		this.settings = settings ?? new ViewerSettings();
		this.sections = new ArrayList();
		this.eventArgs = new RangeEventArgs();
		this.pageCount = document.PageCount;
		this.pageWidths = new int[this.pageCount];
		this.pageHeights = new int[this.pageCount];
		this.originalWidths = new int[this.pageCount];
		this.originalHeights = new int[this.pageCount];
		this.pageOffsets = new int[this.pageCount];
		// All four spacings start at 10 and are not scaled by ZoomFactor.
		this.margin = this.verticalMargin = this.pageSpacing = this.columnSpacing = 10;
		this.ZoomFactor = 1f;
		this.zoom = (Zoom)(int)this.settings.ZoomMode;
		this.pageDisplayMode = (PageDisplayMode)(int)this.settings.DisplayMode;
		// The settings' zoom mode, display mode and rotation are converted into this class's enums
		// by their numeric values.
		this.orientation = (Orientation)this.settings.Rotation;
		// displayScale is pixels per point: 96 dpi gives about 1.333.
		this.displayScale = dpi / 72f;
		this.isLayoutDirty = true;
		this.SetBaseSizes();
	}

	internal int SelectedPage { get { return this.selectedPage; } }
	internal int VerticalScroll { get { return this.verticalScroll; } }
	internal int ExtentWidth { get { return this.extentWidth; } }
	internal int ExtentHeight { get { return this.extentHeight; } }
	internal int TotalHeight { get { return this.totalHeight; } }
	private bool IsContinuous { get { return this.pageDisplayMode == PageDisplayMode.SinglePageContinuous || this.pageDisplayMode == PageDisplayMode.TwoUpContinuous || this.pageDisplayMode == PageDisplayMode.TwoUpContinuousWithCoverPage; } }
	/// <summary>
	/// Every mode whose numeric value is at or above TwoUp counts as facing.
	/// </summary>
	private bool IsFacing { get { return this.pageDisplayMode >= PageDisplayMode.TwoUp; } }
	private bool IsCover { get { return this.pageDisplayMode == PageDisplayMode.TwoUpWithCoverPage || this.pageDisplayMode == PageDisplayMode.TwoUpContinuousWithCoverPage; } }

	/// <summary>Page sizes at 100 % in pixels, swapped for a quarter turn.</summary>
	private void SetBaseSizes()
	{
		// Odd orientation values swap width and height.
		bool swap = ((int)this.orientation & 1) == 1;
		for (int page = 0; page < this.pageCount; page++)
		{
			SizeF size = this.document.GetPageSize(page);
			int w = Math.Max(1, (int)Math.Round(size.Width * this.displayScale));
			int h = Math.Max(1, (int)Math.Round(size.Height * this.displayScale));
			this.originalWidths[page] = swap ? h : w;
			this.originalHeights[page] = swap ? w : h;
		}
	}

	/// <summary>Zoom percent mode at a factor (clamped to 0.01..64), keeping the page at the top.</summary>
	private void UpdateLayout(float factor)
	{
		this.SetBaseSizes();
		this.zoom = Zoom.ZoomPercent;
		// The factor is clamped, so asking for 100 gives 64.
		this.ApplyFactorKeepingPosition(Math.Max(0.01f, Math.Min(64f, factor)));
	}

	private void UpdateLayout(Zoom zoomMode)
	{
		this.SetBaseSizes();
		this.zoom = zoomMode;
		this.ApplyFactorKeepingPosition(this.GetZoomFactor(this.selectedPage, zoomMode));
	}

	private void ApplyFactorKeepingPosition(float factor)
	{
		// Before the first layout (dirty state) the view goes to the top of the selected page;
		// otherwise it stays on the current page at the same fraction of its height.
		int page = this.isLayoutDirty ? this.selectedPage : this.currentPage;
		float ratio = this.isLayoutDirty ? 0f : this.scrollFraction;
		// Horizontal scroll is kept only when the content is wider than the viewport.
		int relativeX = this.extentWidth > this.viewport.Width ? this.horizontalScroll : 0;
		float oldFactor = this.ZoomFactor;
		this.ZoomFactor = factor;
		this.DoLayout();
		if (this.pageCount == 0)
			return;
		int y = this.pageOffsets[page] + (int)(ratio * this.pageHeights[page]);
		// x scales with the zoom: 200 at factor 1 becomes 300 at factor 1.5.
		int x = oldFactor > 0 ? (int)(relativeX * factor / oldFactor) : 0;
		// A fit mode shows the fitted page, or its row from the left page, whole at GoToPage's anchor.
		if (this.zoom != Zoom.ZoomPercent && this.zoom != Zoom.ActualSize)
			x = this.GetPageAnchor(this.IsFirstInRow(this.selectedPage) ? this.selectedPage : this.GetRowPartner(this.selectedPage)).X;
		this.SetScrollPosition(x, y, true);
	}

	/// <summary>The scale that shows a page (or row of two pages) fitted by the zoom mode.</summary>
	private float GetZoomFactor(int page, Zoom zoomMode)
	{
		if (this.pageCount == 0)
			return 1f;
		// Out-of-range pages are clamped to the first or last page.
		page = Math.Max(0, Math.Min(this.pageCount - 1, page));
		int width = this.originalWidths[page];
		int height = this.originalHeights[page];
		int gap = 0;
		if (this.IsFacing && !(this.IsCover && page == 0))
		{
			// The column gap does not scale, so it comes off the room rather than onto the row.
			int partner = this.GetRowPartner(page);
			// A facing page without a partner counts as twice its own width, so 816 becomes 1632.
			width += partner != -1 ? this.originalWidths[partner] : width;
			height = partner != -1 ? Math.Max(height, this.originalHeights[partner]) : height;
			gap = this.columnSpacing;
		}
		// Both margins and the gap come off the viewport width: (1700 - 20 - 10) / 1632 ≈ 1.023.
		float fitWidth = (float)(this.viewport.Width - 2 * this.margin - gap) / width;
		float fitHeight = (float)(this.viewport.Height - this.pageSpacing) / height;
		float scale;
		switch (zoomMode)
		{
			case Zoom.FitPage: scale = Math.Min(fitWidth, fitHeight); break;
			case Zoom.FitWidth: scale = fitWidth; break;
			case Zoom.FitHeight: scale = fitHeight; break;
			case Zoom.ActualSize: scale = 1f; break;
			default: scale = this.ZoomFactor; break;
		}
		return Math.Max(0.01f, Math.Min(64f, scale));
	}

	private void DoLayout()
	{
		if (this.pageCount == 0)
			return;
		if (!this.IsFacing)
		{
			this.LayoutSingleColumn(this.ZoomFactor);
			// Single-column modes zero the column widths, while facing modes derive totalWidth
			// from them.
			this.leftColumnWidth = this.rightColumnWidth = 0;
		}
		else
		{
			if (this.IsCover)
				this.LayoutTwoColumnCover(this.ZoomFactor);
			else
				this.LayoutTwoColumn(this.ZoomFactor);
			this.totalWidth = this.leftColumnWidth + this.columnSpacing + this.rightColumnWidth;
		}
		this.isLayoutDirty = false;
	}

	/// <summary>Builds the visible sections for the scroll position (x, y), clamped to the document.</summary>
	private void SetScrollPosition(int x, int y, [MarshalAs(UnmanagedType.U1)] bool notify)
	{
		if (this.pageCount == 0)
			return;
		// Layout must come first because the clamp below depends on totalHeight.
		if (this.isLayoutDirty)
			this.DoLayout();
		x = Math.Max(0, x);
		y = Math.Max(0, Math.Min(y, Math.Max(0, this.totalHeight - 1)));
		switch (this.pageDisplayMode)
		{
			case PageDisplayMode.SinglePage: this.ComputeSinglePageSections(ref x, ref y); break;
			case PageDisplayMode.TwoUp: this.ComputeTwoColumnSections(ref x, ref y); break;
			case PageDisplayMode.TwoUpWithCoverPage: this.ComputeCoverSections(ref x, ref y); break;
			default: this.ComputeContinuousSections(ref x, ref y); break;
		}
		// The stored position is the one the section computation adjusted.
		this.horizontalScroll = x;
		this.verticalScroll = y;
		this.MarkRenderTime();
		// The event is raised only when notify is true.
		if (notify)
			this.OnViewChanged(this, this.eventArgs);
	}

	/// <summary>The other page of the row in the facing modes, or -1.</summary>
	private int GetRowPartner(int page)
	{
		if (!this.IsFacing || page < 0 || page >= this.pageCount || (this.IsCover && page == 0))
			return -1;
		// Without a cover, 2 pairs with 3 and 3 with 2; with a cover, 1 pairs with 2. A partner
		// past the last page gives -1.
		int partner = (page % 2 == (this.IsCover ? 1 : 0)) ? page + 1 : page - 1;
		return partner < this.pageCount ? partner : -1;
	}

	/// <summary>Top-left of a page in document pixels.</summary>
	private Point GetPageLocation(int page)
	{
		// The top is the page's offset plus half the page spacing.
		return new Point(this.GetPageX(page), this.pageOffsets[page] + this.pageSpacing / 2);
	}

	private int GetPageX(int page)
	{
		if (!this.IsFacing)
			return this.IsContinuous ? (this.totalWidth - this.pageWidths[page]) / 2 : this.margin;
		if (this.IsCover && page == 0)
			return (this.totalWidth - this.pageWidths[0]) / 2;
		int partner = this.GetRowPartner(page);
		// A page is on the left when it has no partner or comes before its partner.
		bool left = partner == -1 || page < partner;
		if (this.IsContinuous)
			return left ? this.leftColumnWidth - this.pageWidths[page] : this.leftColumnWidth + this.columnSpacing;
		// Non-continuous facing rows start at the margin: a left page 816 wide puts its partner at
		// 10 + 816 + 10 = 836.
		return left ? this.margin : this.margin + this.pageWidths[partner] + this.columnSpacing;
	}

	/// <summary>Vertical part of a facing row (left page plus optional right page) inside the viewport.</summary>
	private void ComputeVerticalSpans(ref bool secondVisible, ref bool firstVisible, ref int sourceY, ref int partnerSourceY, ref int height, ref int partnerHeight, int spacing, int page, int partner, ref int scrollY, ref int destY, ref int partnerDestY)
	{
		int rowMax = partner != -1 ? Math.Max(this.pageHeights[page], this.pageHeights[partner]) : this.pageHeights[page];
		// The offset within the row is limited to how far the row plus spacing overflows the
		// viewport.
		int offsetInRow = Math.Max(0, Math.Min(scrollY - this.pageOffsets[page], Math.Max(0, rowMax + spacing - this.viewport.Height)));
		// A row that fits is centred vertically; otherwise it is shifted up by the offset.
		int rowTop = rowMax + spacing <= this.viewport.Height ? (this.viewport.Height - rowMax) / 2 : spacing / 2 - offsetInRow;
		scrollY = this.pageOffsets[page] + offsetInRow;
		this.ComputeVerticalPart(this.pageHeights[page], rowTop + (rowMax - this.pageHeights[page]) / 2, ref sourceY, ref height, ref destY);
		firstVisible = firstVisible && height > 0;
		if (partner == -1)
		{
			secondVisible = false;
			return;
		}
		this.ComputeVerticalPart(this.pageHeights[partner], rowTop + (rowMax - this.pageHeights[partner]) / 2, ref partnerSourceY, ref partnerHeight, ref partnerDestY);
		secondVisible = secondVisible && partnerHeight > 0;
	}

	private void ComputeVerticalPart(int pageHeight, int top, ref int sourceY, ref int height, ref int destY)
	{
		// With a top of -50, a page 1000 high and a viewport 800 high this gives sourceY 50, destY
		// 0 and height 800.
		sourceY = Math.Max(0, -top);
		destY = Math.Max(0, top);
		height = Math.Min(pageHeight - sourceY, this.viewport.Height - destY);
	}

	/// <summary>Continuous modes: every page whose rectangle meets the viewport gives a section; the
	/// current page is the one showing the largest area.</summary>
	private void ComputeContinuousSections(ref int x, ref int y)
	{
		int width = Math.Max(this.totalWidth, 1);
		x = Math.Min(x, Math.Max(0, width - this.viewport.Width));
		y = Math.Min(y, Math.Max(0, this.totalHeight - this.viewport.Height));
		// A document narrower than the viewport is centred; otherwise the shift moves document
		// coordinates into viewport coordinates.
		int shiftX = width < this.viewport.Width ? (this.viewport.Width - width) / 2 : -x;
		int shiftY = this.totalHeight < this.viewport.Height ? (this.viewport.Height - this.totalHeight) / 2 : -y;
		Rectangle view = new Rectangle(shiftX > 0 ? 0 : x, shiftY > 0 ? 0 : y, this.viewport.Width, this.viewport.Height);
		this.sections.Clear();
		int last = 0, best = 0, bestArea = -1;
		for (int page = 0; page < this.pageCount; page++)
		{
			Rectangle pageRect = new Rectangle(this.GetPageLocation(page), new Size(this.pageWidths[page], this.pageHeights[page]));
			Rectangle visible = Rectangle.Intersect(pageRect, view);
			if (visible.Width <= 0 || visible.Height <= 0)
			{
				// The loop ends at the first page that misses the viewport and starts below it;
				// pages above it are skipped.
				if (pageRect.Top > view.Bottom)
					break;
				continue;
			}
			last = page;
			// The strict comparison lets the earlier page win ties.
			if (visible.Width * visible.Height > bestArea)
			{
				bestArea = visible.Width * visible.Height;
				best = page;
			}
			float scale = (float)this.pageWidths[page] / this.originalWidths[page];
			this.sections.Add(new PageSection(page, new Point(visible.X - pageRect.X, visible.Y - pageRect.Y), new Point(visible.X + shiftX, visible.Y + shiftY), visible.Size, scale));
		}
		this.currentPage = best;
		// secondPage is -1 for the cover page, for single-column modes and for an unpaired last
		// page.
		this.secondPage = this.GetRowPartner(best);
		this.lastVisiblePage = last;
		// ApplyFactorKeepingPosition reads this fraction to restore the position after a zoom.
		this.scrollFraction = (float)(y - this.pageOffsets[best]) / this.pageHeights[best];
		this.UpdateScrollBounds(this.totalHeight, y, width, this.IsCover, this.IsFacing ? 2 : 1);
	}

	/// <summary>Scroll extents: the row in view in the page-at-a-time modes, the whole document when continuous.</summary>
	private void UpdateScrollBounds(int rowHeight, int scrollY, int rowWidth, [MarshalAs(UnmanagedType.U1)] bool cover, int columns)
	{
		// The height extent is whatever the caller passes: totalHeight in continuous mode.
		this.extentHeight = rowHeight;
		// Only continuous modes widen the extent to the whole document's width.
		this.extentWidth = Math.Max(rowWidth, this.IsContinuous ? this.totalWidth : 0);
		this.verticalScroll = scrollY;
	}
}

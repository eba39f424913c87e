/*
 * Holds zoom and viewport state for a page layout and places a row of one or two pages vertically.
 * Changing the zoom, or forcing a viewport change, sets needsLayout. Zoom modes become a scale
 * worked out from a page's original size. ComputeRowVertical centres a row that fits the viewport,
 * otherwise scrolls through it, and clips each page to a source and destination band.
 */
using System;
using System.Drawing;
using ceTe.BelleTor.Viewer;

/// <summary>The second layout's zoom and extent helpers (the viewer uses ViewLayout).</summary>
internal partial class RegionLayout
{
	private void SetZoomFactor(float zoom)
	{
		this.ZoomFactor = zoom;
		this.zoomValue = zoom;
		this.needsLayout = true;
	}

	/// <summary>
	/// Fit modes depend on the viewport, so it should be set before this call.
	/// </summary>
	private void SetZoomMode(Zoom zoom)
	{
		this.SetZoomFactor(this.GetZoomScale(this.firstVisiblePage, zoom));
	}

	private void SetViewport(int width, int height, bool force)
	{
		this.viewport = new Rectangle(0, 0, width, height);
		// A new size alone keeps needsLayout false unless force or an earlier change set it.
		this.needsLayout = this.needsLayout || force;
	}

	/// <summary>Scale of a page for a zoom mode in the current viewport.</summary>
	private float GetZoomScale(int page, Zoom zoom)
	{
		// With no page sizes or a page out of range, the current factor is kept.
		if (this.originalWidths == null || page < 0 || page >= this.originalWidths.Length)
			return this.ZoomFactor;
		// Example: viewport width 800, margin 10 and page width 390 give (800 - 20) / 390 = 2.
		float fitWidth = (float)(this.viewport.Width - 2 * this.margin) / Math.Max(1, this.originalWidths[page]);
		float fitHeight = (float)(this.viewport.Height - this.pageSpacing) / Math.Max(1, this.originalHeights[page]);
		switch (zoom)
		{
			case Zoom.FitPage: return Math.Min(fitWidth, fitHeight);
			case Zoom.FitWidth: return fitWidth;
			case Zoom.FitHeight: return fitHeight;
			case Zoom.ActualSize: return 1f;
			default: return this.ZoomFactor;
		}
	}

	private void ComputeRowVertical(ref bool rightVisible, ref bool leftVisible, ref int leftSourceY, ref int rightSourceY, ref int leftHeight, ref int rightHeight, int spacing, int left, int right, ref int scrollY, ref int leftDestY, ref int rightDestY)
	{
		int rowMax = right != -1 ? Math.Max(this.pageHeights[left], this.pageHeights[right]) : this.pageHeights[left];
		// How far scrolling has entered the row, clamped to the part of the row that overflows the
		// viewport.
		int offset = Math.Max(0, Math.Min(scrollY - this.pageOffsets[left], Math.Max(0, rowMax + spacing - this.viewport.Height)));
		// Example: viewport 600, row 400, spacing 20: the row fits, so top is (600 - 400) / 2 =
		// 100.
		int top = rowMax + spacing <= this.viewport.Height ? (this.viewport.Height - rowMax) / 2 : spacing / 2 - offset;
		scrollY = this.pageOffsets[left] + offset;
		int pageTop = top + (rowMax - this.pageHeights[left]) / 2;
		leftSourceY = Math.Max(0, -pageTop);
		leftDestY = Math.Max(0, pageTop);
		leftHeight = Math.Min(this.pageHeights[left] - leftSourceY, this.viewport.Height - leftDestY);
		leftVisible = leftVisible && leftHeight > 0;
		// -1 marks a row with a single page.
		if (right == -1)
		{
			rightVisible = false;
			return;
		}
		pageTop = top + (rowMax - this.pageHeights[right]) / 2;
		rightSourceY = Math.Max(0, -pageTop);
		rightDestY = Math.Max(0, pageTop);
		rightHeight = Math.Min(this.pageHeights[right] - rightSourceY, this.viewport.Height - rightDestY);
		rightVisible = rightVisible && rightHeight > 0;
	}

	private void UpdateExtent(int rowHeight, int scrollY, int rowWidth, bool cover, int columns)
	{
		this.extentHeight = Math.Max(this.totalHeight, rowHeight);
		this.extentWidth = Math.Max(rowWidth, this.maxRowWidth);
		this.scrollOffset = scrollY;
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

namespace ceTe.BelleTor.Viewer
{
	/// <summary>The navigation panel's wiring; bookmarks and thumbnails (V6) are placeholders here.</summary>
	public partial class PdfNavigationPanel
	{
		private void InitializeComponent()
		{
			this.Width = 200;
			this.Visible = false;
			this._ShowNavigationIconsOnExpand = true;
			this._ShowShrinkIcon = true;
			this.Load += new EventHandler(this.OnNavigationPanelLoad);
			this.boolIs_Initialized = true;
		}

		internal void Attach(PdfViewer viewer)
		{
			this.oPdfViewer = viewer;
		}

		private void pvtProcessButtonPanelVisibility() { }
		private void HangleResizeButtonMouseDown() { }
		private void ProcessBookmarkEvent(bool showPanel, bool navPanelVisible, bool isThumbnail) { }
		private void ProcessTheThumbnails(bool showPanel, bool navPanelVisible, bool isThumbnail) { }
		private void ProcessDefault(bool showPanel, bool navPanelVisible, bool isThumbnail) { }
		private void NavigationButtonClickHandler() { }
		private void DisposeNavigationPanel()
		{
			this.Load -= new EventHandler(this.OnNavigationPanelLoad);
		}
	}
}

internal partial class NavigationPaneView
{
	private void OnShowPanelResize(object sender, EventArgs e) { }
	private void ShowPanel_Bookmark(object sender, EventArgs e) { }
	private void OnSmallTextSizeClick(object sender, EventArgs e) { }
	private void OnMediumTextSizeClick(object sender, EventArgs e) { }
	private void OnLargeTextSizeClick(object sender, EventArgs e) { }
	private void raise_NPScrollThumbnails(object sender, EventArgs e) { }
	private void AdjustShowPanelThumbnailSize(Size size) { }
}

internal partial class ThumbnailControl
{
	private void HandleKey(KeyEventArgs e) { }
	private void HandleSizeChanged(object sender, EventArgs e) { }
	private void RenderThumbnail(int pageNumber) { }
	private void OnPageNavigated(object sender, EventArgs e) { }
	internal void Navigate(EventArgs e) { }
}

internal partial class BookmarkItem
{
	private void OnToggleClick(object sender, EventArgs e) { }
	private void OnToggleMouseDown(object sender, MouseEventArgs e) { }
	private void OnLabelMouseEnter(object sender, EventArgs e) { }
	private void OnLabelMouseLeave(object sender, EventArgs e) { }
	private void OnLabelClick(object sender, EventArgs e) { }
	private void OnLabelMouseDown(object sender, MouseEventArgs e) { }
	private void OnIconMouseDown(object sender, MouseEventArgs e) { }
	private void HandleMouseDown(object sender, MouseEventArgs e) { }
	private void DrawItem(Graphics g) { }
}

internal partial class NavigationScrollPanel
{
	private void InitializeComponent() { }
}

internal partial class BookmarkPanel
{
	internal new void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); }
	internal void RefreshLayout() { }
	internal void ScrollTo(int position) { }
	private void ReleaseResources() { }
}

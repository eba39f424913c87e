/*
 * Builds the narrow vertical strip of two flat 50x50 buttons, bookmarks above thumbnails, that
 * sits beside the navigation panel. The constructor lays out the buttons and leaves them disabled.
 * Attach later supplies the PdfNavigationPanel and PdfViewer and wires the button clicks, which
 * surface as the BookmarksClicked and ThumbnailsClicked events; any exception from a subscriber is
 * passed to the viewer's RaiseExceptionOccurred. UpdateActiveButton and ResetButtonImages read the
 * panel's VisibleNavigationPane to pick highlighted or plain images from the resource set.
 * ThumbnailsButtonVisible repositions the thumbnails button according to is_Expanded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;
using ceTe.BelleTor.Viewer;

internal class NavigationButtonBar:System.Windows.Forms.UserControl
{
	#region Private variable declaration
	/// <summary>
	/// Set true when the thumbnails pane gains the highlight or the thumbnails button is shown, and
	/// false by ResetButtonImages or when the button is hidden.
	/// </summary>
	private bool boolthumbnails_Visible=true;
	private Button oBookMarksButton;
	private Button oThumbnailsButton;
	private ResourceManager rmResourceManager;
	/// <summary>
	/// When true, ThumbnailsButtonVisible places the thumbnails button under the bookmarks button;
	/// when false it moves it up to the top slot. ResetButtonImages clears it while bookmarks are
	/// the visible pane.
	/// </summary>
	private bool is_Expanded=true;
	private static int PanelTop=5;
	private System.Windows.Forms.ToolTip myToolTip;
	/// <summary>
	/// Shared by both buttons; a 5-pixel left offset plus the 50-pixel width fills the 55-pixel
	/// strip set in the constructor.
	/// </summary>
	private static System.Drawing.Size ButtonSize = new System.Drawing.Size (50, 50);
	private PdfViewer oPdfViewer;
	private PdfNavigationPanel oPdfNavigationPanel;

	#endregion

	#region NavigationButtonBar Constructor
	internal NavigationButtonBar(PdfViewer PdfViewer)
	{
		// If any step below throws, the finally block disposes the partly built control before the
		// exception leaves the constructor.
		bool initialized = false;
		try
		{
			oPdfViewer = PdfViewer;
			//Set the size of the panel
			this.Width = 55;

			//Set the tooltip
			myToolTip = new System.Windows.Forms.ToolTip();

			//Set the background color of the panel
			BackColor = System.Drawing.Color.Gray;

			//assign the resourcemanager object!

			rmResourceManager		= new ResourceManager("ceTe.BelleTor.Viewer.ViewerForNET", Assembly.GetExecutingAssembly());

			oBookMarksButton		= new Button();
			oBookMarksButton.Top	= 5;
			oBookMarksButton.Left	= 5 ;
			oBookMarksButton.Size	= ButtonSize ;
			oBookMarksButton.Visible = true;				
			
			is_Expanded				= true;
			
			//Set the image
			oBookMarksButton.Image	= (System.Drawing.Image)rmResourceManager.GetObject("bookmarksInVisible");
			oBookMarksButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter ;
			oBookMarksButton.Name	= "BookmarksButton";

			oBookMarksButton.FlatStyle = FlatStyle.Flat ;
			oBookMarksButton.FlatAppearance.BorderSize = 0;

			myToolTip.SetToolTip(oBookMarksButton, "Bookmarks") ;

			oThumbnailsButton		= new Button();
			// Stacks the second button 5 pixels under the first: a top of 5, plus a height of 50,
			// plus a gap of 5 gives a top of 60.
			oThumbnailsButton.Top	= oBookMarksButton.Bottom + 5;
			oThumbnailsButton.Left	= PanelTop;
			oThumbnailsButton.Size	= ButtonSize ;
			oThumbnailsButton.Visible = true;


			boolthumbnails_Visible			= true;

			oThumbnailsButton.FlatStyle		= FlatStyle.Flat ;
			oThumbnailsButton.FlatAppearance.BorderSize = 0;

			
			oThumbnailsButton.Image	= (System.Drawing.Image)rmResourceManager.GetObject("thumbnailsInVisible");
			oThumbnailsButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter ;
			myToolTip.SetToolTip(oThumbnailsButton, "Thumbnails") ;
			
			oThumbnailsButton.Name	= "ThumbnailsButton";

			this.Height = 100;
		
			// Both buttons stay disabled with a gray background until EnableButtons is called.
			DisableButtons();
		
			//Add the bookmarks and thumbnails button...
			Controls.Add(oThumbnailsButton);
			Controls.Add(oBookMarksButton);
			initialized = true;
		}
		finally
		{
			if (!initialized)
			{
				this.Dispose(true);
			}
		}
	}
	#endregion
	#region Private & Public Methods
	#region **VisualChanges_for_NavigationPanel**
	internal void EnableButtons()
	{
		oBookMarksButton.Enabled = true ;
		oThumbnailsButton.Enabled = true ;

		// Light gray marks the bar as active; DisableButtons and ResetButtonImages set the
		// background back to Gray.
		this.BackColor = System.Drawing.Color.FromArgb(230,230,230);
	}

	internal void DisableButtons() 
	{
		//This method Disable the ButtonPanel
		oBookMarksButton.Enabled = false ;
		oThumbnailsButton.Enabled = false ;

		this.BackColor = System.Drawing.Color.Gray;
	}

	/// <summary>
	/// Removes the handlers that Attach added. Delegate equality compares target and method, so
	/// these new EventHandler instances match and remove the earlier ones.
	/// </summary>
	internal void DetachClickHandlers()
	{
		oBookMarksButton.Click -= new EventHandler(BookmarksClickHandler);
		oThumbnailsButton.Click -= new EventHandler(ThumbnailsClickHandler);
	}

	/// <summary>
	/// Highlights the button for the panel's visible pane and dims the other. With no attached
	/// panel, or with NavigationPane.None, it falls back to ResetButtonImages, which in that case
	/// leaves both flags unchanged.
	/// </summary>
	internal void UpdateActiveButton()
	{
		PdfNavigationPanel oNavPanel = oPdfNavigationPanel;

		if (oNavPanel != null && oNavPanel.VisibleNavigationPane==NavigationPane.Bookmark)
		{
			this.oBookMarksButton.Image	= (System.Drawing.Image)rmResourceManager.GetObject("bookmarksVisible");
			this.oThumbnailsButton.Image	= (System.Drawing.Image)rmResourceManager.GetObject("thumbnailsInVisible");
		
			this.BackColor = System.Drawing.Color.FromArgb(230,230,230);
			this.is_Expanded = true;
		}
		else if (oNavPanel != null && oNavPanel.VisibleNavigationPane==NavigationPane.PageThumbnail)
		{
			this.oThumbnailsButton.Image	= (System.Drawing.Image)rmResourceManager.GetObject("thumbnailsVisible");
			this.oBookMarksButton.Image		= (System.Drawing.Image)rmResourceManager.GetObject("bookmarksInVisible");

			this.BackColor = System.Drawing.Color.FromArgb(230,230,230);
			this.boolthumbnails_Visible = true;
		}
		else
		{
			this.ResetButtonImages();
		}
	}

	/// <summary>
	/// Restores both plain images and the gray background, then clears the flag for whichever pane
	/// the panel is showing. After bookmarks were visible, a later ThumbnailsButtonVisible = true
	/// therefore puts the thumbnails button in the top slot.
	/// </summary>
	internal void ResetButtonImages()
	{
		PdfNavigationPanel oNavPanel;
		this.BackColor = System.Drawing.Color.Gray;

		this.oBookMarksButton.Image = (System.Drawing.Image)rmResourceManager.GetObject("bookmarksInVisible");
		this.oThumbnailsButton.Image = (System.Drawing.Image)rmResourceManager.GetObject("thumbnailsInVisible");

		oNavPanel = oPdfNavigationPanel;
		if (oNavPanel != null && oNavPanel.VisibleNavigationPane==NavigationPane.Bookmark)
		{
			this.is_Expanded = false;
		}

		if (oNavPanel != null && oNavPanel.VisibleNavigationPane==NavigationPane.PageThumbnail)
		{
			this.boolthumbnails_Visible = false;
		}
	}
	#endregion

	internal bool ThumbnailsButtonVisible 
	{
		get 
		{
			return this.oThumbnailsButton.Visible;
		}
		set 
		{
			if (value == true)
			{
				boolthumbnails_Visible=true;
				this.oThumbnailsButton.Visible = true;
				// The position depends on is_Expanded: below the bookmarks button (top 60) or at
				// PanelTop (5).
				if (this.is_Expanded)
				{
					oThumbnailsButton.Top = oBookMarksButton.Bottom + 5;				
				}
				else
				{
					oThumbnailsButton.Top = PanelTop;
				}
				PdfNavigationPanel oNavPanel = oPdfNavigationPanel;

				// The highlighted image is kept only while thumbnails are the visible pane; with
				// no attached panel the current image is left as it is.
				if (oNavPanel != null && oNavPanel.VisibleNavigationPane!=NavigationPane.PageThumbnail)
				{
					this.oThumbnailsButton.Image	= (System.Drawing.Image)rmResourceManager.GetObject("thumbnailsInVisible");
				}
			}
			else
			{
				boolthumbnails_Visible=false;
				this.oThumbnailsButton.Visible = false;
			}
		}
	}

	internal event ThumbnailsClickedHandler ThumbnailsClicked;
	protected void OnThumbnailsClicked(object sender, System.EventArgs e)
	{
		// Copying the delegate to a local avoids calling null if the last subscriber leaves
		// between the check and the invocation.
		ThumbnailsClickedHandler handler = ThumbnailsClicked;
		if (handler != null)
		{
			handler(sender, e);
		}
	}

	internal event BookmarksClickedHandler BookmarksClicked;
	protected void OnBookmarksClicked(object sender, System.EventArgs e)
	{
		BookmarksClickedHandler handler = BookmarksClicked;
		if (handler != null)
		{
			handler(sender, e);
		}
	}

	/// <summary>
	/// Clicks do nothing until this runs. Each call adds another subscription, so a button raises
	/// its event once for every Attach not undone by DetachClickHandlers.
	/// </summary>
	internal void Attach(PdfNavigationPanel PdfNavigationPanel, PdfViewer PdfViewer )
	{
		this.oPdfNavigationPanel = PdfNavigationPanel;
		this.oPdfViewer = PdfViewer;
		this.oBookMarksButton.Click += new EventHandler(this.BookmarksClickHandler);
		this.oThumbnailsButton.Click += new EventHandler(this.ThumbnailsClickHandler);
	}		
	/// <summary>
	/// Subscriber exceptions are caught so they reach the viewer's exception path instead of the
	/// WinForms message loop; with no viewer set they are dropped.
	/// </summary>
	private void BookmarksClickHandler(object sender, System.EventArgs e)
	{
		try
		{
			this.OnBookmarksClicked(sender, e);
		}
		catch(Exception ex)
		{
			PdfViewer oViewer = this.oPdfViewer;
			if (oViewer != null)
			{
				oViewer.RaiseExceptionOccurred(ex);
			}
		}
	}
	private void ThumbnailsClickHandler(object sender, System.EventArgs e)
	{
		try
		{
			this.OnThumbnailsClicked(sender, e);
		}
		catch(Exception ex)
		{
			PdfViewer oViewer = this.oPdfViewer;
			if (oViewer != null)
			{
				oViewer.RaiseExceptionOccurred(ex);
			}
		}
	}
	#endregion

	internal delegate void BookmarksClickedHandler(object sender, System.EventArgs e);
	internal delegate void ThumbnailsClickedHandler(object sender, System.EventArgs e);
}

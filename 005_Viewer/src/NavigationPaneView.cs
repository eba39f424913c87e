/*
 * Hosts the content side of the navigation panel: a title label, a small minimize button, a
 * right-click menu for thumbnail size and bookmark text size, and the thumbnail and scroll
 * controls that fill the pane. The constructor stores the viewer, button bar and navigation panel.
 * SetShowPanelContents then builds the child controls and subscribes to the viewer's
 * NPScrollThumbnails event, which Dispose later removes. Mouse move, mouse leave and minimize
 * clicks are raised again as PaneMouseMoved, PaneMouseLeft and MinimizeClicked, and the wheel is
 * forwarded to the thumbnail control. The mouse, menu and button handlers catch exceptions and
 * hand them to the viewer's RaiseExceptionOccurred.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;
using ceTe.BelleTor.Viewer;

internal partial class NavigationPaneView : System.Windows.Forms.UserControl
{


    #region Private variable declarations

    private System.Windows.Forms.ToolTip myToolTip;

    private System.Resources.ResourceManager rmResourceManager;

    /// <summary>
    /// Its tooltip reads Minimize, and clicking it raises MinimizeClicked.
    /// </summary>
    private System.Windows.Forms.Button oRestoreButton;

    private System.Windows.Forms.ContextMenu NavigationContextMenu;
    private System.Windows.Forms.MenuItem EnlargeThumbnails;
    private System.Windows.Forms.MenuItem ReduceThumbnails;
    private System.Windows.Forms.MenuItem GoToBookmark;
    private System.Windows.Forms.MenuItem BookmarkTextSizeMenu;
    private System.Windows.Forms.MenuItem SmallTextSize;
    private System.Windows.Forms.MenuItem MediumTextSize;
    private System.Windows.Forms.MenuItem LargeTextSize;

    private NavigationButtonBar oButtonPanel;
    private System.Windows.Forms.Label TitleLabel;
    //Represents the scroll area of the show panel!
    private System.Windows.Forms.Control ScrollArea;

    private PdfViewer myPdfViewer;
    private PdfNavigationPanel myNavPanel;

    /// <summary>
    /// Static, so every NavigationPaneView shares one thumbnail size: enlarging or reducing in one
    /// pane changes what any other pane uses next. It starts at 180x150, and the two menu handlers
    /// keep it above 100 and below 1000 on each side.
    /// </summary>
    private static System.Drawing.Size ScaledVisibleThumbnailSize = new Size(180, 150);

    private ThumbnailControl myThumbsControl;
    private NavigationScrollPanel myScrollPanel;

    #endregion

    internal event MouseEventHandler PaneMouseMoved;
    /// <summary>
    /// The local copy guards against the handler list emptying between the null check and the call;
    /// the other two events use the same pattern.
    /// </summary>
    protected void OnMouseMoved(object sender, MouseEventArgs e)
    {
        MouseEventHandler handler = PaneMouseMoved;
        if (handler != null)
        {
            handler(sender, e);
        }
    }

    internal event EventHandler PaneMouseLeft;
    protected void OnMouseLeft(object sender, System.EventArgs e)
    {
        EventHandler handler = PaneMouseLeft;
        if (handler != null)
        {
            handler(sender, e);
        }
    }

    internal event MinimizeClickedHandler MinimizeClicked;
    protected void OnMinimizeClicked(object sender, System.EventArgs e)
    {
        MinimizeClickedHandler handler = MinimizeClicked;
        if (handler != null)
        {
            handler(sender, e);
        }
    }

    /// <summary>
    /// Shows the minimize button when the argument is true and hides it when false.
    /// </summary>
    internal void SetRestoreButtonVisible(bool UnSetRestoreButtonProperties)
    {
        this.oRestoreButton.Visible = UnSetRestoreButtonProperties;
    }

    /// <summary>
    /// Returns the pane to its empty state: gray background, blank title, and the scroll and
    /// thumbnail controls disposed. The fields are set to null after disposal, so a second call
    /// skips those controls.
    /// </summary>
    internal void ResetView()
    {
        Color oColor = Color.Gray;
        this.BackColor = oColor;

        this.TitleLabel.Text = "";

        NavigationScrollPanel scrollPanel = this.myScrollPanel;
        if (scrollPanel != null)
        {
            scrollPanel.Dispose();
            myScrollPanel = null;
        }

        ThumbnailControl thumbnails = this.myThumbsControl;
        if (thumbnails != null)
        {
            thumbnails.Dispose();
            myThumbsControl = null;
        }
    }

    /// <summary>
    /// Dispose goes through here, so disposal and ResetView release the same child controls.
    /// </summary>
    private void DisposeControls()
    {
        ResetView();
    }

    internal NavigationPaneView(PdfViewer MyPdfViewer, NavigationButtonBar MyButtonPanel, PdfNavigationPanel MyNavigationPanel)
    {
        // A failure anywhere in SetShowPanelContents, including a null viewer when subscribing to
        // NPScrollThumbnails, disposes the half-built control before the exception propagates.
        bool initialized = false;
        try
        {
            myPdfViewer = MyPdfViewer;
            oButtonPanel = MyButtonPanel;
            myNavPanel = MyNavigationPanel;
            SetShowPanelContents();
            initialized = true;
        }
        finally
        {
            if (!initialized)
            {
                base.Dispose(true);
            }
        }
    }

    /// <summary>
    /// Builds the child controls and menus and attaches the event handlers; the constructor calls
    /// it. ScrollArea starts null here and must be assigned before ShowPanel_MouseWheel can act on
    /// a wheel event.
    /// </summary>
    private void SetShowPanelContents()
    {
        rmResourceManager = new System.Resources.ResourceManager("ceTe.BelleTor.Viewer.ViewerForNET", System.Reflection.Assembly.GetExecutingAssembly());
        ScrollArea = null;

        this.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
        this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnShowPanelMouseMove);
        this.MouseLeave += new EventHandler(this.OnMouseLeave);
        this.Load += new EventHandler(this.OnShowPanelLoad);

        this.TitleLabel = new Label();
        TitleLabel.AutoSize = false;
        TitleLabel.Left = 0;

        TitleLabel.Top = 25;
        TitleLabel.Height = 26;
        TitleLabel.Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold, GraphicsUnit.Pixel);
        TitleLabel.Name = "TitleLabel";

        this.Controls.Add(TitleLabel);

        // The wheel is routed through ShowPanel_MouseWheel, which filters by modifier keys and
        // pointer position before the thumbnails see it.
        this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.ShowPanel_MouseWheel);

        this.oRestoreButton = new Button();
        oRestoreButton.Name = "RestoreButton";
        this.oRestoreButton.Size = new Size(15, 15);
        this.oRestoreButton.Top = 18;
        this.oRestoreButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.oRestoreButton.FlatAppearance.BorderSize = 1;
        this.oRestoreButton.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
        this.oRestoreButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.oRestoreButton.Image = (System.Drawing.Image)rmResourceManager.GetObject("NavigationPanelMinimize");
        this.oRestoreButton.Click += new EventHandler(this.OnRestoreButtonClick);
        this.Controls.Add(this.oRestoreButton);
        // Moves the button to the top of the z-order, above the title label added earlier.
        this.oRestoreButton.BringToFront();

        this.Resize += new System.EventHandler(OnShowPanelResize);

        this.myToolTip = new System.Windows.Forms.ToolTip();
        myToolTip.SetToolTip(this.oRestoreButton, "Minimize");

        this.EnlargeThumbnails = new System.Windows.Forms.MenuItem("Enlarge Page Thumbnails");
        this.EnlargeThumbnails.Click += new EventHandler(this.ShowPanel_EnlargeThumb);
        this.EnlargeThumbnails.Name = "EnlargeThumbnailsItem";

        this.ReduceThumbnails = new System.Windows.Forms.MenuItem("Reduce Page Thumbnails");
        this.ReduceThumbnails.Click += new EventHandler(this.ShowPanel_ReduceThumb);
        this.ReduceThumbnails.Name = "ReduceThumbnailsItem";

        this.GoToBookmark = new System.Windows.Forms.MenuItem("Go to Bookmark");
        this.GoToBookmark.Click += new EventHandler(this.ShowPanel_Bookmark);
        this.GoToBookmark.Name = "GoToBookmarkMenu";

        this.SmallTextSize = new System.Windows.Forms.MenuItem("Small");
        this.SmallTextSize.Click += new EventHandler(this.OnSmallTextSizeClick);
        this.SmallTextSize.Name = "SmallTextSize";

        this.MediumTextSize = new System.Windows.Forms.MenuItem("Medium");
        this.MediumTextSize.Click += new EventHandler(this.OnMediumTextSizeClick);
        // Medium starts checked as the default bookmark text size.
        this.MediumTextSize.Checked = true;
        this.MediumTextSize.Name = "MediumTextSize";

        this.LargeTextSize = new System.Windows.Forms.MenuItem("Large");
        this.LargeTextSize.Click += new EventHandler(this.OnLargeTextSizeClick);
        this.LargeTextSize.Name = "LargeTextSize";

        this.BookmarkTextSizeMenu = new System.Windows.Forms.MenuItem("Text Size");
        this.BookmarkTextSizeMenu.Name = "BookmarkTextSizeMenu";
        this.BookmarkTextSizeMenu.MenuItems.Add(this.SmallTextSize);
        this.BookmarkTextSizeMenu.MenuItems.Add(this.MediumTextSize);
        this.BookmarkTextSizeMenu.MenuItems.Add(this.LargeTextSize);

        this.NavigationContextMenu = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] {
            this.EnlargeThumbnails,
            this.ReduceThumbnails,
            this.GoToBookmark,
            this.BookmarkTextSizeMenu });
        this.NavigationContextMenu.Name = "NavigationPanelContextMenu";

        // Dispose removes this subscription; while it is attached, the viewer's event list keeps a
        // reference to this pane.
        this.myPdfViewer.NPScrollThumbnails += new PdfViewer.NPScrollThumbnailsEventHandler(OnNPScrollThumbnails);

    }

    /// <summary>
    /// Load fires the first time the control is shown, so if ResetView ran before that, its gray
    /// background is replaced with light gray here.
    /// </summary>
    private void OnShowPanelLoad(object sender, EventArgs e)
    {
        Color oColor = Color.FromArgb(230, 230, 230);
        this.BackColor = oColor;
    }

    #region ShowPanel Context Menu

    private void ShowPanel_EnlargeThumb(object sender, System.EventArgs e)
    {
        PdfViewer oPdfViewer;
        System.Exception ex = null;
        try
        {
            // Grows by 20 percent with truncation, so 180x150 becomes 216x180. Growth stops once
            // either side would reach 1000: from 924x770 the next step is 1108x924, so the size
            // stays and the Enlarge item is disabled. A successful step re-enables Reduce.
            System.Drawing.Size ScaledSize = new Size((int)(ScaledVisibleThumbnailSize.Width * 1.2), (int)(ScaledVisibleThumbnailSize.Height * 1.2));
            if (ScaledSize.Width < 1000 && ScaledSize.Height < 1000)
            {
                ScaledVisibleThumbnailSize = ScaledSize;
                ReduceThumbnails.Enabled = true;
            }
            else
            {
                EnlargeThumbnails.Enabled = false;
            }

            // The thumbnail control is disposed even when the size did not change, and
            // AdjustShowPanelThumbnailSize then receives the pane's current size. myThumbsControl
            // must be set here, or the resulting exception goes to the viewer.
            myThumbsControl.Dispose();
            myThumbsControl = null;

            System.Drawing.Size ShowPanelSize = this.Size;
            AdjustShowPanelThumbnailSize(ShowPanelSize);
        }
        catch (System.Exception exception)
        {
            ex = exception;
            oPdfViewer = myPdfViewer;
            if (oPdfViewer != null)
            {
                oPdfViewer.RaiseExceptionOccurred(ex);
            }
        }
    }

    private void ShowPanel_ReduceThumb(object sender, System.EventArgs e)
    {
        PdfViewer oPdfViewer;
        System.Exception ex = null;
        try
        {
            // Shrinks by 20 percent with truncation and needs both sides above 100. From the
            // default 180x150, one step gives 144x120. The next step would give 115x96, so the
            // height check fails, the size stays and Reduce is disabled. A successful step
            // re-enables Enlarge.
            System.Drawing.Size ScaledSize = new Size((int)(ScaledVisibleThumbnailSize.Width * 0.8), (int)(ScaledVisibleThumbnailSize.Height * 0.8));
            if (ScaledSize.Width > 100 && ScaledSize.Height > 100)
            {
                ScaledVisibleThumbnailSize = ScaledSize;
                EnlargeThumbnails.Enabled = true;
            }
            else
            {
                ReduceThumbnails.Enabled = false;
            }
            myThumbsControl.Dispose();
            myThumbsControl = null;

            System.Drawing.Size ShowPanelSize = this.Size;
            AdjustShowPanelThumbnailSize(ShowPanelSize);
        }
        catch (System.Exception exception)
        {
            ex = exception;
            oPdfViewer = myPdfViewer;
            if (oPdfViewer != null)
            {
                oPdfViewer.RaiseExceptionOccurred(ex);
            }
        }
    }

    private void ShowPanelMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        PdfViewer oPdfViewer;
        try
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The event coordinates are taken as relative to the thumbnail control and shifted
                // by its offset into this control's space. For example, a click at (10, 20) on
                // thumbnails placed at (0, 60) shows the menu at (10, 80).
                Point p = new Point(myThumbsControl.Left + e.X, myThumbsControl.Top + e.Y);
                this.NavigationContextMenu.Show(this, p);
            }
        }
        catch (System.Exception ex)
        {
            oPdfViewer = myPdfViewer;
            if (oPdfViewer != null)
            {
                oPdfViewer.RaiseExceptionOccurred(ex);
            }
        }
    }

    /// <summary>
    /// Ignores the wheel when no thumbnail control exists, as after ResetView.
    /// </summary>
    private void OnShowPanelMouseWheel(System.Windows.Forms.MouseEventArgs e)
    {
        PdfViewer oPdfViewer;
        try
        {
            ThumbnailControl thumbnails = this.myThumbsControl;
            if (thumbnails != null)
            {
                thumbnails.Navigate(e);
            }
        }
        catch (System.Exception ex)
        {
            oPdfViewer = myPdfViewer;
            if (oPdfViewer != null)
            {
                oPdfViewer.RaiseExceptionOccurred(ex);
            }
        }
    }
    #endregion

    private void ShowPanel_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        PdfViewer oPdfViewer;
        try
        {
            // Zooming will occur (not scrolling)
            if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift)
            {
                // Reached only when the held modifiers are not exactly Control and not exactly
                // Shift, so combinations such as Control+Shift pass. The wheel goes to the
                // thumbnails only when the pointer is left of ScrollArea's right edge and below
                // its top. If ScrollArea is null, the dereference throws and the exception is
                // handed to the viewer.
                Point location = e.Location;
                if (location.X < ScrollArea.Right)
                {
                    location = e.Location;
                    if (location.Y > ScrollArea.Top)
                    {
                        this.OnShowPanelMouseWheel(e);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            oPdfViewer = myPdfViewer;
            if (oPdfViewer != null)
            {
                oPdfViewer.RaiseExceptionOccurred(ex);
            }
        }
    }

    private void OnRestoreButtonClick(object sender, EventArgs e)
    {
        try
        {
            // The original sender, the restore button, is passed through to MinimizeClicked
            // subscribers.
            this.OnMinimizeClicked(sender, e);
        }
        catch (System.Exception ex)
        {
            PdfViewer oPdfViewer = myPdfViewer;
            if (oPdfViewer != null)
            {
                oPdfViewer.RaiseExceptionOccurred(ex);
            }
        }
    }

    private void OnShowPanelMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        PdfViewer oPdfViewer;
        try
        {
            // Raised again with this pane as the sender instead of the original sender.
            this.OnMouseMoved(this, e);
        }
        catch (System.Exception ex)
        {
            oPdfViewer = myPdfViewer;
            if (oPdfViewer != null)
            {
                oPdfViewer.RaiseExceptionOccurred(ex);
            }
        }
    }

    private void OnMouseLeave(object sender, EventArgs e)
    {
        PdfViewer oPdfViewer;
        try
        {
            OnMouseLeft(this, e);
        }
        catch (System.Exception ex)
        {
            oPdfViewer = myPdfViewer;
            if (oPdfViewer != null)
            {
                oPdfViewer.RaiseExceptionOccurred(ex);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The viewer's scroll event is released first, then ResetView disposes the thumbnail and
        // scroll controls. Base disposal then runs in the finally block even if that cleanup throws.
        if (disposing == true)
        {
            try
            {
                if (myPdfViewer != null)
                {
                    myPdfViewer.NPScrollThumbnails -= new PdfViewer.NPScrollThumbnailsEventHandler(OnNPScrollThumbnails);
                }
                this.DisposeControls();
            }
            finally
            {
                base.Dispose(true);
            }
            return;
        }
        // Finalizer path: no child controls or viewer events are touched, only base cleanup.
        base.Dispose(false);
    }

    internal delegate void MinimizeClickedHandler(object sender, System.EventArgs e);
}

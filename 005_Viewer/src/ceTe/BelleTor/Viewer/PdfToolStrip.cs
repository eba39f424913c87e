/*
 * Hosts a WinForms ToolStrip inside a Control and binds it to one PdfViewer at a time. The strip
 * holds navigation, zoom, tool, page-layout, print and find items. The constructor builds every
 * item through InitializeComponent, InitializeItems and InitializeZoomLevels, and leaves them
 * disabled until a viewer is bound. AssociateToPdfViewer stores the viewer, re-enables Open and
 * subscribes to the viewer's toolstrip events. EnableToolStripItems turns the items and their
 * click, key and mouse handlers on or off together. DetachViewer undoes AttachEvents and clears
 * the viewer; it runs on re-association, on the viewer's dispose event and when this control is
 * disposed.
 */
namespace ceTe.BelleTor.Viewer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// A toolstrip component containing all basic tools and functionality for the PdfViewer
    /// </summary>
    [ToolboxItem(true)]
    [DisplayName("PdfToolStrip for BelleTor Viewer for .NET 3.5")]
    [ToolboxBitmap(typeof(PdfToolStrip), "Toolbar.bmp")]
    [Description("PdfToolStrip for PDF Viewer for WinForms(Managed).")]
    public partial class PdfToolStrip : Control
    {
        /// <summary>
        /// One-shot flag for the zoom box. zoomTextBox_Enter sets it when focus arrives through a
        /// left mouse press, and zoomTextBox_MouseDown clears it after reselecting the text.
        /// </summary>
        private bool paste;
        /// <summary>
        /// The same one-shot flag for pageNumberTextBox. It is set in pageNumberTextBox_Enter on a
        /// left-button focus and consumed in pageNumberTextBox_MouseDown.
        /// </summary>
        private bool selectAll;
        /// <summary>
        /// The single bound viewer, or null while detached. openDocument_Click and the catch blocks
        /// test it for null before calling into it, and DetachViewer needs it to unsubscribe before
        /// it clears it.
        /// </summary>
        private PdfViewer viewer;
        /// <summary>
        /// Backing value for ToolStripVisible, held apart from Control.Visible, which the setter
        /// also writes.
        /// </summary>
        private bool toolStripVisible;
        /// <summary>
        /// Created in InitializeComponent before any item is built, because InitializeItems loads
        /// every button image from it by key.
        /// </summary>
        private ResourceManager resources;
        /// <summary>
        /// Besides Open, Print and the zoom drop-down, the zoom box, page box and total-pages label
        /// are the only items set to Overflow.Never, so they stay on the strip at any width.
        /// </summary>
        private ToolStripTextBox zoomTextBox;
        private ToolStripTextBox pageNumberTextBox;
        private ToolStripLabel totalPagesLabel;
        private ToolStripSeparator separator1;
        /// <summary>
        /// Drop-down next to the zoom box whose menu holds the fit entries and the fixed
        /// percentages. InitializeZoomLevels fills it, and EnableToolStripItems wires its
        /// DropDownItemClicked event.
        /// </summary>
        private ToolStripDropDownButton zoomLevelsButton;
        private ToolStripMenuItem actualSizeMenuItem;
        private ToolStripMenuItem fitPageMenuItem;
        /// <summary>
        /// Exposed to the rest of the assembly through the internal FitWidthMenuItem and
        /// FitHeightMenuItem properties.
        /// </summary>
        private ToolStripMenuItem fitWidthMenuItem;
        private ToolStripMenuItem fitHeightMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// One menu item per fixed zoom percentage from 10% to 6400%. InitializeZoomLevels gives
        /// each one only a Text and a size.
        /// </summary>
        private ToolStripMenuItem zoom10MenuItem;
        private ToolStripMenuItem zoom25MenuItem;
        private ToolStripMenuItem zoom50MenuItem;
        private ToolStripMenuItem zoom75MenuItem;
        private ToolStripMenuItem zoom100MenuItem;
        private ToolStripMenuItem zoom125MenuItem;
        private ToolStripMenuItem zoom200MenuItem;
        private ToolStripMenuItem zoom300MenuItem;
        private ToolStripMenuItem zoom400MenuItem;
        private ToolStripMenuItem zoom600MenuItem;
        private ToolStripMenuItem zoom800MenuItem;
        private ToolStripMenuItem zoom1200MenuItem;
        private ToolStripMenuItem zoom1600MenuItem;
        private ToolStripMenuItem zoom3200MenuItem;
        private ToolStripMenuItem zoom6400MenuItem;
        private ToolStripSeparator separator4;
        private ToolStripSeparator separator5;
        /// <summary>
        /// The only button whose Click is wired at construction and never removed, so its Enabled
        /// flag alone decides whether a click reaches openDocument_Click.
        /// </summary>
        private ToolStripButton buttonOpen;
        private ToolStripButton buttonFirstPage;
        private ToolStripButton buttonPreviousPage;
        private ToolStripButton buttonNextPage;
        private ToolStripButton buttonLastPage;
        private ToolStripButton buttonZoomIn;
        private ToolStripButton buttonZoomOut;
        private ToolStripButton buttonMarqueeZoom;
        private ToolStripButton buttonRotateClockwise;
        private ToolStripButton buttonRotateCounterClockwise;
        private ToolStripButton buttonPan;
        private ToolStripButton buttonSinglePage;
        private ToolStripButton buttonSingleContinuous;
        private ToolStripButton buttonTwoPageContinuous;
        private ToolStripButton buttonTwoPage;
        private ToolStripSeparator separator3;
        /// <summary>
        /// Docked at the top of this control. The internal ToolStrip setter can replace it,
        /// swapping it in the Controls collection.
        /// </summary>
        private ToolStrip toolStrip;
        /// <summary>
        /// Disabled at construction and again in DetachViewer. EnableToolStripItems wires their
        /// Click handlers but never changes their Enabled state.
        /// </summary>
        private ToolStripButton buttonPrevView;
        private ToolStripButton buttonNextView;
        private ToolStripButton buttonImageSelect;
        private ToolStripButton buttonTextSelect;
        private ToolStripButton buttonPrint;
        private ToolStripButton buttonFind;
        private ToolStripSeparator separator2;
        private ToolStripSeparator separator1_1;
        /// <summary>
        /// Separates the four fit entries from the percentage entries in the zoom drop-down.
        /// </summary>
        private ToolStripSeparator zoomMenuSeparator;

        /// <summary>
        /// Default constructor for PdfToolStrip
        /// </summary>
        public PdfToolStrip()
		{
            // Records whether InitializeComponent finished. If it threw, the finally block
            // disposes the partly built control and the exception still propagates to the caller.
            bool _continue = false;
			try {
                this.InitializeComponent();
                _continue = true;
			}
            finally {
                if (!_continue) {
                    // Calls the base Dispose directly, which skips this class's override and with
                    // it EndInit and DetachViewer; no viewer can be bound yet at this point.
                    base.Dispose(true);
                }
            }
		}

        /// <summary>
        /// Associates the PdfToolStrip to the PdfViewer. Must be called before using other PdfToolStrip functionality.
        /// </summary>
        /// <param name="pdfViewer">The PdfViewer to associate this PdfToolStrip to.</param>
        public void AssociateToPdfViewer(PdfViewer pdfViewer)
        {
            // Binding the same viewer again does nothing, so its events are not subscribed twice.
            // Passing null detaches any current viewer and leaves the strip unbound with its items
            // disabled.
            if (this.viewer != pdfViewer)
            {
                if (this.viewer != null)
                {
                    // Unsubscribes from the old viewer, clears its button colors and disables the
                    // items before the new viewer is bound.
                    this.DetachViewer();
                }
                if (pdfViewer != null)
                {
                    // Assigned before InitToolStrip and AttachEvents run. AttachEvents
                    // dereferences this field without a null test, so it must not run first.
                    this.viewer = pdfViewer;
                    this.InitToolStrip();
                    // EnableToolStripItems(false) turns Open off both at construction and in
                    // DetachViewer, so it is switched back on here once a viewer exists to handle
                    // the click.
                    this.buttonOpen.Enabled = true;
                    // Subscribes last, after the strip has been set up for the new viewer.
                    this.AttachEvents();
                }
            }
        }

        /// <summary>
        /// Detaches the toolstrip from the PdfViewer when the PdfViewer is disposed.
        /// </summary>
        public void DisposePdfToolStrip(object sender, EventArgs e)
        {
            // Subscribed to the viewer's ToolStripDispose event in AttachEvents. DetachViewer
            // removes this same handler from that event while it runs, and clears the viewer.
            this.DetachViewer();
        }

        /// <summary>
        /// Gets the underlying ToolStrip component.
        /// </summary>
        [Browsable(false)]
        public ToolStrip ToolStrip
        {
            get { return this.toolStrip; }
            internal set
            {
                // Removes the current strip from Controls before adding the replacement, so only
                // one strip is hosted at a time.
                this.Controls.Remove(this.toolStrip);
                this.toolStrip = value;
                this.Controls.Add(value);
            }
        }

        /// <summary>
        /// Called only from Dispose(true). Detaching removes this control's handlers from the
        /// viewer's events, so the viewer no longer refers to a disposed strip.
        /// </summary>
        private void EndInit()
        {
            this.DetachViewer();
        }

        /// <summary>
        /// The setter writes both the backing field and Control.Visible. The getter returns only
        /// the field, so a change made directly to Visible is not seen here.
        /// </summary>
        internal bool ToolStripVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.toolStripVisible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.toolStripVisible = value;
                this.Visible = value;
            }
        }

        /// <summary>
        /// Give other classes in the assembly access to the Fit Width and Fit Height menu entries.
        /// </summary>
        internal ToolStripMenuItem FitWidthMenuItem
        {
            get { return this.fitWidthMenuItem; }
        }

        internal ToolStripMenuItem FitHeightMenuItem
        {
            get { return this.fitHeightMenuItem; }
        }

        internal void DetachViewer()
        {
            // The null test makes repeated calls do nothing after the first. For example, a viewer
            // dispose event followed by this control's own Dispose detaches only once.
            if (this.viewer != null)
            {
                // EnableToolStripItems never touches the view-history buttons, so they are
                // disabled here explicitly.
                this.buttonPrevView.Enabled = false;
                this.buttonNextView.Enabled = false;
                // Returns the layout, pan, text-select and marquee buttons to their default back
                // color, dropping any color given to them while a viewer was bound.
                this.buttonSingleContinuous.ResetBackColor();
                this.buttonSinglePage.ResetBackColor();
                this.buttonTwoPage.ResetBackColor();
                this.buttonTwoPageContinuous.ResetBackColor();
                this.buttonPan.ResetBackColor();
                this.buttonTextSelect.ResetBackColor();
                this.buttonMarqueeZoom.ResetBackColor();
                // Disables every button and box and resets the page box to 0 and the label to / 0.
                // It also clears the zoom box and removes the item handlers that
                // EnableToolStripItems(true) added.
                this.EnableToolStripItems(false);
                // Each removal mirrors a subscription in AttachEvents that names the same method,
                // so the delegates compare equal and are removed. An event added to one list must
                // be added to the other.
                this.viewer.ToolStripPdfDocumentOpened -= new PdfViewer.PdfDocumentOpenedEventHandler(this.RefreshToolStrip);
                this.viewer.ToolStripPdfDocumentClosed -= new PdfViewer.PdfDocumentClosedEventHandler(this.ResetToolStrip);
                this.viewer.ToolStripPageChanged -= new PdfViewer.PageChangedEventHandler(this.RefreshToolStrip);
                this.viewer.ToolStripCursorModeChanged -= new PdfViewer.CursorModeChangedEventHandler(this.RefreshToolStrip);
                this.viewer.ToolStripPageModeChanged -= new PdfViewer.PageModeChangedEventHandler(this.RefreshToolStrip);
                this.viewer.ToolStripZoomValueChanged -= new PdfViewer.ZoomValueChangedEventHandler(this.RefreshToolStrip);
                this.viewer.ToolStripViewChanged -= new PdfViewer.ViewChangedEventHandler(this.RefreshToolStrip);
                this.viewer.ToolStripDispose -= new PdfViewer.ToolStripDisposeHandler(this.DisposePdfToolStrip);
                // Cleared last, because the removals above still need the reference.
                this.viewer = null;
            }
        }

        /// <summary>
        /// Wired once in InitializeItems, so the click can come in while no viewer is bound; the
        /// null test turns such a click into a no-op.
        /// </summary>
        private void openDocument_Click(object sender, EventArgs e)
        {
            PdfViewer pdfViewer;
            try
            {
                pdfViewer = this.viewer;
                if (pdfViewer != null)
                {
                    // The viewer does the actual opening; the strip only forwards the click and
                    // its arguments.
                    pdfViewer.OpenButton_Click(sender, e);
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the viewer are passed to its RaiseExceptionOccurred instead of
                // reaching the WinForms message loop. With no viewer bound, the exception is
                // dropped.
                pdfViewer = this.viewer;
                if (pdfViewer != null)
                {
                    pdfViewer.RaiseExceptionOccurred(exception);
                }
            }
        }

        /// <summary>
        /// Runs on every mouse press in the page box. When the press is the one that gave the box
        /// focus, Enter has already set selectAll; this handler selects the whole number again and
        /// clears the flag, so later clicks place the caret normally.
        /// </summary>
        private void pageNumberTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            PdfViewer pdfViewer;
            try
            {
                if (this.selectAll)
                {
                    this.pageNumberTextBox.SelectAll();
                    this.selectAll = false;
                }
            }
            catch (Exception exception)
            {
                pdfViewer = this.viewer;
                if (pdfViewer != null)
                {
                    pdfViewer.RaiseExceptionOccurred(exception);
                }
            }
        }

        /// <summary>
        /// Selects the whole page number on any focus. Keyboard focus, such as Tab, needs nothing
        /// more. A left-click focus also sets selectAll so the MouseDown that follows repeats the
        /// selection.
        /// </summary>
        private void pageNumberTextBox_Enter(object sender, EventArgs e)
        {
            PdfViewer pdfViewer;
            try
            {
                this.pageNumberTextBox.SelectAll();
                // Control.MouseButtons reads the live button state. The equality test is true only
                // while the left button alone is held as focus arrives.
                if (Control.MouseButtons == MouseButtons.Left)
                {
                    this.selectAll = true;
                }
            }
            catch (Exception exception)
            {
                pdfViewer = this.viewer;
                if (pdfViewer != null)
                {
                    pdfViewer.RaiseExceptionOccurred(exception);
                }
            }
        }

        /// <summary>
        /// Works like pageNumberTextBox_MouseDown for the zoom box, using the paste field as its
        /// flag. Errors go to the viewer's RaiseExceptionOccurred when one is bound.
        /// </summary>
        private void zoomTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            PdfViewer pdfViewer;
            try
            {
                // Consumes the flag set in zoomTextBox_Enter, so only the first click after focus
                // selects all the text.
                if (this.paste)
                {
                    this.zoomTextBox.SelectAll();
                    this.paste = false;
                }
            }
            catch (Exception exception)
            {
                pdfViewer = this.viewer;
                if (pdfViewer != null)
                {
                    pdfViewer.RaiseExceptionOccurred(exception);
                }
            }
        }

        /// <summary>
        /// Turns a zoom factor into a percentage and rounds it more coarsely as it grows: two
        /// decimals below 10, one decimal between 10 and 100, and a whole number otherwise. For
        /// example, 0.054321 gives 5.4321 and then 5.43, 0.33333 gives 33.3, and 1.23456 gives 123.
        /// The result is in percent, not a factor.
        /// </summary>
        private float GetRoundedValueFloat(float value)
        {
            // The float is widened to double before the multiplication. Math.Round works on the
            // double, and each branch narrows the rounded result back to float.
            double percent = value * 100.0;
            if (percent < 10.0)
            {
                value = (float) Math.Round(percent, 2);
                return value;
            }
            // A percentage of exactly 10 or exactly 100 matches neither of the first two tests and
            // falls through to whole-number rounding, which returns it unchanged. Negative input
            // always takes the two-decimal branch.
            if ((percent < 100.0) && (percent > 10.0))
            {
                value = (float) Math.Round(percent, 1);
                return value;
            }
            // Math.Round without a MidpointRounding argument rounds an exact half to the nearest
            // even value, so 122.5 would give 122 and 123.5 would give 124.
            value = (float) Math.Round(percent, 0);
            return value;
        }

        /// <summary>
        /// Requires viewer to be non-null; AssociateToPdfViewer calls it only after assigning one.
        /// Six viewer events share RefreshToolStrip, the closed event goes to ResetToolStrip, and
        /// the dispose event goes to DisposePdfToolStrip. Handlers left attached would keep this
        /// strip reachable from the viewer, so this list must match DetachViewer entry for entry.
        /// </summary>
        private void AttachEvents()
        {
            this.viewer.ToolStripPdfDocumentOpened += new PdfViewer.PdfDocumentOpenedEventHandler(this.RefreshToolStrip);
            this.viewer.ToolStripPdfDocumentClosed += new PdfViewer.PdfDocumentClosedEventHandler(this.ResetToolStrip);
            this.viewer.ToolStripPageChanged += new PdfViewer.PageChangedEventHandler(this.RefreshToolStrip);
            this.viewer.ToolStripCursorModeChanged += new PdfViewer.CursorModeChangedEventHandler(this.RefreshToolStrip);
            this.viewer.ToolStripPageModeChanged += new PdfViewer.PageModeChangedEventHandler(this.RefreshToolStrip);
            this.viewer.ToolStripZoomValueChanged += new PdfViewer.ZoomValueChangedEventHandler(this.RefreshToolStrip);
            this.viewer.ToolStripViewChanged += new PdfViewer.ViewChangedEventHandler(this.RefreshToolStrip);
            this.viewer.ToolStripDispose += new PdfViewer.ToolStripDisposeHandler(this.DisposePdfToolStrip);
        }

        /// <summary>
        /// Clears both focus flags and sets the host control's size, 35-pixel minimum height and
        /// top-left anchoring. It then opens the ViewerForNET resource set of this assembly and
        /// builds the items. The ResourceManager must exist before InitializeItems reads images
        /// from it. GetObject returns null for a missing key, which leaves that button without an
        /// image.
        /// </summary>
        private void InitializeComponent()
        {
            this.paste = false;
            this.selectAll = false;
            this.Size = new Size(100, 35);
            this.MinimumSize = new Size(40, 35);
            base.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            this.resources = new ResourceManager("ceTe.BelleTor.Viewer.ViewerForNET", System.Reflection.Assembly.GetExecutingAssembly());
            this.InitializeItems();
        }

        /// <summary>
        /// Creates every item first, then configures the strip and each item. It ends with
        /// EnableToolStripItems(false), so a newly built strip shows 0 of 0 pages and every button
        /// and box is disabled until a viewer is bound.
        /// </summary>
        private void InitializeItems()
        {
            this.toolStrip = new ToolStrip();
            this.pageNumberTextBox = new ToolStripTextBox();
            this.zoomTextBox = new ToolStripTextBox();
            this.totalPagesLabel = new ToolStripLabel();
            this.separator1 = new ToolStripSeparator();
            this.zoomLevelsButton = new ToolStripDropDownButton();
            this.actualSizeMenuItem = new ToolStripMenuItem();
            this.fitPageMenuItem = new ToolStripMenuItem();
            this.fitWidthMenuItem = new ToolStripMenuItem();
            this.fitHeightMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.zoomMenuSeparator = new ToolStripSeparator();
            this.separator1_1 = new ToolStripSeparator();
            this.separator2 = new ToolStripSeparator();
            this.zoom10MenuItem = new ToolStripMenuItem();
            this.zoom25MenuItem = new ToolStripMenuItem();
            this.zoom50MenuItem = new ToolStripMenuItem();
            this.zoom75MenuItem = new ToolStripMenuItem();
            this.zoom100MenuItem = new ToolStripMenuItem();
            this.zoom125MenuItem = new ToolStripMenuItem();
            this.zoom200MenuItem = new ToolStripMenuItem();
            this.zoom300MenuItem = new ToolStripMenuItem();
            this.zoom400MenuItem = new ToolStripMenuItem();
            this.zoom600MenuItem = new ToolStripMenuItem();
            this.zoom800MenuItem = new ToolStripMenuItem();
            this.zoom1200MenuItem = new ToolStripMenuItem();
            this.zoom1600MenuItem = new ToolStripMenuItem();
            this.zoom3200MenuItem = new ToolStripMenuItem();
            this.zoom6400MenuItem = new ToolStripMenuItem();
            this.buttonOpen = new ToolStripButton();
            this.buttonPrevView = new ToolStripButton();
            this.buttonNextView = new ToolStripButton();
            this.buttonFirstPage = new ToolStripButton();
            this.buttonPreviousPage = new ToolStripButton();
            this.buttonNextPage = new ToolStripButton();
            this.buttonLastPage = new ToolStripButton();
            this.buttonZoomIn = new ToolStripButton();
            this.buttonZoomOut = new ToolStripButton();
            this.buttonMarqueeZoom = new ToolStripButton();
            this.buttonRotateClockwise = new ToolStripButton();
            this.buttonRotateCounterClockwise = new ToolStripButton();
            this.buttonPan = new ToolStripButton();
            this.buttonTextSelect = new ToolStripButton();
            this.buttonImageSelect = new ToolStripButton();
            this.buttonSinglePage = new ToolStripButton();
            this.buttonSingleContinuous = new ToolStripButton();
            this.buttonTwoPage = new ToolStripButton();
            this.buttonTwoPageContinuous = new ToolStripButton();
            this.buttonPrint = new ToolStripButton();
            this.buttonFind = new ToolStripButton();
            this.separator3 = new ToolStripSeparator();
            this.separator5 = new ToolStripSeparator();
            this.separator4 = new ToolStripSeparator();
            // Layout is suspended while dozens of properties change and resumed once at the end,
            // so the strip is measured a single time.
            this.SuspendLayout();
            this.toolStrip.BackColor = SystemColors.MenuBar;
            this.toolStrip.AutoSize = true;
            // The array order is the left-to-right order on the strip, with separators between the
            // file, page, tool, zoom, rotate, layout and find groups.
            ToolStripItem[] items = new ToolStripItem[] { this.buttonOpen, this.separator3, this.buttonPrint, this.separator5, this.buttonFirstPage, this.buttonPreviousPage, this.buttonNextPage, this.buttonLastPage, this.pageNumberTextBox, this.totalPagesLabel, this.buttonPrevView, this.buttonNextView, this.separator1_1, this.buttonPan, this.buttonTextSelect, this.toolStripSeparator2, this.zoomTextBox, this.zoomLevelsButton, this.buttonZoomIn, this.buttonZoomOut, this.buttonMarqueeZoom, this.separator1, this.buttonRotateClockwise, this.buttonRotateCounterClockwise, this.separator2, this.buttonSinglePage, this.buttonSingleContinuous, this.buttonTwoPage, this.buttonTwoPageContinuous, this.separator4, this.buttonFind };
            this.toolStrip.Items.AddRange(items);
            this.toolStrip.RenderMode = ToolStripRenderMode.Professional;
            this.toolStrip.Dock = DockStyle.Top;
            this.toolStrip.Location = new Point(0, 0);
            this.toolStrip.Renderer = new RoundedEdgesRenderer(this.toolStrip);
            // With CanOverflow on, items marked AsNeeded move into the overflow menu when the
            // strip is too narrow, while items marked Never stay on the strip.
            this.toolStrip.CanOverflow = true;
            // Lets the user rearrange items on the strip by dragging them.
            this.toolStrip.AllowItemReorder = true;
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip.Name = "ViewerToolbar";
            base.Controls.Add(this.toolStrip);
            this.zoomTextBox.Size = new Size(50, 35);
            this.zoomTextBox.Overflow = ToolStripItemOverflow.Never;
            this.zoomTextBox.TextBoxTextAlign = HorizontalAlignment.Center;
            // Names come from PdfToolStripItems, so each item can be looked up by key in
            // toolStrip.Items.
            this.zoomTextBox.Name = PdfToolStripItems.ZoomValueTextBox;
            this.pageNumberTextBox.Size = new Size(35, 15);
            this.pageNumberTextBox.Overflow = ToolStripItemOverflow.Never;
            this.pageNumberTextBox.TextBoxTextAlign = HorizontalAlignment.Center;
            this.pageNumberTextBox.Name = PdfToolStripItems.PageNumberTextBox;
            this.totalPagesLabel.Size = new Size(35, 40);
            this.totalPagesLabel.Overflow = ToolStripItemOverflow.Never;
            this.totalPagesLabel.Name = PdfToolStripItems.TotalPages;
            // Fills and sizes the zoom drop-down and its menu entries. It touches no other item,
            // so its place among these steps does not matter.
            this.InitializeZoomLevels();
            this.buttonPreviousPage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            // AutoSize is turned off so the fixed 40 by 35 Size set below is kept. ImageScaling
            // None draws the bitmap at its own size instead of stretching it.
            this.buttonPreviousPage.AutoSize = false;
            this.buttonPreviousPage.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonPreviousPage.Image = (Image)this.resources.GetObject("prevPage");
            this.buttonPreviousPage.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonPreviousPage.Size = new Size(40, 35);
            // The text is not drawn under DisplayStyle.Image, but ToolStripButton shows it as the
            // tooltip by default.
            this.buttonPreviousPage.Text = "Previous Page";
            this.buttonPreviousPage.Enabled = false;
            this.buttonPreviousPage.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonPreviousPage.Margin = new Padding(0, 1, 0, 2);
            // Pure green pixels in the bitmap are drawn as transparent.
            this.buttonPreviousPage.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonPreviousPage.Name = PdfToolStripItems.PreviousPage;
            this.buttonFirstPage.AutoSize = false;
            this.buttonFirstPage.Image = (Image)this.resources.GetObject("firstPage");
            this.buttonFirstPage.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonFirstPage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonFirstPage.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonFirstPage.Size = new Size(40, 35);
            this.buttonFirstPage.Text = "First Page";
            this.buttonFirstPage.Enabled = false;
            this.buttonFirstPage.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonFirstPage.Margin = new Padding(0, 1, 0, 2);
            this.buttonFirstPage.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonFirstPage.Name = PdfToolStripItems.FirstPage;
            this.buttonLastPage.AutoSize = false;
            this.buttonLastPage.Image = (Image)this.resources.GetObject("lastPage");
            this.buttonLastPage.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonLastPage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonLastPage.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonLastPage.Size = new Size(40, 35);
            this.buttonLastPage.Text = "Last Page";
            this.buttonLastPage.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonLastPage.Margin = new Padding(0, 1, 0, 2);
            this.buttonLastPage.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonLastPage.Name = PdfToolStripItems.LastPage;
            this.buttonNextPage.AutoSize = false;
            this.buttonNextPage.Image = (Image)this.resources.GetObject("nextPage");
            this.buttonNextPage.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonNextPage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonNextPage.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonNextPage.Size = new Size(40, 35);
            this.buttonNextPage.Text = "Next Page";
            this.buttonNextPage.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonNextPage.Margin = new Padding(0, 1, 0, 2);
            this.buttonNextPage.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonNextPage.Name = PdfToolStripItems.NextPage;
            this.toolStripSeparator2.Size = new Size(6, 0x19);
            this.buttonZoomIn.AutoSize = false;
            this.buttonZoomIn.Image = (Image)this.resources.GetObject("zoomIn");
            this.buttonZoomIn.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonZoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonZoomIn.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonZoomIn.Size = new Size(40, 35);
            this.buttonZoomIn.Text = "Zoom In";
            this.buttonZoomIn.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonZoomIn.Margin = new Padding(0, 1, 0, 2);
            this.buttonZoomIn.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonZoomIn.Name = PdfToolStripItems.ZoomIn;
            this.buttonZoomOut.AutoSize = false;
            this.buttonZoomOut.Image = (Image)this.resources.GetObject("zoomOut");
            this.buttonZoomOut.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonZoomOut.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonZoomOut.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonZoomOut.Size = new Size(40, 35);
            this.buttonZoomOut.Text = "Zoom Out";
            this.buttonZoomOut.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonZoomOut.Margin = new Padding(0, 1, 0, 2);
            this.buttonZoomOut.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonZoomOut.Name = PdfToolStripItems.ZoomOut;
            this.buttonMarqueeZoom.AutoSize = false;
            this.buttonMarqueeZoom.Image = (Image)this.resources.GetObject("MarqueeZoom24");
            this.buttonMarqueeZoom.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonMarqueeZoom.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonMarqueeZoom.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonMarqueeZoom.Size = new Size(40, 35);
            this.buttonMarqueeZoom.Text = "MarqueeZoom";
            this.buttonMarqueeZoom.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonMarqueeZoom.Margin = new Padding(0, 1, 0, 2);
            this.buttonMarqueeZoom.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonMarqueeZoom.Name = PdfToolStripItems.MarqueeZoom;
            this.buttonRotateClockwise.AutoSize = false;
            this.buttonRotateClockwise.Image = (Image)this.resources.GetObject("rotateClockwise");
            this.buttonRotateClockwise.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonRotateClockwise.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonRotateClockwise.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonRotateClockwise.Text = "Rotate Clockwise";
            this.buttonRotateClockwise.Size = new Size(40, 35);
            this.buttonRotateClockwise.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonRotateClockwise.Margin = new Padding(0, 1, 0, 2);
            this.buttonRotateClockwise.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonRotateClockwise.Name = PdfToolStripItems.RotateClockwise;
            this.buttonRotateCounterClockwise.AutoSize = false;
            this.buttonRotateCounterClockwise.Image = (Image)this.resources.GetObject("rotateCounterClockwise");
            this.buttonRotateCounterClockwise.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonRotateCounterClockwise.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonRotateCounterClockwise.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonRotateCounterClockwise.Text = "Rotate Counterclockwise";
            this.buttonRotateCounterClockwise.Size = new Size(40, 35);
            this.buttonRotateCounterClockwise.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonRotateCounterClockwise.Margin = new Padding(0, 1, 0, 2);
            this.buttonRotateCounterClockwise.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonRotateCounterClockwise.Name = PdfToolStripItems.RotateCounterClockwise;
            this.buttonPan.AutoSize = false;
            this.buttonPan.Image = (Image)this.resources.GetObject("handTool");
            this.buttonPan.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonPan.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonPan.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonPan.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonPan.Text = "Pan Tool";
            this.buttonPan.Size = new Size(40, 35);
            this.buttonPan.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonPan.Margin = new Padding(0, 1, 0, 2);
            this.buttonPan.Name = PdfToolStripItems.Pan;
            this.buttonTextSelect.AutoSize = false;
            this.buttonTextSelect.Image = (Image)this.resources.GetObject("selectText");
            this.buttonTextSelect.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonTextSelect.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonTextSelect.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonTextSelect.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonTextSelect.Text = "Text Select Tool";
            this.buttonTextSelect.Size = new Size(40, 35);
            this.buttonTextSelect.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonTextSelect.Margin = new Padding(0, 1, 0, 2);
            this.buttonTextSelect.Name = PdfToolStripItems.TextSelect;
            this.buttonImageSelect.AutoSize = false;
            this.buttonImageSelect.Image = (Image)this.resources.GetObject("selectImage");
            this.buttonImageSelect.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonImageSelect.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonImageSelect.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonImageSelect.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonImageSelect.Text = "Image Select Tool";
            this.buttonImageSelect.Size = new Size(40, 35);
            this.buttonImageSelect.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonImageSelect.Margin = new Padding(0, 1, 0, 2);
            this.buttonImageSelect.Name = "ceTeImageSelectButton";
            this.buttonSinglePage.AutoSize = false;
            this.buttonSinglePage.Image = (Image)this.resources.GetObject("singlePage");
            this.buttonSinglePage.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonSinglePage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonSinglePage.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonSinglePage.Text = "Single Page Mode";
            this.buttonSinglePage.Size = new Size(40, 35);
            this.buttonSinglePage.Overflow = ToolStripItemOverflow.AsNeeded;
            // The two single-page layout buttons get a 3-pixel right margin, which spaces them
            // apart from the two-page buttons that follow.
            this.buttonSinglePage.Margin = new Padding(0, 1, 3, 2);
            this.buttonSinglePage.Name = PdfToolStripItems.SinglePage;
            this.buttonSingleContinuous.AutoSize = false;
            this.buttonSingleContinuous.Image = (Image)this.resources.GetObject("singleContinuous");
            this.buttonSingleContinuous.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonSingleContinuous.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonSingleContinuous.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonSingleContinuous.Text = "Single Page Continuous Mode";
            this.buttonSingleContinuous.Size = new Size(40, 35);
            this.buttonSingleContinuous.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonSingleContinuous.Margin = new Padding(0, 1, 3, 2);
            this.buttonSingleContinuous.Name = PdfToolStripItems.SingleContinuous;
            this.buttonTwoPage.AutoSize = false;
            this.buttonTwoPage.Image = (Image)this.resources.GetObject("twoUp");
            this.buttonTwoPage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonTwoPage.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonTwoPage.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonTwoPage.Text = "Two Page Mode";
            this.buttonTwoPage.Size = new Size(40, 35);
            this.buttonTwoPage.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonTwoPage.Margin = new Padding(0, 1, 0, 2);
            this.buttonTwoPage.Name = PdfToolStripItems.TwoPage;
            this.buttonTwoPageContinuous.AutoSize = false;
            this.buttonTwoPageContinuous.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonTwoPageContinuous.Image = (Image)this.resources.GetObject("twoUpContinuous");
            this.buttonTwoPageContinuous.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonTwoPageContinuous.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonTwoPageContinuous.Text = "Two Page Continuous Mode";
            this.buttonTwoPageContinuous.Size = new Size(40, 35);
            this.buttonTwoPageContinuous.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonTwoPageContinuous.Margin = new Padding(0, 1, 0, 2);
            this.buttonTwoPageContinuous.Name = PdfToolStripItems.TwoPageContinuous;
            this.buttonOpen.AutoSize = false;
            this.buttonOpen.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonOpen.Image = (Image)this.resources.GetObject("openTool");
            this.buttonOpen.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonOpen.Size = new Size(40, 35);
            this.buttonOpen.Text = "Open File";
            this.buttonOpen.Overflow = ToolStripItemOverflow.Never;
            this.buttonOpen.Margin = new Padding(0, 1, 0, 2);
            this.buttonOpen.ImageTransparentColor = Color.FromArgb(0, 0xff, 0);
            this.buttonOpen.Name = PdfToolStripItems.OpenFile;
            // This is the only Click wired at construction. All other item handlers are added and
            // removed by EnableToolStripItems.
            this.buttonOpen.Click += new EventHandler(this.openDocument_Click);
            this.buttonPrevView.AutoSize = false;
            this.buttonPrevView.Image = (Image)this.resources.GetObject("prevView");
            this.buttonPrevView.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonPrevView.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonPrevView.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonPrevView.Size = new Size(40, 35);
            this.buttonPrevView.Text = "Previous View";
            this.buttonPrevView.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonPrevView.Enabled = false;
            this.buttonPrevView.Margin = new Padding(0, 1, 0, 2);
            // The view-history images treat white as transparent and Print treats black as
            // transparent. Most other buttons use green, and the layout and Find buttons set no
            // transparent color.
            this.buttonPrevView.ImageTransparentColor = Color.FromArgb(0xff, 0xff, 0xff);
            this.buttonPrevView.Name = PdfToolStripItems.PreviousView;
            this.buttonNextView.AutoSize = false;
            this.buttonNextView.Image = (Image)this.resources.GetObject("nextView");
            this.buttonNextView.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonNextView.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonNextView.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonNextView.Size = new Size(40, 35);
            this.buttonNextView.Enabled = false;
            this.buttonNextView.Text = "Next View";
            this.buttonNextView.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonNextView.Margin = new Padding(0, 1, 0, 2);
            this.buttonNextView.ImageTransparentColor = Color.FromArgb(0xff, 0xff, 0xff);
            this.buttonNextView.Name = PdfToolStripItems.NextView;
            this.buttonPrint.AutoSize = false;
            this.buttonPrint.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonPrint.Image = (Image)this.resources.GetObject("print_icon");
            this.buttonPrint.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonPrint.Size = new Size(40, 35);
            this.buttonPrint.Text = "Print";
            this.buttonPrint.Overflow = ToolStripItemOverflow.Never;
            this.buttonPrint.Margin = new Padding(0, 1, 0, 2);
            this.buttonPrint.ImageTransparentColor = Color.FromArgb(0, 0, 0);
            this.buttonPrint.Name = PdfToolStripItems.PrintButton;
            this.buttonFind.AutoSize = false;
            this.buttonFind.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonFind.Image = (Image)this.resources.GetObject("find");
            this.buttonFind.ImageScaling = ToolStripItemImageScaling.None;
            this.buttonFind.ImageAlign = ContentAlignment.MiddleCenter;
            this.buttonFind.Text = "Find Text";
            this.buttonFind.Size = new Size(40, 35);
            this.buttonFind.Overflow = ToolStripItemOverflow.AsNeeded;
            this.buttonFind.Margin = new Padding(0, 1, 0, 2);
            this.buttonFind.Name = PdfToolStripItems.Find;
            // Tooltip for the chevron that opens the overflow menu.
            this.toolStrip.OverflowButton.ToolTipText = "More Options";
            // Disables everything, Open included, and resets the counters. No handlers are
            // attached yet, so the removals inside the call have no effect on the events.
            this.EnableToolStripItems(false);
            this.ResumeLayout();
        }

        /// <summary>
        /// DisplayStyle None hides both text and image, so the 15-pixel-wide button shows only its
        /// drop-down arrow beside the zoom box. The menu lists four fit entries, a separator, and
        /// fixed percentages from 10% to 6400%.
        /// </summary>
        private void InitializeZoomLevels()
        {
            this.zoomLevelsButton.DisplayStyle = ToolStripItemDisplayStyle.None;
            ToolStripItem[] dropDownItems = new ToolStripItem[] {
                this.actualSizeMenuItem, this.fitPageMenuItem, this.fitWidthMenuItem, this.fitHeightMenuItem, this.zoomMenuSeparator, this.zoom10MenuItem, this.zoom25MenuItem,
                this.zoom50MenuItem, this.zoom75MenuItem, this.zoom100MenuItem, this.zoom125MenuItem, this.zoom200MenuItem, this.zoom300MenuItem, this.zoom400MenuItem, this.zoom600MenuItem, this.zoom800MenuItem,
                this.zoom1200MenuItem, this.zoom1600MenuItem, this.zoom3200MenuItem, this.zoom6400MenuItem
            };
            this.zoomLevelsButton.DropDownItems.AddRange(dropDownItems);
            this.zoomLevelsButton.AutoSize = false;
            this.zoomLevelsButton.Size = new Size(15, 0x19);
            this.zoomLevelsButton.Text = "Select Zoom Value";
            this.zoomLevelsButton.Overflow = ToolStripItemOverflow.Never;
            this.zoomLevelsButton.Name = PdfToolStripItems.ZoomLevels;
            // Menu entries are 152 by 22 pixels (0x98 by 0x16), and the separator below is 149
            // pixels wide.
            this.actualSizeMenuItem.Size = new Size(0x98, 0x16);
            this.actualSizeMenuItem.Text = "Actual Size";
            // The fit entries get a Name as well as Text, while the percentage entries below get
            // only Text.
            this.actualSizeMenuItem.Name = "ActualSize";
            this.fitPageMenuItem.Size = new Size(0x98, 0x16);
            this.fitPageMenuItem.Text = "Fit Page";
            this.fitPageMenuItem.Name = "FitPage";
            this.fitWidthMenuItem.Size = new Size(0x98, 0x16);
            this.fitWidthMenuItem.Text = "Fit Width";
            this.fitWidthMenuItem.Name = "FitWidth";
            this.fitHeightMenuItem.Size = new Size(0x98, 0x16);
            this.fitHeightMenuItem.Text = "Fit Height";
            this.fitHeightMenuItem.Name = "FitHeight";
            this.zoomMenuSeparator.Size = new Size(0x95, 6);
            this.zoom10MenuItem.Size = new Size(0x98, 0x16);
            this.zoom10MenuItem.Text = "10%";
            this.zoom25MenuItem.Size = new Size(0x98, 0x16);
            this.zoom25MenuItem.Text = "25%";
            this.zoom50MenuItem.Size = new Size(0x98, 0x16);
            this.zoom50MenuItem.Text = "50%";
            this.zoom75MenuItem.Size = new Size(0x98, 0x16);
            this.zoom75MenuItem.Text = "75%";
            this.zoom100MenuItem.Size = new Size(0x98, 0x16);
            this.zoom100MenuItem.Text = "100%";
            this.zoom125MenuItem.Size = new Size(0x98, 0x16);
            this.zoom125MenuItem.Text = "125%";
            this.zoom200MenuItem.Size = new Size(0x98, 0x16);
            this.zoom200MenuItem.Text = "200%";
            this.zoom300MenuItem.Size = new Size(0x98, 0x16);
            this.zoom300MenuItem.Text = "300%";
            this.zoom400MenuItem.Size = new Size(0x98, 0x16);
            this.zoom400MenuItem.Text = "400%";
            this.zoom600MenuItem.Size = new Size(0x98, 0x16);
            this.zoom600MenuItem.Text = "600%";
            this.zoom800MenuItem.Size = new Size(0x98, 0x16);
            this.zoom800MenuItem.Text = "800%";
            this.zoom1200MenuItem.Size = new Size(0x98, 0x16);
            this.zoom1200MenuItem.Text = "1200%";
            this.zoom1600MenuItem.Size = new Size(0x98, 0x16);
            this.zoom1600MenuItem.Text = "1600%";
            this.zoom3200MenuItem.Size = new Size(0x98, 0x16);
            this.zoom3200MenuItem.Text = "3200%";
            this.zoom6400MenuItem.Size = new Size(0x98, 0x16);
            this.zoom6400MenuItem.Text = "6400%";
        }

        /// <summary>
        /// Switches the whole strip between usable and idle. Both directions reset the page box to
        /// 0 and the label to / 0 and clear the zoom box, so any real page or zoom values must be
        /// written after this call.
        /// </summary>
        private void EnableToolStripItems([MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            // TextBox is the hosted WinForms control. When it is not available, the text reset and
            // Enabled change for that box are skipped.
            if (this.pageNumberTextBox.TextBox != null)
            {
                // The page box shows 0 and the label "/ 0" until a document's values are written
                // in.
                this.pageNumberTextBox.Text = "0";
                this.pageNumberTextBox.Enabled = enabled;
            }
            this.totalPagesLabel.Text = "/ 0";
            if (this.zoomTextBox.TextBox != null)
            {
                this.zoomTextBox.Clear();
                this.zoomTextBox.Enabled = enabled;
            }
            this.buttonNextPage.Enabled = enabled;
            this.buttonFirstPage.Enabled = enabled;
            this.totalPagesLabel.Enabled = enabled;
            this.buttonPreviousPage.Enabled = enabled;
            this.buttonZoomIn.Enabled = enabled;
            this.buttonZoomOut.Enabled = enabled;
            this.buttonMarqueeZoom.Enabled = enabled;
            this.buttonLastPage.Enabled = enabled;
            this.buttonRotateClockwise.Enabled = enabled;
            this.buttonRotateCounterClockwise.Enabled = enabled;
            this.buttonPan.Enabled = enabled;
            this.buttonSinglePage.Enabled = enabled;
            this.buttonSingleContinuous.Enabled = enabled;
            this.buttonTwoPage.Enabled = enabled;
            this.buttonTwoPageContinuous.Enabled = enabled;
            this.zoomLevelsButton.Enabled = enabled;
            this.buttonTextSelect.Enabled = enabled;
            this.buttonImageSelect.Enabled = enabled;
            this.buttonPrint.Enabled = enabled;
            this.buttonFind.Enabled = enabled;
            // Open is switched along with the rest, so disabling turns it off too;
            // AssociateToPdfViewer re-enables it after binding.
            this.buttonOpen.Enabled = enabled;
            // Handlers are attached only while enabled. C# events keep one entry per +=, so each
            // call with true adds one subscription per handler and each call with false removes
            // one. Removing a handler that is not attached changes nothing.
            if (enabled)
            {
                this.pageNumberTextBox.KeyDown += new KeyEventHandler(this.pageNumberTextBox_KeyDown);
                this.pageNumberTextBox.Leave += new EventHandler(this.pageNumberTextBox_Leave);
                this.pageNumberTextBox.MouseDown += new MouseEventHandler(this.pageNumberTextBox_MouseDown);
                this.pageNumberTextBox.Enter += new EventHandler(this.pageNumberTextBox_Enter);
                this.zoomLevelsButton.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.zoomLevelsButton_DropDownItemClicked);
                this.buttonPreviousPage.Click += new EventHandler(this.previousPageButton_Click);
                this.buttonNextPage.Click += new EventHandler(this.nextPageButton_Click);
                this.buttonZoomIn.Click += new EventHandler(this.zoomInButton_Click);
                this.buttonZoomOut.Click += new EventHandler(this.zoomOutButton_Click);
                this.buttonMarqueeZoom.Click += new EventHandler(this.marqueeZoomButton_Click);
                this.buttonFirstPage.Click += new EventHandler(this.firstPageButton_Click);
                this.buttonLastPage.Click += new EventHandler(this.lastPageButton_Click);
                this.buttonRotateClockwise.Click += new EventHandler(this.rotateClockwiseButton_Click);
                this.buttonRotateCounterClockwise.Click += new EventHandler(this.rotateCounterClockwiseButton_Click);
                this.buttonPan.Click += new EventHandler(this.panButton_Click);
                this.buttonTwoPage.Click += new EventHandler(this.twoPageMenuItem_Click);
                this.buttonSinglePage.Click += new EventHandler(this.singlePageMenuItem_Click);
                this.buttonSingleContinuous.Click += new EventHandler(this.singlePageContinuousMenuItem_Click);
                this.buttonTwoPageContinuous.Click += new EventHandler(this.twoPageContinuousMenuItem_Click);
                this.zoomTextBox.KeyDown += new KeyEventHandler(this.zoomTextBox_KeyDown);
                this.zoomTextBox.MouseDown += new MouseEventHandler(this.zoomTextBox_MouseDown);
                this.zoomTextBox.Enter += new EventHandler(this.zoomTextBox_Enter);
                // The view-history buttons receive their Click handlers here, although their
                // Enabled state is managed elsewhere.
                this.buttonPrevView.Click += new EventHandler(this.previousView_Click);
                this.buttonNextView.Click += new EventHandler(this.nextView_Click);
                this.buttonTextSelect.Click += new EventHandler(this.ceTeTextSelectButton_Click);
                this.buttonPrint.Click += new EventHandler(this.PrintButton_Click);
                this.buttonFind.Click += new EventHandler(this.findButton_Click);
            }
            else if (!enabled)
            {
                // Removes exactly the handlers added in the true branch, using the same methods so
                // the delegates match.
                this.pageNumberTextBox.KeyDown -= new KeyEventHandler(this.pageNumberTextBox_KeyDown);
                this.pageNumberTextBox.Leave -= new EventHandler(this.pageNumberTextBox_Leave);
                this.pageNumberTextBox.MouseDown -= new MouseEventHandler(this.pageNumberTextBox_MouseDown);
                this.pageNumberTextBox.Enter -= new EventHandler(this.pageNumberTextBox_Enter);
                this.zoomLevelsButton.DropDownItemClicked -= new ToolStripItemClickedEventHandler(this.zoomLevelsButton_DropDownItemClicked);
                this.buttonPreviousPage.Click -= new EventHandler(this.previousPageButton_Click);
                this.buttonNextPage.Click -= new EventHandler(this.nextPageButton_Click);
                this.buttonZoomIn.Click -= new EventHandler(this.zoomInButton_Click);
                this.buttonZoomOut.Click -= new EventHandler(this.zoomOutButton_Click);
                this.buttonMarqueeZoom.Click -= new EventHandler(this.marqueeZoomButton_Click);
                this.buttonFirstPage.Click -= new EventHandler(this.firstPageButton_Click);
                this.buttonLastPage.Click -= new EventHandler(this.lastPageButton_Click);
                this.buttonRotateClockwise.Click -= new EventHandler(this.rotateClockwiseButton_Click);
                this.buttonRotateCounterClockwise.Click -= new EventHandler(this.rotateCounterClockwiseButton_Click);
                this.buttonPan.Click -= new EventHandler(this.panButton_Click);
                this.buttonTwoPage.Click -= new EventHandler(this.twoPageMenuItem_Click);
                this.buttonSinglePage.Click -= new EventHandler(this.singlePageMenuItem_Click);
                this.buttonSingleContinuous.Click -= new EventHandler(this.singlePageContinuousMenuItem_Click);
                this.buttonTwoPageContinuous.Click -= new EventHandler(this.twoPageContinuousMenuItem_Click);
                this.zoomTextBox.KeyDown -= new KeyEventHandler(this.zoomTextBox_KeyDown);
                this.zoomTextBox.MouseDown -= new MouseEventHandler(this.zoomTextBox_MouseDown);
                this.zoomTextBox.Enter -= new EventHandler(this.zoomTextBox_Enter);
                this.buttonPrevView.Click -= new EventHandler(this.previousView_Click);
                this.buttonNextView.Click -= new EventHandler(this.nextView_Click);
                this.buttonTextSelect.Click -= new EventHandler(this.ceTeTextSelectButton_Click);
                this.buttonPrint.Click -= new EventHandler(this.PrintButton_Click);
                this.buttonFind.Click -= new EventHandler(this.findButton_Click);
            }
        }

        /// <summary>
        /// Uses the same focus logic as pageNumberTextBox_Enter, but sets paste instead of
        /// selectAll, so the MouseDown that follows a left-click focus reselects the zoom text.
        /// </summary>
        private void zoomTextBox_Enter(object sender, EventArgs e)
        {
            PdfViewer pdfViewer;
            try
            {
                this.zoomTextBox.SelectAll();
                // Keyboard focus leaves paste false, so later mouse presses place the caret
                // instead of reselecting.
                if (Control.MouseButtons == MouseButtons.Left)
                {
                    this.paste = true;
                }
            }
            catch (Exception exception)
            {
                pdfViewer = this.viewer;
                if (pdfViewer != null)
                {
                    pdfViewer.RaiseExceptionOccurred(exception);
                }
            }
        }

        /// <summary>
        /// On explicit disposal, EndInit detaches the viewer so its events no longer call into this
        /// control. The finally makes the base disposal run even if detaching throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.EndInit();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // On the finalizer path the viewer is not touched, because other managed objects
                // should not be used during finalization; only the base cleanup runs.
                base.Dispose(false);
            }
        }
    }
}

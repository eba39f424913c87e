/*
 * A dark overlay control holding a progress bar, a close button and a status line under the bar;
 * the owning viewer reaches the bar and the label through Progress and StatusLabel. Clicking close
 * calls CloseOverlay and passes any exception to the viewer's exception event. Disposal unhooks
 * the click handler before the control itself is released.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

partial class ProgressOverlay : Control
{
    private ProgressBar progressBar;
    private Button closeButton;
    private Label statusLabel;
    private ResourceManager resources;
    private PdfViewer viewer;

    internal ProgressOverlay(PdfViewer viewer)
    {
        bool initialized = false;
        try
        {
            this.viewer = viewer;
            InitializeLayout();
            initialized = true;
        }
        finally
        {
            // If layout setup throws, the partly built control is disposed before the exception
            // leaves the constructor.
            if (!initialized) base.Dispose(true);
        }
    }

    void OnCloseClick(object sender, EventArgs e)
    {
        try
        {
            this.CloseOverlay();
        }
        catch (Exception ex)
        {
            // The exception is passed on rather than allowed to escape the click handler; when
            // there is no viewer it is dropped.
            if (viewer != null) viewer.RaiseExceptionOccurred(ex);
        }
    }

    internal ProgressBar Progress
    {
        get { return progressBar; }
    }

    internal Label StatusLabel
    {
        get { return statusLabel; }
    }

    private void DetachEvents()
    {
        if (closeButton != null) closeButton.Click -= new EventHandler(OnCloseClick);
    }

    private void InitializeLayout()
    {
        // Size is set first because the positions below derive from Height: 50 / 4 + 2 puts the
        // bar at y 14, the button at x 284 (4 + 270 + 10) and y 12, and the label at y 26.
        this.Size = new Size(310, 50);
        BackColor = Color.FromArgb(0, 0, 0);
        resources = new ResourceManager("ceTe.BelleTor.Viewer.ViewerForNET", System.Reflection.Assembly.GetExecutingAssembly());
        progressBar = new ProgressBar();
        progressBar.Size = new Size(270, 10);
        progressBar.BackColor = Color.FromArgb(67, 67, 67);
        progressBar.ForeColor = Color.FromArgb(141, 209, 255);
        progressBar.Style = ProgressBarStyle.Continuous;
        progressBar.Location = new Point(4, this.Height / 4 + 2);
        closeButton = new Button();
        closeButton.Size = new Size(20, 20);
        closeButton.FlatStyle = FlatStyle.Popup;
        closeButton.Location = new Point(progressBar.Right + 10, this.Height / 4);
        closeButton.Click += new EventHandler(OnCloseClick);
        closeButton.Image = (Image)resources.GetObject("CloseBar");
        statusLabel = new Label();
        statusLabel.AutoSize = true;
        statusLabel.Location = new Point(4, progressBar.Bottom + 2);
        statusLabel.ForeColor = Color.White;
        Controls.Add(progressBar);
        Controls.Add(closeButton);
        Controls.Add(statusLabel);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                DetachEvents();
            }
            finally
            {
                base.Dispose(true);
            }
            return;
        }
        base.Dispose(false);
    }
}

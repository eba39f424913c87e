using System;
using System.Drawing;
using System.Windows.Forms;

partial class ProgressOverlay
{
    /// <summary>Shows done of total with a status text and lets the close button be clicked.</summary>
    internal void Report(int done, int total, string text)
    {
        if (this.closeButton.Text.Length == 0)
        {
            // the close image is a blank placeholder: a cross marks the button
            this.closeButton.Text = "x";
            this.closeButton.ForeColor = Color.White;
        }
        this.progressBar.Maximum = Math.Max(1, total);
        this.progressBar.Value = Math.Max(0, Math.Min(this.progressBar.Maximum, done));
        this.statusLabel.Text = text;
        this.Refresh();
        Application.DoEvents();
    }
}

partial class ViewerCanvas
{
    /// <summary>The progress overlay, made on first use, shown at the bottom centre of the pages.</summary>
    internal ProgressOverlay ShowProgress(int total)
    {
        if (this.progressOverlay == null || this.progressOverlay.IsDisposed)
        {
            this.progressOverlay = new ProgressOverlay(this.Viewer);
            this.Controls.Add(this.progressOverlay);
        }
        ProgressOverlay overlay = this.progressOverlay;
        overlay.Location = new Point(Math.Max(0, (this.ClientSize.Width - overlay.Width) / 2), Math.Max(0, this.ClientSize.Height - overlay.Height - 30));
        overlay.Report(0, total, "");
        overlay.Visible = true;
        overlay.BringToFront();
        return overlay;
    }
}

/*
 * Keeps the toolbar in step with its linked PdfViewer and passes its clicks and typed values to
 * it. RefreshToolStrip reads the viewer's page, zoom, display mode, cursor mode and view history,
 * then redraws the items. InitToolStrip and ResetToolStrip turn the items off and clear
 * itemsEnabled, so the next refresh with a document turns them on again. Every action goes through
 * Run, which reads the viewer field at call time and does nothing when it is null. Run reports any
 * exception through the viewer's ExceptionOccurred event instead of letting it leave the event
 * handler.
 */
namespace ceTe.BelleTor.Viewer
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class PdfToolStrip
    {
        /// <summary>
        /// True once EnableToolStripItems(true) has run for the current document. It keeps
        /// RefreshToolStrip from enabling the items again on every refresh; InitToolStrip and
        /// ResetToolStrip clear it.
        /// </summary>
        private bool itemsEnabled;
        /// <summary>
        /// Background of the button whose display mode or cursor mode is the viewer's current one;
        /// Mark puts it on and takes it off.
        /// </summary>
        private static readonly Color ActiveColor = Color.FromArgb(255, 200, 140);

        /// <summary>Called on linking: every item off, the page/zoom boxes empty.</summary>
        private void InitToolStrip()
        {
            this.itemsEnabled = false;
            this.EnableToolStripItems(false);
            // When a document is already open at link time, the refresh runs at once, so the items
            // come back on and show its state.
            if (this.viewer.Document != null)
                this.RefreshToolStrip(this.viewer, EventArgs.Empty);
        }

        /// <summary>Shows the viewer's state: page box, total, zoom box, mode and tool buttons, history buttons.</summary>
        private void RefreshToolStrip(object sender, EventArgs e)
        {
            // Read once into a local so the null check, every read below and the catch block all
            // use the same viewer.
            PdfViewer pdfViewer = this.viewer;
            try
            {
                // Without a viewer or a document, the items keep whatever state InitToolStrip or
                // ResetToolStrip left.
                if (pdfViewer == null || pdfViewer.Document == null)
                    return;
                if (!this.itemsEnabled)
                {
                    this.itemsEnabled = true;
                    this.EnableToolStripItems(true);
                }
                this.pageNumberTextBox.Text = pdfViewer.CurrentPage.ToString();
                this.totalPagesLabel.Text = "/ " + pdfViewer.PageCount;
                // GetRoundedValueFloat gets the zoom as a factor, not a percent: 150 percent is
                // passed as 1.5.
                this.zoomTextBox.Text = this.GetRoundedValueFloat(pdfViewer.ZoomPercent / 100f) + "%";
                // On page 1 of 10, First and Previous are off while Next and Last stay on; a
                // one-page document turns all four off.
                this.buttonFirstPage.Enabled = this.buttonPreviousPage.Enabled = pdfViewer.CurrentPage > 1;
                this.buttonNextPage.Enabled = this.buttonLastPage.Enabled = pdfViewer.CurrentPage < pdfViewer.PageCount;
                this.buttonPrevView.Enabled = pdfViewer.CanGoToPreviousView;
                this.buttonNextView.Enabled = pdfViewer.CanGoToNextView;
                PageDisplayMode mode = pdfViewer.PageDisplayMode;
                Mark(this.buttonSinglePage, mode == PageDisplayMode.SinglePage);
                Mark(this.buttonSingleContinuous, mode == PageDisplayMode.SinglePageContinuous);
                // Each two-page button also stands for its cover-page variant, so either variant
                // highlights the same button.
                Mark(this.buttonTwoPage, mode == PageDisplayMode.TwoUp || mode == PageDisplayMode.TwoUpWithCoverPage);
                Mark(this.buttonTwoPageContinuous, mode == PageDisplayMode.TwoUpContinuous || mode == PageDisplayMode.TwoUpContinuousWithCoverPage);
                CursorMode cursor = pdfViewer.CursorMode;
                Mark(this.buttonPan, cursor == CursorMode.PanningMode);
                Mark(this.buttonTextSelect, cursor == CursorMode.TextSelectionMode);
                Mark(this.buttonMarqueeZoom, cursor == CursorMode.MarqueeZoomMode);
            }
            catch (Exception exception)
            {
                // The exception goes to the viewer's ExceptionOccurred event rather than being
                // rethrown out of the event handler.
                if (pdfViewer != null)
                    pdfViewer.RaiseExceptionOccurred(exception);
            }
        }

        /// <summary>
        /// ResetBackColor returns the button to its default background rather than to a fixed
        /// color.
        /// </summary>
        private static void Mark(ToolStripButton button, bool active)
        {
            if (active)
                button.BackColor = ActiveColor;
            else
                button.ResetBackColor();
        }

        /// <summary>After the document closed: all items off but Open.</summary>
        private void ResetToolStrip(object sender, EventArgs e)
        {
            // Cleared so the next refresh with a document enables the items again.
            this.itemsEnabled = false;
            this.buttonPrevView.Enabled = false;
            this.buttonNextView.Enabled = false;
            this.EnableToolStripItems(false);
            // Set after EnableToolStripItems(false), so Open ends up enabled whatever that call
            // did to it.
            this.buttonOpen.Enabled = true;
        }

        /// <summary>Runs a toolbar action on the linked viewer; failures go to its exception reporting.</summary>
        private void Run(Action<PdfViewer> action)
        {
            PdfViewer pdfViewer = this.viewer;
            // With no viewer linked, the action is dropped without any report.
            if (pdfViewer == null)
                return;
            try
            {
                action(pdfViewer);
            }
            catch (Exception exception)
            {
                // Not rethrown; when nobody handles ExceptionOccurred, the failure has no further
                // effect.
                pdfViewer.RaiseExceptionOccurred(exception);
            }
        }

        private void GoToTypedPage()
        {
            this.Run(v =>
            {
                int page;
                // Only a whole number from 1 to PageCount moves the view. With 10 pages, " 7 "
                // goes to page 7 after Trim, while "12", "0" or "abc" is ignored.
                if (int.TryParse(this.pageNumberTextBox.Text.Trim(), out page) && page >= 1 && page <= v.PageCount)
                    v.GoToPage(page);
                // Always rewritten from CurrentPage, so rejected input reverts to the page
                // actually shown.
                this.pageNumberTextBox.Text = v.CurrentPage.ToString();
            });
        }

        private void pageNumberTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                this.GoToTypedPage();
                // SuppressKeyPress keeps the Enter key from reaching the text box as a character
                // press.
                e.Handled = e.SuppressKeyPress = true;
            }
        }

        private void pageNumberTextBox_Leave(object sender, EventArgs e)
        {
            // Leaving the box also commits, so a typed number applies without Enter. After Enter
            // the box already holds the current page, and that same page is requested again.
            this.GoToTypedPage();
        }

        private void zoomTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            // Marked handled before the action, so the key press is suppressed even if the zoom
            // update throws.
            e.Handled = e.SuppressKeyPress = true;
            this.Run(v =>
            {
                float percent = this.ParseZoom(this.zoomTextBox.Text);
                // A result of 0 means ParseZoom failed or the value was not positive, so the zoom
                // is left alone. Typed values are capped at 6400, so "8000%" becomes 6400.
                if (percent > 0)
                    v.ZoomPercent = Math.Min(6400f, percent);
                // Rewritten from the viewer, so the box shows the zoom actually applied, including
                // a capped value or the old zoom after a rejected entry.
                this.zoomTextBox.Text = this.GetRoundedValueFloat(v.ZoomPercent / 100f) + "%";
            });
        }

        private float ParseZoom(string text)
        {
            float value;
            // Removes every percent sign and parses with the invariant culture. " 125% " gives 125
            // and "1.5" gives 1.5, but "1,5" fails; failure returns 0, which callers read as no
            // change.
            return float.TryParse(text.Replace("%", "").Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0f;
        }

        private void zoomLevelsButton_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Run(v =>
            {
                // The fit modes are matched by item Name. Any other item is read as a percent from
                // its Text, e.g. "200%" gives 200, without the 6400 cap the typed box applies.
                switch (e.ClickedItem.Name)
                {
                    case "ActualSize": v.ZoomMode = Zoom.ActualSize; break;
                    case "FitPage": v.ZoomMode = Zoom.FitPage; break;
                    case "FitWidth": v.ZoomMode = Zoom.FitWidth; break;
                    case "FitHeight": v.ZoomMode = Zoom.FitHeight; break;
                    default:
                        float percent = this.ParseZoom(e.ClickedItem.Text);
                        if (percent > 0)
                            v.ZoomPercent = percent;
                        break;
                }
            });
        }

        /// <summary>
        /// Each button only forwards to the viewer through Run; button highlighting is not touched
        /// here but left to RefreshToolStrip.
        /// </summary>
        private void previousPageButton_Click(object sender, EventArgs e) { this.Run(v => v.GoToPreviousPage()); }
        private void nextPageButton_Click(object sender, EventArgs e) { this.Run(v => v.GoToNextPage()); }
        private void firstPageButton_Click(object sender, EventArgs e) { this.Run(v => v.GoToFirstPage()); }
        private void lastPageButton_Click(object sender, EventArgs e) { this.Run(v => v.GoToLastPage()); }
        private void zoomInButton_Click(object sender, EventArgs e) { this.Run(v => v.ZoomIn()); }
        private void zoomOutButton_Click(object sender, EventArgs e) { this.Run(v => v.ZoomOut()); }
        private void marqueeZoomButton_Click(object sender, EventArgs e) { this.Run(v => v.CursorMode = CursorMode.MarqueeZoomMode); }
        private void rotateClockwiseButton_Click(object sender, EventArgs e) { this.Run(v => v.RotateClockwise()); }
        private void rotateCounterClockwiseButton_Click(object sender, EventArgs e) { this.Run(v => v.RotateCounterClockwise()); }
        /// <summary>
        /// Goes through the viewer's PanButton_Click, which sets PanningMode.
        /// </summary>
        private void panButton_Click(object sender, EventArgs e) { this.Run(v => v.PanButton_Click(sender, e)); }
        private void ceTeTextSelectButton_Click(object sender, EventArgs e) { this.Run(v => v.CursorMode = CursorMode.TextSelectionMode); }
        private void singlePageMenuItem_Click(object sender, EventArgs e) { this.Run(v => v.PageDisplayMode = PageDisplayMode.SinglePage); }
        private void singlePageContinuousMenuItem_Click(object sender, EventArgs e) { this.Run(v => v.PageDisplayMode = PageDisplayMode.SinglePageContinuous); }
        private void twoPageMenuItem_Click(object sender, EventArgs e) { this.Run(v => v.PageDisplayMode = PageDisplayMode.TwoUp); }
        private void twoPageContinuousMenuItem_Click(object sender, EventArgs e) { this.Run(v => v.PageDisplayMode = PageDisplayMode.TwoUpContinuous); }
        private void previousView_Click(object sender, EventArgs e) { this.Run(v => v.GoToPreviousView()); }
        private void nextView_Click(object sender, EventArgs e) { this.Run(v => v.GoToNextView()); }
        private void PrintButton_Click(object sender, EventArgs e) { this.Run(v => v.Print()); }
        private void findButton_Click(object sender, EventArgs e) { this.Run(v => v.ShowSearchBar()); }
    }
}

using System;
using System.ComponentModel;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

/// <summary>The search bar's items; finding text (V7) is a placeholder here.</summary>
partial class SearchToolBar
{
    private void d()
    {
        searchBox = new SearchTextBox(canvas, this);
        findNextButton = new ToolStripButton("Next") { Enabled = false };
        findPreviousButton = new ToolStripButton("Previous") { Enabled = false };
        closeButton = new ToolStripButton("Close");
        optionsButton = new ToolStripDropDownButton("Options");
        caseSensitiveItem = new ToolStripMenuItem("Case sensitive") { CheckOnClick = true };
        wholeWordItem = new ToolStripMenuItem("Whole words") { CheckOnClick = true };
        optionsButton.DropDownItems.AddRange(new ToolStripItem[] { caseSensitiveItem, wholeWordItem });
        Items.AddRange(new ToolStripItem[] { searchBox, findPreviousButton, findNextButton, optionsButton, closeButton });
        searchBox.TextChanged += new EventHandler(OnSearchTextChanged);
        closeButton.Click += new EventHandler(this.a);
        findNextButton.Click += new EventHandler(this.b);
        findPreviousButton.Click += new EventHandler(this.c);
        optionsButton.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.a);
        MouseEnter += new EventHandler(this.e);
        GripStyle = ToolStripGripStyle.Hidden;
    }

    internal void RefreshButtons()
    {
        OnSearchTextChanged(this, EventArgs.Empty);
    }

    private void a(object sender, EventArgs e) { IsShown = false; }
    private void b(object sender, EventArgs e) { a(true); }
    private void c(object sender, EventArgs e) { a(false); }
    private void a(object sender, ToolStripItemClickedEventArgs e) { }
    private void e(object sender, EventArgs e) { }
    /// <summary>Starts a search forward or backward (placeholder).</summary>
    private void a(bool forward) { }
    private void a(object sender, DoWorkEventArgs e) { }
    private void a(object sender, RunWorkerCompletedEventArgs e) { }
    private void a(object sender, ProgressChangedEventArgs e) { }
}

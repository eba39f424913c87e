/*
 * A search toolbar with a text box, find-next and find-previous buttons, a close button, and an
 * options drop-down holding case-sensitive and whole-word items. Searches run on a
 * BackgroundWorker whose work, progress and completion go to OnSearchWork, OnSearchProgress and
 * OnSearchCompleted; the current SearchSession is held in a single field. Disposal unhooks the
 * item handlers, cancels and disposes the worker, and then disposes the session, before the strip
 * itself is released.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

partial class SearchToolBar : ToolStrip
{
    private BackgroundWorker searchWorker;
    private SearchTextBox searchBox;
    private ToolStripButton findNextButton;
    private ToolStripButton findPreviousButton;
    private ToolStripButton closeButton;
    private ToolStripDropDownButton optionsButton;
    private ToolStripMenuItem wholeWordItem;
    private ToolStripMenuItem caseSensitiveItem;
    private ViewerCanvas canvas;
    private bool shown;
    private SearchSession session;
    private bool searching;
    private bool searchPending;

    internal SearchToolBar(ViewerCanvas canvas) : base()
    {
        bool initialized = false;
        try
        {
            this.canvas = canvas;
            InitializeItems();
            InitializeWorker();
            initialized = true;
        }
        finally
        {
            // If setting up the items or the worker throws, the strip is disposed before the
            // exception leaves the constructor.
            if (!initialized) base.Dispose(true);
        }
    }

    private void DetachEvents()
    {
        if (closeButton != null) closeButton.Click -= new EventHandler(this.OnCloseClick);
        if (findNextButton != null) findNextButton.Click -= new EventHandler(this.OnFindNextClick);
        if (findPreviousButton != null) findPreviousButton.Click -= new EventHandler(this.OnFindPreviousClick);
        if (optionsButton != null) optionsButton.DropDownItemClicked -= new ToolStripItemClickedEventHandler(this.OnOptionClicked);
        MouseEnter -= new EventHandler(this.OnBarMouseEnter);
        ReleaseWorker();
        if (session != null)
        {
            session.Dispose();
        }
        session = null;
    }

    internal void SetMatchOption(MatchOptions matchOption)
    {
        // Maps the enum onto the two check items; any value other than the four named ones clears
        // both.
        switch (matchOption)
        {
            case MatchOptions.None:
            default:
                caseSensitiveItem.Checked = false;
                wholeWordItem.Checked = false;
                break;
            case MatchOptions.CaseSensitive:
                caseSensitiveItem.Checked = true;
                wholeWordItem.Checked = false;
                break;
            case MatchOptions.WholeWordOnly:
                caseSensitiveItem.Checked = false;
                wholeWordItem.Checked = true;
                break;
            case MatchOptions.All:
                caseSensitiveItem.Checked = true;
                wholeWordItem.Checked = true;
                break;
        }
    }

    internal void FocusSearchBox()
    {
        // With empty text nothing happens, not even focusing the box.
        if (!string.IsNullOrEmpty(searchBox.Text))
        {
            StartSearch(true);
            searchBox.Focus();
        }
    }

    internal SearchTextBox SearchBox
    {
        get { return searchBox; }
    }

    internal BackgroundWorker Worker
    {
        get { return searchWorker; }
    }

    internal bool IsShown
    {
        get { return shown; }
        // Setting this also sets Visible, so the flag and the strip's visibility change together.
        set { shown = value; Visible = value; }
    }

    /// <summary>
    /// The inverse of SetMatchOption: both checked gives All, one checked gives CaseSensitive or
    /// WholeWordOnly, and neither gives None.
    /// </summary>
    private MatchOptions ToMatchOption(bool caseSensitive, bool wholeWord)
    {
        if (caseSensitive)
        {
            if (wholeWord) return MatchOptions.All;
            return MatchOptions.CaseSensitive;
        }
        if (wholeWord) return MatchOptions.WholeWordOnly;
        return MatchOptions.None;
    }

    private void OnSearchTextChanged(object sender, EventArgs e)
    {
        // The find buttons can be used only while the box holds text.
        if (string.IsNullOrEmpty(searchBox.Text))
        {
            findPreviousButton.Enabled = false;
            findNextButton.Enabled = false;
        }
        else
        {
            findPreviousButton.Enabled = true;
            findNextButton.Enabled = true;
        }
    }

    private void InitializeWorker()
    {
        searchWorker = new BackgroundWorker();
        // ReportProgress throws unless WorkerReportsProgress is set, and CancelAsync throws unless
        // WorkerSupportsCancellation is set; SearchSession.Run relies on progress reports and
        // CancellationPending.
        searchWorker.WorkerReportsProgress = true;
        searchWorker.WorkerSupportsCancellation = true;
        searchWorker.DoWork += new DoWorkEventHandler(OnSearchWork);
        searchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnSearchCompleted);
        searchWorker.ProgressChanged += new ProgressChangedEventHandler(OnSearchProgress);
    }

    /// <summary>
    /// Asks any running search to stop and unhooks the three handlers so later worker events no
    /// longer reach this toolbar. It then disposes the worker and leaves the field null.
    /// </summary>
    private void ReleaseWorker()
    {
        searchWorker.CancelAsync();
        searchWorker.DoWork -= new DoWorkEventHandler(OnSearchWork);
        searchWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(OnSearchCompleted);
        searchWorker.ProgressChanged -= new ProgressChangedEventHandler(OnSearchProgress);
        if (searchWorker != null) searchWorker.Dispose();
        searchWorker = null;
    }

    private void ReleaseSession()
    {
        if (session != null)
        {
            session.Dispose();
            session = null;
        }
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
        // The empty try places base.Dispose(false) in a finally block, which a thread abort cannot
        // interrupt midway.
        try { }
        finally
        {
            base.Dispose(false);
        }
    }
}

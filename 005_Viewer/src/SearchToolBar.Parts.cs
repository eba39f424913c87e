/*
 * Builds the search tool strip and runs text searches on a BackgroundWorker. Enter, Shift+Enter or
 * the Next and Previous buttons call StartSearch. StartSearch reuses the current SearchSession, or
 * replaces it when the term, the match options or the render worker changed, and then hands the
 * session to the worker. OnSearchWork runs the session off the UI thread, OnSearchProgress
 * publishes pages as the worker reports them, and OnSearchCompleted clears the searching flag and
 * finishes the session. The searching flag allows one search at a time, and the session field ties
 * progress and completion to the search that is still current.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

/// <summary>The search bar's items and the search run on its worker.</summary>
partial class SearchToolBar
{
    private void InitializeItems()
    {
        searchBox = new SearchTextBox(canvas, this);
        // Both search buttons start disabled.
        findNextButton = new ToolStripButton("Next") { Enabled = false };
        findPreviousButton = new ToolStripButton("Previous") { Enabled = false };
        closeButton = new ToolStripButton("Close");
        optionsButton = new ToolStripDropDownButton("Options");
        caseSensitiveItem = new ToolStripMenuItem("Case sensitive") { CheckOnClick = true };
        wholeWordItem = new ToolStripMenuItem("Whole words") { CheckOnClick = true };
        optionsButton.DropDownItems.AddRange(new ToolStripItem[] { caseSensitiveItem, wholeWordItem });
        Items.AddRange(new ToolStripItem[] { searchBox, findPreviousButton, findNextButton, optionsButton, closeButton });
        searchBox.TextChanged += new EventHandler(OnSearchTextChanged);
        searchBox.KeyDown += new KeyEventHandler(OnSearchBoxKeyDown);
        searchBox.AutoSize = false; searchBox.Size = new System.Drawing.Size(160, 22);
        searchBox.Name = "SearchTextBox"; findNextButton.Name = "FindNext"; findPreviousButton.Name = "FindPrevious";
        caseSensitiveItem.Name = "CaseSensitive"; wholeWordItem.Name = "WholeWord"; closeButton.Name = "CloseSearch";
        closeButton.Click += new EventHandler(this.OnCloseClick);
        findNextButton.Click += new EventHandler(this.OnFindNextClick);
        findPreviousButton.Click += new EventHandler(this.OnFindPreviousClick);
        optionsButton.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnOptionClicked);
        // Entering the bar re-evaluates the buttons through RefreshButtons.
        MouseEnter += new EventHandler(this.OnBarMouseEnter);
        GripStyle = ToolStripGripStyle.Hidden;
    }

    internal MatchOptions MatchOption
    {
        // Read live from the two check items, so a change in them takes effect on the next
        // StartSearch.
        get { return ToMatchOption(caseSensitiveItem.Checked, wholeWordItem.Checked); }
    }

    internal void RefreshButtons()
    {
        // Reuses the text-changed handler, passing the bar as sender and empty arguments.
        OnSearchTextChanged(this, EventArgs.Empty);
    }

    /// <summary>Close: stops a running search and removes the hits.</summary>
    private void OnCloseClick(object sender, EventArgs e)
    {
        IsShown = false;
        // CancelAsync only requests cancellation; the worker still raises OnSearchCompleted, which
        // skips Finish if the session field no longer holds the session that ran.
        if (searchWorker != null && searchWorker.IsBusy) searchWorker.CancelAsync();
        ReleaseSession();
        canvas.ClearHighlights();
    }

    private void OnFindNextClick(object sender, EventArgs e) { StartSearch(true); }
    private void OnFindPreviousClick(object sender, EventArgs e) { StartSearch(false); }

    /// <summary>A changed option starts a new search next time.</summary>
    private void OnOptionClicked(object sender, ToolStripItemClickedEventArgs e)
    {
        // A running session is left alone; StartSearch still compares the options, so the next
        // search after it picks up the change with a new session.
        if (!searching) ReleaseSession();
    }

    private void OnBarMouseEnter(object sender, EventArgs e) { RefreshButtons(); }

    private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
    {
        // Enter searches forward and Shift+Enter backward; SuppressKeyPress keeps the Enter key
        // from reaching the text box.
        if (e.KeyCode == Keys.Enter) { StartSearch(!e.Shift); e.SuppressKeyPress = true; }
        else if (e.KeyCode == Keys.Escape) OnCloseClick(this, EventArgs.Empty);
    }

    /// <summary>Starts a search forward or backward on the worker; a new term or options start a new session.</summary>
    private void StartSearch(bool forward)
    {
        // Only one search runs at a time; an empty term, or a missing search worker or render
        // worker, does nothing.
        if (searching || searchWorker == null || canvas.Worker == null || string.IsNullOrEmpty(searchBox.Text))
            return;
        MatchOptions option = ToMatchOption(caseSensitiveItem.Checked, wholeWordItem.Checked);
        // A new session is created when the term, the options or the render worker differ, and old
        // highlights are cleared first; otherwise the existing session is reused with only its
        // direction changed.
        if (session == null || session.SearchTerm != searchBox.Text || session.MatchOption != option || !session.IsFor(canvas.Worker))
        {
            ReleaseSession();
            canvas.ClearHighlights();
            session = new SearchSession(this, canvas, searchBox.Text, option);
        }
        session.Forward = forward;
        searching = true;
        // The buttons stay disabled until OnSearchCompleted resets searching and refreshes them.
        findNextButton.Enabled = findPreviousButton.Enabled = false;
        searchWorker.RunWorkerAsync(session);
    }

    private void OnSearchWork(object sender, DoWorkEventArgs e)
    {
        // Runs on the worker thread; the session is returned as the result so that completion can
        // check it is still current.
        SearchSession current = (SearchSession)e.Argument;
        current.Run((BackgroundWorker)sender);
        e.Result = current;
    }

    private void OnSearchCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Cleared before the error check, so a failed search does not leave the bar blocked.
        searching = false;
        RefreshButtons();
        if (e.Error != null)
        {
            canvas.ParentViewer.RaiseExceptionOccurred(e.Error);
            return;
        }
        SearchSession current = (SearchSession)e.Result;
        // A session that was replaced while running is not finished.
        if (current == session && current != null)
            current.Finish();
    }

    /// <summary>Each searched page's hits are shown as soon as the page is done.</summary>
    private void OnSearchProgress(object sender, ProgressChangedEventArgs e)
    {
        SearchSession current = session;
        // Progress states other than an int are ignored; the session is read from the field, so
        // each report goes to whatever session is current when it arrives.
        if (current != null && e.UserState is int)
            current.Publish((int)e.UserState);
    }
}

/*
 * Searches the page text of a document for one term and steps through the hits. The constructor
 * fixes the start page at the canvas's current page. Run, on a BackgroundWorker, fills a hit list
 * for each page once, raising SearchProgressing for each page and reporting percent progress; it
 * then calls Step to pick the next hit from the current page and position in the chosen direction.
 * Finish, back on the UI thread, copies the hits into the canvas highlights, scrolls to the
 * current hit and raises Searched. Finish and Publish do nothing once the canvas has moved to a
 * different RenderWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Resources;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

class SearchSession : IDisposable
{
    private SearchToolBar toolBar;
    private ViewerCanvas canvas;
    private int startPage;
    private bool wrapped;
    private bool found;
    private int currentPage;
    private int currentPosition;
    private int resultCount;
    private int lastPage;
    private bool forward;
    private int pageCount;
    private bool showCompleteDialog;
    private string searchTerm;
    private int resultPage;
    private int resultPosition;
    private MatchOptions matchOption;
    private bool canceled;
    private TimeSpan duration;

    delegate void SearchProgressingHandler(SearchProgressingEventArgs e);

    internal int ResultCount
    {
        get { return resultCount; }
        set { resultCount = value; }
    }

    internal bool ShowCompleteDialog
    {
        get { return showCompleteDialog; }
        set { showCompleteDialog = value; }
    }

    internal string SearchTerm
    {
        get { return searchTerm; }
        set { searchTerm = value; }
    }

    internal MatchOptions MatchOption
    {
        get { return matchOption; }
        set { matchOption = value; }
    }

    internal TimeSpan Duration
    {
        get { return duration; }
        set { duration = value; }
    }

    delegate void SearchedHandler(SearchedEventArgs e);

    private List<SelectionTracker>[] hits;
    private RenderWorker worker;
    private SelectionTracker firstHit;
    private SelectionTracker hit;
    private SearchStatus status;

    /// <summary>A search for term from the canvas's current page.</summary>
    internal SearchSession(SearchToolBar toolBar, ViewerCanvas canvas, string term, MatchOptions option)
    {
        this.toolBar = toolBar;
        this.canvas = canvas;
        this.worker = canvas.Worker;
        this.searchTerm = term;
        this.matchOption = option;
        this.pageCount = this.worker.Document.PageCount;
        this.startPage = canvas.CurrentPageIndex;
        this.currentPage = this.startPage;
        // Starting at -1 lets the first forward step accept a hit at index 0 on the start page.
        this.currentPosition = -1;
        this.hits = new List<SelectionTracker>[this.pageCount];
    }

    internal bool Forward
    {
        get { return forward; }
        set { forward = value; }
    }

    internal bool IsFor(RenderWorker renderWorker)
    {
        return this.worker == renderWorker;
    }

    /// <summary>The hits found on a page so far (null while not searched).</summary>
    internal List<SelectionTracker> HitsOn(int page)
    {
        return this.hits[page];
    }

    /// <summary>
    /// Runs on the search worker: the first time every page is searched from the start page
    /// (SearchProgressing before each, which may cancel); then the next hit in the direction is taken.
    /// A step that comes round to the session's first hit again completes the search.
    /// </summary>
    internal void Run(BackgroundWorker searchWorker)
    {
        DateTime started = DateTime.Now;
        this.canceled = false;
        for (int i = 0; i < this.pageCount; i++)
        {
            int page = (this.startPage + i) % this.pageCount;
            // Pages searched by an earlier Run are skipped, so a later Run with every page filled
            // goes straight to Step.
            if (this.hits[page] != null)
                continue;
            SearchProgressingEventArgs args = new SearchProgressingEventArgs(this.searchTerm, (int)this.matchOption, page + 1);
            PdfViewer viewer = this.canvas.ParentViewer;
            // The event is raised on the canvas's thread, and Invoke blocks until the handlers
            // return, so a Cancel they set is visible on the next line.
            if (this.canvas.InvokeRequired)
                this.canvas.Invoke(new SearchProgressingHandler(viewer.RaiseSearchProgressing), args);
            else
                viewer.RaiseSearchProgressing(args);
            // Cancelling returns before Step and before Duration is set, leaving the pages already
            // searched filled for a later Run.
            if (args.Cancel || searchWorker.CancellationPending)
            {
                this.canceled = true;
                this.status = SearchStatus.Canceled;
                return;
            }
            this.hits[page] = this.FindOnPage(page);
            this.resultCount += this.hits[page].Count;
            this.lastPage = page;
            // Percent done counts pages, not hits: with 4 pages the reports are 25, 50, 75 and
            // 100, each carrying the page index as user state.
            searchWorker.ReportProgress(100 * (i + 1) / this.pageCount, page);
        }
        this.Step();
        this.duration = DateTime.Now - started;
    }

    private void Step()
    {
        this.found = false;
        this.status = SearchStatus.Completed;
        this.showCompleteDialog = true;
        // With no hits anywhere, the search is Completed with nothing found and the complete
        // dialog requested.
        if (this.resultCount == 0)
            return;
        int page = this.currentPage;
        int position = this.currentPosition;
        // Making pageCount + 1 passes revisits the start page with a reset position, so a hit
        // before the current one on that page can still be reached. For example, going forward
        // with 3 pages, at page 1 position 10, with the only hit at page 1 index 5: pages 1, 2 and
        // 0 give nothing, and the fourth pass returns to page 1 from -1 and finds 5.
        for (int n = 0; n <= this.pageCount; n++)
        {
            List<SelectionTracker> list = this.hits[page];
            SelectionTracker candidate = null;
            // Forward takes the smallest start index after the position; backward takes the
            // largest before it.
            foreach (SelectionTracker item in list)
                if (this.forward ? item.startIndex > position && (candidate == null || item.startIndex < candidate.startIndex)
                                 : item.startIndex < position && (candidate == null || item.startIndex > candidate.startIndex))
                    candidate = item;
            if (candidate != null)
            {
                // Coming back to the session's first hit ends a cycle: found stays false, the
                // status stays Completed and the dialog is requested. The current page and
                // position are not moved, so the next Step finds the same hit again and it becomes
                // the new first hit.
                if (candidate == this.firstHit)
                {
                    this.firstHit = null;
                    this.wrapped = true;
                    return;
                }
                if (this.firstHit == null)
                    this.firstHit = candidate;
                this.hit = candidate;
                this.found = true;
                this.status = SearchStatus.Progressing;
                this.showCompleteDialog = false;
                this.currentPage = this.resultPage = page;
                this.currentPosition = this.resultPosition = candidate.startIndex;
                return;
            }
            // Moving to another page resets the position to before its first character when going
            // forward, or after its last when going back.
            page = this.forward ? (page + 1) % this.pageCount : (page + this.pageCount - 1) % this.pageCount;
            position = this.forward ? -1 : int.MaxValue;
        }
    }

    private List<SelectionTracker> FindOnPage(int page)
    {
        List<SelectionTracker> list = new List<SelectionTracker>();
        string text;
        PageTextHandle handle = this.worker.Cache.GetPage(page);
        try
        {
            text = handle.GetAllText();
        }
        finally
        {
            // The page is unlocked even if reading its text throws, so the cache can still evict
            // it later.
            this.worker.Cache.Unlock(page);
        }
        // Both choices are ordinal, so the case-insensitive match ignores culture.
        StringComparison comparison = (this.matchOption & MatchOptions.CaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        bool wholeWord = (this.matchOption & MatchOptions.WholeWordOnly) != 0;
        int index = 0;
        while ((index = text.IndexOf(this.searchTerm, index, comparison)) >= 0)
        {
            int end = index + this.searchTerm.Length;
            // A whole-word match needs a non-letter, non-digit or the edge of the text on both
            // sides: in 'cat cats' the term 'cat' matches at 0 only.
            if (!wholeWord || ((index == 0 || !char.IsLetterOrDigit(text[index - 1])) && (end >= text.Length || !char.IsLetterOrDigit(text[end]))))
            {
                SelectionTracker item = new SelectionTracker(this.worker, this.canvas.Settings);
                item.Select(page, index, end - 1);
                list.Add(item);
            }
            // Advancing one character at a time keeps overlapping matches: 'aa' in 'aaa' is found
            // at 0 and at 1.
            index = index + 1;
        }
        return list;
    }

    /// <summary>On the UI thread after the worker: hits highlighted, the current one shown, Searched raised.</summary>
    internal void Finish()
    {
        PdfViewer viewer = this.canvas.ParentViewer;
        // If the canvas has since taken another worker, these results are dropped without raising
        // Searched.
        if (this.worker != this.canvas.Worker)
            return;
        for (int page = 0; page < this.pageCount; page++)
            this.Publish(page);
        if (this.found)
        {
            HighlightHolder holder = this.canvas.EnsureHighlighter();
            holder.Pair.First = this.resultPage;
            holder.Pair.Second = this.resultPosition;
            if (this.canvas.CurrentPageIndex != this.resultPage)
                this.canvas.GoToPage(this.resultPage, true);
            this.canvas.Invalidate();
        }
        SearchedEventArgs args = new SearchedEventArgs(this.resultCount, this.status, this.showCompleteDialog, this.found ? this.resultPage + 1 : 0,
            this.found ? this.resultPosition : -1, this.searchTerm, (int)this.matchOption);
        viewer.RaiseSearched(args);
        // The message box appears only if the handlers left ShowSearchCompleteDialog set and the
        // status is Completed, never after a cancel.
        if (args.ShowSearchCompleteDialog && this.status == SearchStatus.Completed)
            MessageBox.Show(viewer, "The search is complete. Matches found: " + this.resultCount + ".", "Search", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>Puts a searched page's hits into the canvas highlights.</summary>
    internal void Publish(int page)
    {
        // Empty lists are not published, leaving any existing highlights for that page untouched.
        if (this.hits[page] != null && this.hits[page].Count > 0 && this.worker == this.canvas.Worker)
        {
            this.canvas.HighLights[page] = this.hits[page];
            this.canvas.Invalidate();
        }
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

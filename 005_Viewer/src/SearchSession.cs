using System;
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

    protected virtual void Dispose5(bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose5(true);
        GC.SuppressFinalize(this);
    }
}

/*
 * Drives a PDF viewer hosted in a WinForms Host through its bookmarks and thumbnails panel, search
 * toolbar, text selection, link clicks, view history, two-up layout and toolbar binding, mostly on
 * the three-page document MakeDocument writes. Non-public controls are found by type name in a
 * recursive walk of the control tree (All, Find) and reached by reflection (Get, Call, Mouse),
 * with Mouse calling the protected mouse handlers directly. OpenHost installs a WinForms
 * synchronization context before opening, and Until pumps messages while it polls, so work the
 * viewer posts to the UI thread runs during a test. SearchRun wraps one toolbar search session and
 * its events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;
using Xunit;

/// <summary>Bookmarks, thumbnails, search, selection and links through the viewer as the example hosts it.</summary>
public class NavigationSearchTests
{
    /// <summary>
    /// Instance members only, public or not, so Get and Call reach non-public properties and
    /// methods too.
    /// </summary>
    internal const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>Three pages with known text, a nested outline and four links on page 1 (go-to, URI, launch, remote go-to).</summary>
    internal static string MakeDocument()
    {
        // Positions are PDF points from the bottom left: each title at y 700, and on page 1 four
        // lines at y 110, 160, 210 and 260 (each Td moves 50 up), one inside each link rectangle.
        // Page 2 holds four forms of "word" and page 3 one, which the search counts rely on.
        string[] pages = {
            "BT /F1 24 Tf 72 700 Td (Alpha search text) Tj ET BT /F1 14 Tf 60 110 Td (Go to page three) Tj 0 50 Td (Open web page) Tj 0 50 Td (Launch notes) Tj 0 50 Td (Other document) Tj ET",
            "BT /F1 24 Tf 72 700 Td (Searching words: Word, sword, WORD.) Tj ET",
            "BT /F1 24 Tf 72 700 Td (Third page word) Tj ET" };
        // The references assume each entry's object number is its position counting from 1: pages
        // 5, 7 and 9 with contents 6, 8 and 10, outline items 11 to 13, links 14 to 17.
        var objs = new List<string> {
            "<< /Type /Catalog /Pages 2 0 R /Outlines 4 0 R /PageMode /UseOutlines >>",
            "<< /Type /Pages /Kids [5 0 R 7 0 R 9 0 R] /Count 3 >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            "<< /Type /Outlines /First 11 0 R /Last 13 0 R /Count 2 >>" };
        for (int i = 0; i < 3; i++)
        {
            // Page i's content stream is object 6 + 2i (6, 8, 10), and only page 1 carries the
            // four link annotations.
            objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (6 + 2 * i) + " 0 R" + (i == 0 ? " /Annots [14 0 R 15 0 R 16 0 R 17 0 R]" : "") + " >>");
            // /Length is the character count, which equals the byte count for this ASCII content.
            objs.Add("<< /Length " + pages[i].Length + " >>\nstream\n" + pages[i] + "\nendstream");
        }
        // The negative /Count keeps Chapter 1's single child closed at first, which is why Section
        // 1.1 only shows after Toggle.
        objs.Add("<< /Title (Chapter 1) /Parent 4 0 R /Next 13 0 R /First 12 0 R /Last 12 0 R /Count -1 /Dest [5 0 R /Fit] >>");
        objs.Add("<< /Title (Section 1.1) /Parent 11 0 R /Dest [7 0 R /Fit] >>");
        objs.Add("<< /Title (Chapter 2) /Parent 4 0 R /Prev 11 0 R /Dest [9 0 R /Fit] >>");
        // The first link is a plain destination to page 3 (object 9); the other three are URI,
        // Launch and GoToR actions.
        string[] actions = { "/Dest [9 0 R /Fit]", "/A << /S /URI /URI (http://127.0.0.1/help) >>", "/A << /S /Launch /F (notes.txt) >>", "/A << /S /GoToR /F (other.pdf) /D [0 /Fit] >>" };
        // Link i spans y 100 + 50i to 130 + 50i, e.g. 150 to 180 for i = 1, around the text line
        // at 160.
        for (int i = 0; i < 4; i++)
            objs.Add("<< /Type /Annot /Subtype /Link /Rect [50 " + (100 + 50 * i) + " 250 " + (130 + 50 * i) + "] /Border [0 0 1] " + actions[i] + " >>");
        return TestPdf.Write("navsearch", objs);
    }

    static Host OpenHost()
    {
        // Continuations the viewer posts through the synchronization context run when DoEvents
        // pumps messages.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Host host = new Host();
        Assert.True(host.Viewer.Open(MakeDocument()));
        Application.DoEvents();
        return host;
    }

    static void Until(Func<bool> condition)
    {
        // Up to 1000 polls 10 ms apart, about ten seconds, pumping messages between them; the
        // final assert fails if the condition is still false.
        for (int i = 0; i < 1000 && !condition(); i++) { Application.DoEvents(); Thread.Sleep(10); }
        Assert.True(condition());
    }

    /// <summary>
    /// Depth-first, each control yielded before its children.
    /// </summary>
    static IEnumerable<Control> All(Control root)
    {
        foreach (Control c in root.Controls)
        {
            yield return c;
            foreach (Control d in All(c)) yield return d;
        }
    }

    /// <summary>
    /// Disposed controls are passed over, so once the thumbnail control is rebuilt the new one is
    /// returned rather than the old.
    /// </summary>
    static Control Find(Control root, string typeName) { return All(root).First(c => c.GetType().Name == typeName && !c.IsDisposed); }
    static object Get(object o, string name) { return o.GetType().GetProperty(name, Any).GetValue(o); }
    internal static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }

    static void Mouse(Control control, string method, Point p, MouseButtons buttons)
    {
        // The method is looked up on Control, and invoking a virtual method dispatches to the
        // control's override; the args carry one click and no wheel delta.
        typeof(Control).GetMethod(method, Any).Invoke(control, new object[] { new MouseEventArgs(buttons, 1, p.X, p.Y, 0) });
    }

    /// <summary>The canvas pixel of a point on a page (points from the page's top left).</summary>
    static Point At(Host host, int page, float x, float y)
    {
        // Pixels per point come from the visible area's width and serve both axes; e.g. Left 0,
        // Right 612, PixelLeft 10, PixelRight 622 give 1 pixel per point, so x 74 maps to pixel
        // 84.
        PageVisibleArea a = host.Areas.First(v => v.PageNumber == page);
        float perPoint = (a.PixelRight - a.PixelLeft) / (a.Right - a.Left);
        return new Point((int)(a.PixelLeft + (x - a.Left) * perPoint), (int)(a.PixelTop + (y - a.Top) * perPoint));
    }

    static Control Canvas(Host host) { return Find(host.Viewer, "ViewerCanvas"); }

    [Fact]
    public void BookmarksShowOutlineAndGoToPage()
    {
        using (Host host = OpenHost())
        {
            PdfNavigationPanel panel = host.Viewer.NavigationPanel;
            Assert.True(panel.Visible);
            Assert.Equal(NavigationPane.Bookmark, panel.VisibleNavigationPane);
            // Visible bookmark items in on-screen order (by Top), read through their non-public
            // Bookmark property.
            Func<string[]> shown = () => All(panel).Where(c => c.GetType().Name == "BookmarkItem" && c.Visible).OrderBy(c => c.Top).Select(c => ((Bookmark)Get(c, "Bookmark")).Title).ToArray();
            Assert.Equal(new[] { "Chapter 1", "Chapter 2" }, shown());
            Control chapter1 = All(panel).First(c => c.GetType().Name == "BookmarkItem");
            // Toggle opens Chapter 1, revealing its child between the two chapters.
            Call(chapter1, "Toggle");
            Assert.Equal(new[] { "Chapter 1", "Section 1.1", "Chapter 2" }, shown());
            Control section = All(panel).First(c => c.GetType().Name == "BookmarkItem" && ((Bookmark)Get(c, "Bookmark")).Title == "Section 1.1");
            // Pressing Section 1.1 goes to its destination, object 7, the second page.
            Mouse(section, "OnMouseDown", new Point(50, 5), MouseButtons.Left);
            Assert.Equal(2, host.Viewer.CurrentPage);
            ((Button)All(panel).First(c => c.Name == "BookmarksButton")).PerformClick();
            // Pressing the Bookmarks button again closed the pane and narrowed the panel to 55
            // pixels.
            Assert.Equal(NavigationPane.None, panel.VisibleNavigationPane);
            Assert.Equal(55, panel.Width);
        }
    }

    [Fact]
    public void ThumbnailsRenderEnlargeAndGoToPage()
    {
        using (Host host = OpenHost())
        {
            PdfNavigationPanel panel = host.Viewer.NavigationPanel;
            ((Button)All(panel).First(c => c.Name == "ThumbnailsButton")).PerformClick();
            Assert.Equal(NavigationPane.PageThumbnail, panel.VisibleNavigationPane);
            Control thumbs = Find(panel, "ThumbnailControl");
            // Thumbnail 1 may not be drawn yet, so the test polls until it is.
            Until(() => (bool)Call(thumbs, "IsRendered", 1));
            Size before = (Size)Get(thumbs, "ThumbnailSize");
            ContextMenu menu = (ContextMenu)Get(Find(panel, "NavigationPaneView"), "PaneMenu");
            // Enlarge disposes the thumbnail control and builds a new one 1.2 times the size,
            // truncated, e.g. 100 × 130 becoming 120 × 156.
            menu.MenuItems.Cast<MenuItem>().First(m => m.Name == "EnlargeThumbnailsItem").PerformClick();
            Assert.True(thumbs.IsDisposed);
            thumbs = Find(panel, "ThumbnailControl");
            Assert.Equal(new Size((int)(before.Width * 1.2), (int)(before.Height * 1.2)), (Size)Get(thumbs, "ThumbnailSize"));
            menu.MenuItems.Cast<MenuItem>().First(m => m.Name == "ReduceThumbnailsItem").PerformClick();
            thumbs = Find(panel, "ThumbnailControl");
            // Scans down at x 60 for the first point whose IndexAt is 2, the third page's
            // thumbnail.
            Point third = Enumerable.Range(0, 2000).Select(y => new Point(60, y)).First(p => (int)Call(thumbs, "IndexAt", p) == 2);
            Mouse(thumbs, "OnMouseDown", third, MouseButtons.Left);
            // Clicking it moves to page 3 and selects index 2: page numbers count from 1, indexes
            // from 0.
            Assert.Equal(3, host.Viewer.CurrentPage);
            Assert.Equal(2, (int)Get(thumbs, "SelectedIndex"));
            // Opening another file disposes the thumbnails and closes the pane.
            Assert.True(host.Viewer.Open(TestPdf.Make("nav-plain")));
            Assert.True(thumbs.IsDisposed);
            Assert.Equal(NavigationPane.None, panel.VisibleNavigationPane);
            Assert.Equal(55, panel.Width);
        }
    }

    /// <summary>
    /// Collects the page of every SearchProgressing and every Searched result for one search
    /// session on a host.
    /// </summary>
    sealed class SearchRun
    {
        internal readonly List<SearchedEventArgs> Results = new List<SearchedEventArgs>();
        internal readonly List<int> Pages = new List<int>();
        internal bool CancelProgress;
        readonly Host host;
        readonly ToolStrip bar;

        internal SearchRun(Host host)
        {
            this.host = host;
            // CancelProgress is read on each progress event, so a test can set it after
            // construction.
            host.Viewer.SearchProgressing += (s, e) => { Pages.Add(e.CurrentPageNumber); e.Cancel = CancelProgress; };
            // The completion dialog is switched off so no modal window holds up the test.
            host.Viewer.Searched += (s, e) => { e.ShowSearchCompleteDialog = false; Results.Add(e); };
            host.Click(PdfToolStripItems.Find);
            // The search bar is looked up after Find has been clicked.
            bar = (ToolStrip)NavigationSearchTests.Find(host.Viewer, "SearchToolBar");
        }

        internal SearchedEventArgs Find(string text, bool caseSensitive, bool wholeWord)
        {
            bar.Items["SearchTextBox"].Text = text;
            // The options drop-down is the bar's first drop-down button; its two items are checked
            // directly.
            ToolStripDropDownButton options = bar.Items.OfType<ToolStripDropDownButton>().First();
            ((ToolStripMenuItem)options.DropDownItems["CaseSensitive"]).Checked = caseSensitive;
            ((ToolStripMenuItem)options.DropDownItems["WholeWord"]).Checked = wholeWord;
            return Next();
        }

        internal SearchedEventArgs Next()
        {
            // Waits for a new Searched result and then for FindNext to be enabled again before the
            // next click can happen.
            int count = Results.Count;
            bar.Items["FindNext"].PerformClick();
            Until(() => Results.Count > count);
            Until(() => bar.Items["FindNext"].Enabled);
            return Results.Last();
        }

        /// <summary>
        /// Page keys of the canvas's non-public highlight map, in ascending order.
        /// </summary>
        internal int[] Highlighted { get { return ((System.Collections.IDictionary)Get(Canvas(host), "HighLights")).Keys.Cast<int>().OrderBy(k => k).ToArray(); } }
    }

    [Fact]
    public void SearchCountsHitsWithOptionsAndHighlights()
    {
        using (Host host = OpenHost())
        {
            SearchRun run = new SearchRun(host);
            SearchedEventArgs e = run.Find("word", false, false);
            // Without case or whole-word matching, "word" hits words, Word, sword and WORD on page
            // 2 and word on page 3: 5 hits, the first on page 2.
            Assert.Equal(SearchStatus.Progressing, e.Status);
            Assert.Equal(5, e.Count);
            Assert.Equal(2, e.SearchResultPageNumber);
            // Progress is reported for every page, page 1 included though it has no hit.
            Assert.Equal(new[] { 1, 2, 3 }, run.Pages.ToArray());
            Assert.Equal(2, host.Viewer.CurrentPage);
            // Keys 1 and 2 stand for pages 2 and 3, counting from 0.
            Assert.Equal(new[] { 1, 2 }, run.Highlighted);

            // Case-sensitive whole words leave only "word" on page 3: words and sword are longer
            // words, Word and WORD differ in case.
            e = run.Find("word", true, true);
            Assert.Equal(MatchOptions.All, e.MatchOption);
            Assert.Equal(1, e.Count);
            Assert.Equal(3, e.SearchResultPageNumber);
            Assert.Equal(new[] { 2 }, run.Highlighted);
            // Next after the only hit ends the search as Completed.
            e = run.Next();
            Assert.Equal(SearchStatus.Completed, e.Status);
            Assert.True(e.Completed);

            // Case-sensitive without whole word finds the single WORD on page 2.
            e = run.Find("WORD", true, false);
            Assert.Equal(1, e.Count);
            // "Pag" appears only inside "page", so as a whole word it finds nothing.
            e = run.Find("Pag", false, true);
            Assert.Equal(SearchStatus.Completed, e.Status);
            Assert.Equal(0, e.Count);
        }
    }

    [Fact]
    public void SearchCanceledFromProgressEvent()
    {
        using (Host host = OpenHost())
        {
            SearchRun run = new SearchRun(host);
            // Cancelling on the first progress event ends the search as Canceled with nothing
            // highlighted.
            run.CancelProgress = true;
            SearchedEventArgs e = run.Find("word", false, false);
            Assert.Equal(SearchStatus.Canceled, e.Status);
            Assert.Empty(run.Highlighted);
        }
    }

    [Fact]
    public void SelectedTextIsCopied()
    {
        using (Host host = OpenHost())
        {
            host.Viewer.CursorMode = CursorMode.TextSelectionMode;
            List<string> events = new List<string>();
            ContextMenuStrip menu = null;
            host.Viewer.TextSelecting += (s, e) => events.Add("selecting");
            host.Viewer.TextSelected += (s, e) => events.Add("selected:" + e.SelectedText);
            host.Viewer.ContextMenuShowing += (s, e) => { menu = e.AssignedContextMenu; events.Add("menu:" + e.MenuContextType); };
            Control canvas = Canvas(host);
            // Drags along page 1's title: its baseline is 700 from the bottom, 92 points from the
            // top, so y 80 falls within the 24-point glyphs starting at x 72.
            Mouse(canvas, "OnMouseDown", At(host, 1, 74, 80), MouseButtons.Left);
            Mouse(canvas, "OnMouseMove", At(host, 1, 150, 80), MouseButtons.Left);
            Mouse(canvas, "OnMouseUp", At(host, 1, 207, 80), MouseButtons.Left);
            // Stopping at x 207 ends the selection before "text", and TextSelecting fires before
            // TextSelected.
            Assert.Equal(new[] { "selecting", "selected:Alpha search" }, events.ToArray());
            // A right-button release over the selection raises ContextMenuShowing with the
            // TextSelected context.
            Mouse(canvas, "OnMouseUp", At(host, 1, 100, 80), MouseButtons.Right);
            Assert.Equal("menu:TextSelected", events.Last());
            // Copy puts the selection on the clipboard; the menu is then closed so it does not
            // stay open.
            menu.Items["Copy"].PerformClick();
            menu.Close();
            Assert.Equal("Alpha search", Clipboard.GetText());
        }
    }

    [Fact]
    public void SelectionCanceledByHost()
    {
        using (Host host = OpenHost())
        {
            host.Viewer.CursorMode = CursorMode.TextSelectionMode;
            bool selected = false;
            // Cancelling TextSelecting keeps the drag from raising TextSelected.
            host.Viewer.TextSelecting += (s, e) => e.Cancel = true;
            host.Viewer.TextSelected += (s, e) => selected = true;
            Control canvas = Canvas(host);
            Mouse(canvas, "OnMouseDown", At(host, 1, 74, 80), MouseButtons.Left);
            Mouse(canvas, "OnMouseUp", At(host, 1, 170, 80), MouseButtons.Left);
            Assert.False(selected);
        }
    }

    [Fact]
    public void LongHistoryGoesBackToItsFirstViewAndOn()
    {
        using (Host host = OpenHost())
        {
            // 35 moves are more views than the 30 the history keeps.
            for (int i = 0; i < 35; i++)
                host.Viewer.GoToPage(2 + i % 2);
            // The loop above alternates pages 2, 3, 2, ... so each move adds a view; this one goes
            // back as far as the history allows.
            while (host.Viewer.CanGoToPreviousView)
                host.Viewer.GoToPreviousView();
            // A new move after going back leaves a previous view but no next one.
            host.Viewer.GoToPage(3);
            Assert.True(host.Viewer.CanGoToPreviousView);
            Assert.False(host.Viewer.CanGoToNextView);
            ceTe.BelleTor.Viewer.View view = host.Viewer.CurrentView;
            // A view never equals null or an object of another type.
            Assert.False(view.Equals(null));
            Assert.False(view.Equals("page 3"));
        }
    }

    [Fact]
    public void ToolbarFollowsTheViewerItIsMovedTo()
    {
        using (Host host = new Host())
        {
            // A second viewer in the same form; the strip is moved to it and the first viewer is
            // disposed.
            PdfViewer other = new PdfViewer { Dock = DockStyle.Fill };
            host.Form.Controls.Add(other);
            host.Strip.AssociateToPdfViewer(other);
            host.Viewer.Dispose();
            Assert.True(other.Open(MakeDocument()));
            // The total-pages item shows the new viewer's three pages, so the strip follows the
            // viewer it was moved to.
            Assert.Equal("/ 3", host.Item(PdfToolStripItems.TotalPages).Text);
        }
    }

    [Fact]
    public void TwoUpRightPageKeepsItsPlaceWhenTheShortLeftPageScrollsAway()
    {
        // Page 1 is 612 × 200 points and page 2 612 × 14000, so the two-up row is as tall as page
        // 2.
        float[][] sizes = { new float[] { 612, 200 }, new float[] { 612, 14000 } };
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("facing", null, false, sizes));
            host.Viewer.PageDisplayMode = PageDisplayMode.TwoUp;
            host.Viewer.ZoomPercent = 25;
            // The short page sits halfway down the tall row: both show there, the right one alone at the row's end.
            host.Viewer.ScrollBy(0, 2000);
            PageVisibleArea[] both = host.Areas;
            Assert.Equal(new[] { 1, 2 }, both.Select(a => a.PageNumber).ToArray());
            // Scrolling far past the end leaves page 2 alone, still at the left edge it had beside
            // page 1.
            host.Viewer.ScrollBy(0, 99999);
            PageVisibleArea right = Assert.Single(host.Areas);
            Assert.Equal(2, right.PageNumber);
            Assert.Equal(both[1].PixelLeft, right.PixelLeft);
        }
    }

    [Fact]
    public void LinksRaiseLinkClickWithTheirActions()
    {
        using (Host host = OpenHost())
        {
            List<ceTe.BelleTor.Viewer.Action> actions = new List<ceTe.BelleTor.Viewer.Action>();
            // Every action but GoTo is cancelled, so the URI, launch and remote links open nothing
            // while GoTo changes page.
            host.Viewer.LinkClick += (s, e) => { actions.Add(e.Action); e.Cancel = e.Action.ActionType != ActionType.GoTo; };
            host.Viewer.ZoomPercent = 50;
            Control canvas = Canvas(host);
            // Link i's middle is 115 + 50i points from the bottom, turned into points from the top
            // of the 792-point page; e.g. i = 1 gives 792 - 165 = 627.
            Func<int, Point> link = i => At(host, 1, 150, 792 - (115 + 50 * i));
            Point[] points = Enumerable.Range(0, 4).Select(link).ToArray();
            // The GoTo link is clicked last because it leaves page 1, where the other points lie.
            foreach (int i in new[] { 1, 2, 3, 0 })
            {
                Mouse(canvas, "OnMouseDown", points[i], MouseButtons.Left);
                Mouse(canvas, "OnMouseUp", points[i], MouseButtons.Left);
            }
            Assert.Equal(new[] { ActionType.URI, ActionType.Launch, ActionType.RemoteGoTo, ActionType.GoTo }, actions.Select(a => a.ActionType).ToArray());
            Assert.Equal("http://127.0.0.1/help", ((URIAction)actions[0]).URIpath);
            Assert.Equal("notes.txt", ((LaunchAction)actions[1]).FilePath);
            Assert.Equal("other.pdf", ((RemoteGoToAction)actions[2]).FilePath);
            Assert.Equal(3, ((GoToAction)actions[3]).PageNumber);
            Assert.Equal(3, host.Viewer.CurrentPage);
            // A click on page 3, which has no links, raises no LinkClick.
            Mouse(canvas, "OnMouseDown", At(host, 3, 300, 400), MouseButtons.Left);
            Mouse(canvas, "OnMouseUp", At(host, 3, 300, 400), MouseButtons.Left);
            Assert.Equal(4, actions.Count);
        }
    }
}

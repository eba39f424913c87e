/*
 * Builds small PDFs with chosen page sizes and opens them through the v5 PdfDocument. It then
 * checks that the two layout classes agree for each display mode on page offsets, total heights
 * and visible sections: PageLayoutEngine, zoomed with ApplyZoomFactor, and PageLayout, zoomed with
 * ApplyZoom and then laid out with RefreshLayout. Further tests drive only the engine through zoom
 * modes, scrolling and page navigation. The remaining tests check View snapshot comparison, and
 * check that the link action types and toolbar keys agree with the v5 assembly. Both classes
 * expose internal section objects, which are read by reflection, so the property names passed to
 * Get must match them exactly.
 */
extern alias v5;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ceTe.BelleTor.Viewer;
using Xunit;
using PdfDocument = v5::ceTe.BelleTor.Viewer.PdfDocument;

public class Viewer4Tests
{
    // Points; at 72 dpi and zoom 0.5 the pages are 306x396, 421x298, 306x396, 210x298, 306x396 pixels.
    static readonly int[][] Sizes = { new[] { 612, 792 }, new[] { 842, 596 }, new[] { 612, 792 }, new[] { 420, 596 }, new[] { 612, 792 } };
    /// <summary>
    /// Both layout classes get this 800x600 area. The expected values below show 20 pixels of
    /// horizontal margin in all, since FitWidth gives 780, and a 10-pixel gap between pages and
    /// between rows.
    /// </summary>
    static readonly Rectangle Viewport = new Rectangle(0, 0, 800, 600);

    /// <summary>
    /// Writes a minimal PDF. Object 1 is the catalog and object 2 is the page tree, whose Kids
    /// refer to objects 3 onward. Each size then gets one page object, whose MediaBox carries its
    /// width and height in points. With the default five sizes there are seven objects, so the xref
    /// section reads 0 8. A null argument selects Sizes.
    /// </summary>
    static PdfDocument Open(int[][] sizes = null)
    {
        sizes = sizes ?? Sizes;
        var objs = new System.Collections.Generic.List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [" + string.Join(" ", sizes.Select((s, i) => (3 + i) + " 0 R")) + "] /Count " + sizes.Length + " >>" };
        objs.AddRange(sizes.Select(s => "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + s[0] + " " + s[1] + "] >>"));
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new System.Collections.Generic.List<int>();
        // Each offset is taken before its object is appended, so it is the byte position of that
        // object's header line. This holds because every character is ASCII, which makes the
        // StringBuilder length equal to the encoded byte count.
        for (int k = 0; k < objs.Count; k++) { offsets.Add(pdf.Length); pdf.Append(k + 1).Append(" 0 obj\n").Append(objs[k]).Append("\nendobj\n"); }
        int xref = pdf.Length;
        // Entry 0 is the free-list head with generation 65535, which is why the count is one more
        // than the number of objects.
        pdf.Append("xref\n0 ").Append(objs.Count + 1).Append("\n0000000000 65535 f \n");
        // Offsets are padded to ten digits so every entry has the fixed width the xref format
        // expects.
        foreach (int o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
        pdf.Append("trailer\n<< /Size ").Append(objs.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        // The path is fixed, so every call rewrites the same file in the temp folder.
        string path = Path.Combine(Path.GetTempPath(), "viewer4-test.pdf");
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes(pdf.ToString()));
        return new PdfDocument(path);
    }

    /// <summary>
    /// The display mode is set in the object initializer, before ApplyZoomFactor runs. The default
    /// zoom of 0.5 gives the pixel sizes noted on Sizes.
    /// </summary>
    static PageLayoutEngine Engine(PdfDocument doc, PageDisplayMode mode, float zoom = 0.5f)
    {
        var engine = new PageLayoutEngine(doc, Viewport, null, null, 72f) { PageDisplayMode = mode };
        engine.ApplyZoomFactor(zoom);
        return engine;
    }

    /// <summary>
    /// PageLayout is given its zoom first and then laid out explicitly at scroll position 0,0.
    /// Tests that need another scroll position call RefreshLayout again.
    /// </summary>
    static PageLayout Layout(PdfDocument doc, PageDisplayMode mode)
    {
        var layout = new PageLayout(doc, Viewport, null, null, 72f) { DisplayMode = mode };
        layout.ApplyZoom(0.5f);
        layout.RefreshLayout(0, 0, false);
        return layout;
    }

    // Sections are 005's (internal) tile objects; their members are read by name.
    static T Get<T>(object section, string name) { return (T)section.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(section); }
    /// <summary>
    /// Page numbers are zero-based and come back in the order the sections are stored.
    /// </summary>
    static int[] Pages(ArrayList sections) { return sections.Cast<object>().Select(s => Get<int>(s, "PageNumber")).ToArray(); }

    /// <summary>
    /// Heights at zoom 0.5 are 396, 298, 396, 298 and 396, and each page or row is followed by a
    /// 10-pixel gap. In single page mode the tops are 0, 396+10=406, 406+298+10=714, 1120 and 1428,
    /// with a total of 1428+396+10=1834. Two-up pairs pages (0,1), (2,3) and (4); each row is as
    /// tall as its taller page, 396, so rows start at 0, 406 and 812 and the total is 1218. With a
    /// cover page, page 0 stands alone and the pairs become (1,2) and (3,4), which gives the same
    /// rows and total.
    /// </summary>
    [Theory]
    [InlineData(PageDisplayMode.SinglePage, new[] { 0, 406, 714, 1120, 1428 }, 1834)]
    [InlineData(PageDisplayMode.SinglePageContinuous, new[] { 0, 406, 714, 1120, 1428 }, 1834)]
    [InlineData(PageDisplayMode.TwoUp, new[] { 0, 0, 406, 406, 812 }, 1218)]
    [InlineData(PageDisplayMode.TwoUpContinuous, new[] { 0, 0, 406, 406, 812 }, 1218)]
    [InlineData(PageDisplayMode.TwoUpWithCoverPage, new[] { 0, 406, 406, 812, 812 }, 1218)]
    [InlineData(PageDisplayMode.TwoUpContinuousWithCoverPage, new[] { 0, 406, 406, 812, 812 }, 1218)]
    public void LaysOutEachDisplayModeAtAZoomFactorInBothEngines(PageDisplayMode mode, int[] offsets, int total)
    {
        using (var doc = Open())
        {
            var engine = Engine(doc, mode);
            Assert.Equal(offsets, engine.PageOffsets);
            Assert.Equal(total, engine.TotalHeight);
            // Widths do not depend on the mode: the 842-point landscape page gives 421 and the
            // 420-point page gives 210.
            Assert.Equal(new[] { 306, 421, 306, 210, 306 }, engine.PageWidths);
            var layout = Layout(doc, mode);
            Assert.Equal(offsets, layout.PageTops);
            Assert.Equal(total, layout.TotalHeight);
            // At scroll 0 both classes must expose sections for the same pages in the same order.
            Assert.Equal(Pages(engine.Sections), Pages(layout.Sections));
        }
    }

    [Fact]
    public void FacingRowIsCentredInTheViewport()
    {
        using (var doc = Open())
        {
            // Row 306 + 421 + margins 20 + gap 10 = 757 wide, centred in 800; the shorter right page is centred in the row.
            var s = Engine(doc, PageDisplayMode.TwoUp).Sections.Cast<object>().ToArray();
            // For the left page, (800 - 757) / 2 = 21, plus a 10-pixel margin, gives X 31. The
            // right page starts after 306 plus the 10-pixel gap, at 347. Vertically the 396-high
            // row sits at (600 - 396) / 2 = 102, and the 298-high page is lowered by (396 - 298) /
            // 2 = 49, to 151.
            Assert.Equal(new[] { new Point(31, 102), new Point(347, 151) }, s.Select(x => Get<Point>(x, "Origin")));
            Assert.Equal(new[] { new Size(306, 396), new Size(421, 298) }, s.Select(x => Get<Size>(x, "Size")));
        }
    }

    [Fact]
    public void FacingRightPageKeepsTheGapWhenTheShortLeftPageIsScrolledPast()
    {
        // 306x100 and 306x1500 pixels: the row 642 wide is centred, the right page at 79 + 10 + 306 + 10 = 405.
        using (var doc = Open(new[] { new[] { 612, 200 }, new[] { 612, 3000 } }))
        {
            var engine = Engine(doc, PageDisplayMode.TwoUp);
            // Scrolling far past the end is clamped. Only page 1 stays in Sections, yet its X must
            // still be measured as if page 0 stood beside it.
            engine.ScrollTo(0, 99999, false);
            var layout = Layout(doc, PageDisplayMode.TwoUp);
            // PageLayout takes the scroll position through RefreshLayout rather than through a
            // scroll method.
            layout.RefreshLayout(0, 99999, false);
            foreach (ArrayList sections in new[] { engine.Sections, layout.Sections })
            {
                Assert.Equal(new[] { 1 }, Pages(sections));
                Assert.Equal(405, Get<Point>(sections[0], "Origin").X);
            }
        }
    }

    [Fact]
    public void ZoomModesFitThePageOrRow()
    {
        using (var doc = Open())
        {
            var engine = Engine(doc, PageDisplayMode.SinglePageContinuous);
            // FitPage must bring the first page to 589 or 590 pixels high, and its width must stay
            // within 780, the width left inside the margins.
            engine.ApplyZoomMode(Zoom.FitPage);
            Assert.InRange(engine.PageHeights[0], 589, 590);
            Assert.True(engine.PageWidths[0] <= 780);
            engine.ApplyZoomMode(Zoom.ActualSize);
            engine.ApplyZoomMode(Zoom.FitWidth);
            var first = engine.Sections.Cast<object>().First(x => Get<int>(x, "PageNumber") == 0);
            // After FitWidth the first page must lie wholly inside the 800-pixel viewport
            // horizontally.
            Assert.InRange(Get<Point>(first, "Origin").X, 0, 800 - engine.PageWidths[0]);
            engine.PageDisplayMode = PageDisplayMode.TwoUp;
            engine.ApplyZoomMode(Zoom.FitWidth);
            // In two-up, FitWidth must fit the whole row into 778 to 780 pixels, counting both
            // page widths plus the 10-pixel gap.
            Assert.InRange(engine.PageWidths[0] + engine.PageWidths[1] + 10, 778, 780);
            var layout = Layout(doc, PageDisplayMode.SinglePageContinuous);
            layout.ApplyZoom(Zoom.FitWidth);
            layout.RefreshLayout(0, 0, false);
            // PageLayout's FitWidth reaches exactly 780, the viewport width less 20 pixels of
            // margin.
            Assert.Equal(780, layout.PageWidths[0]);
        }
    }

    [Fact]
    public void ScrollShowsTheVisibleSectionsAndCurrentPage()
    {
        using (var doc = Open())
        {
            var engine = Engine(doc, PageDisplayMode.SinglePageContinuous);
            int raised = 0;
            engine.ViewChanged += delegate { raised++; };
            engine.ScrollTo(0, 800, true);
            // At scroll 800 the 600-high view spans 800 to 1400. Page 1 ends at 406+298=704 and
            // page 4 starts at 1428, so only page 2 (top 714) and page 3 (top 1120) show. The
            // extent is the total height, 1834, and the width of 441 is the widest page, 421, plus
            // 20 of margin.
            Assert.Equal(new[] { 2, 3 }, Pages(engine.Sections));
            Assert.Equal(2, engine.CurrentPage);
            Assert.Equal(1834, engine.ExtentHeight);
            Assert.Equal(441, engine.ExtentWidth);
            engine.ScrollTo(0, 99999, false);
            // A scroll beyond the end is clamped to 1834 - 600 = 1234. Only one ViewChanged is
            // counted over the two calls, and the first of those calls passed true.
            Assert.Equal(1234, engine.VerticalScroll);
            Assert.Equal(1, raised);
            var layout = Layout(doc, PageDisplayMode.SinglePageContinuous);
            layout.RefreshLayout(0, 800, false);
            Assert.Equal(new[] { 2, 3 }, Pages(layout.Sections));
            Assert.Equal(2, layout.FirstVisiblePage);
        }
    }

    [Fact]
    public void GoesToLastFirstAndAPage()
    {
        using (var doc = Open())
        {
            var engine = Engine(doc, PageDisplayMode.SinglePage);
            engine.GoToLastPage();
            Assert.Equal(new[] { 4 }, Pages(engine.Sections));
            // In single-page mode the extent covers one page: 396 + 10 = 406.
            Assert.Equal(406, engine.ExtentHeight);
            engine.GoToFirstPage();
            Assert.Equal(new[] { 0 }, Pages(engine.Sections));
            Assert.Equal(0, engine.CurrentPage);
            // Above the first page the single-page search would fall back to the last page.
            engine.ScrollTo(0, -5, false);
            Assert.Equal(new[] { 0 }, Pages(engine.Sections));
            engine = Engine(doc, PageDisplayMode.TwoUp);
            // In two-up, going to page 3 shows its whole row, pages 2 and 3, and selects page 3.
            engine.GoToPage(3, true);
            Assert.Equal(new[] { 2, 3 }, Pages(engine.Sections));
            Assert.Equal(3, engine.SelectedPage);
        }
    }

    [Fact]
    public void FitZoomToWidthLowersTheFactorUntilThePageFits()
    {
        using (var doc = Open())
        {
            // The factor starts at 1, so FitZoomToWidth has to lower it to 600 / 800 = 0.75. The
            // range lets the factor land up to 0.001 below that.
            var engine = Engine(doc, PageDisplayMode.SinglePage, 1f);
            engine.FitZoomToWidth(800, 600);
            Assert.InRange(engine.ZoomFactor * 800, 599.2f, 600f);
            // Called again with 700, the factor is not raised, because 0.75 × 800 = 600 already
            // fits.
            engine.FitZoomToWidth(800, 700);
            Assert.InRange(engine.ZoomFactor * 800, 599.2f, 600f);
        }
    }

    [Fact]
    public void ViewSnapshotsCompareNearAndFar()
    {
        var view = new View(1, 1, 10f, 10f, 75f, PageDisplayMode.TwoUp, Zoom.ZoomPercent, 0, 0, 0, 0, 0);
        var near = new View(1, 3, 11.5f, 8.5f, 75f, PageDisplayMode.TwoUp, Zoom.ZoomPercent, 0, 9, 9, 9, 9);
        var far = new View(1, 1, 12.5f, 10f, 75f, PageDisplayMode.TwoUp, Zoom.ZoomPercent, 0, 0, 0, 0, 0);
        // Equals tolerates the 1.5 differences in near's third and fourth arguments, along with
        // its different second and last four arguments. It does not tolerate the 2.5 difference in
        // far's third argument.
        Assert.True(view.Equals(near));
        Assert.False(view.Equals(far));
        // HasSameState ignores the third argument, but it does compare the fifth argument and the
        // Zoom mode.
        Assert.True(view.HasSameState(far));
        Assert.False(view.HasSameState(new View(1, 1, 10f, 10f, 80f, PageDisplayMode.TwoUp, Zoom.ZoomPercent, 0, 0, 0, 0, 0)));
        Assert.False(view.HasSameState(new View(1, 1, 10f, 10f, 75f, PageDisplayMode.TwoUp, Zoom.FitWidth, 0, 0, 0, 0, 0)));
        // Under FitWidth, Equals ignores the fifth argument, so 75 and 80 compare equal.
        Assert.True(new View(1, 1, 10f, 10f, 75f, PageDisplayMode.TwoUp, Zoom.FitWidth, 0, 0, 0, 0, 0).Equals(new View(1, 1, 10f, 10f, 80f, PageDisplayMode.TwoUp, Zoom.FitWidth, 0, 0, 0, 0, 0)));
        // Clone returns a separate instance that still compares equal to the original.
        View clone = view.Clone();
        Assert.NotSame(view, clone);
        Assert.True(clone.Equals(view));
    }

    [Fact]
    public void LinkActionsCarryTheirDataAndToolbarKeysMatchTheViewer()
    {
        var uri = new URIAction { URIpath = "http://127.0.0.1/doc" };
        var remote = new RemoteGoToAction { FilePath = "other.pdf" };
        // The action types here come from the unaliased assembly, yet they must be assignable to
        // the v5 Action base.
        Assert.IsAssignableFrom<v5::ceTe.BelleTor.Viewer.Action>(uri);
        Assert.Equal("http://127.0.0.1/doc", uri.URIpath);
        Assert.Equal("other.pdf", remote.FilePath);
        // Every public static field of PdfToolStripItems must hold a distinct value and equal the
        // field of the same name on the v5 class. A name missing from v5 makes GetField return
        // null, and the test then fails.
        var keys = typeof(PdfToolStripItems).GetFields(BindingFlags.Public | BindingFlags.Static);
        Assert.Equal(keys.Length, keys.Select(f => f.GetValue(null)).Distinct().Count());
        foreach (var key in keys)
            Assert.Equal(typeof(v5::ceTe.BelleTor.Viewer.PdfToolStripItems).GetField(key.Name).GetValue(null), key.GetValue(null));
    }
}

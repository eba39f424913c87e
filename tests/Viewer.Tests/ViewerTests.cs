/*
 * Drives the viewer through a real form and its toolbar, and reaches internal parser, lock and
 * encryption types by reflection. Host builds the form, links the strip to the viewer, and logs
 * open, failure and cursor events as strings that the tests compare. Click and Type push toolbar
 * input and then pump messages, so updates land before the asserts run. Most tests open a file
 * from TestPdf and check page counts, visible areas, zoom, display modes, rotation and view
 * history.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;
using Xunit;
using static NavigationSearchTests;
using Orientation = ceTe.BelleTor.Viewer.Orientation;

/// <summary>A form hosting the toolbar and the viewer, as the example does.</summary>
sealed class Host : IDisposable
{
    internal readonly Form Form = new Form { Width = 900, Height = 700 };
    internal readonly PdfViewer Viewer = new PdfViewer { Dock = DockStyle.Fill };
    internal readonly PdfToolStrip Strip = new PdfToolStrip { Dock = DockStyle.Top };
    /// <summary>
    /// Event log in the order the events were raised; tests compare it with an exact sequence.
    /// </summary>
    internal readonly List<string> Events = new List<string>();

    internal Host()
    {
        Form.Controls.Add(Viewer);
        Form.Controls.Add(Strip);
        Strip.AssociateToPdfViewer(Viewer);
        // Turning off the failure dialog keeps a failed open from showing a modal box that would
        // stall the test; the exception type name is logged instead.
        Viewer.FileOpenFailed += (s, e) => { e.ShowFileOpenFailedDialog = false; Events.Add("failed:" + e.Exception.GetType().Name); };
        Viewer.FileOpened += (s, e) => Events.Add("opened");
        Viewer.CursorModeChanged += (s, e) => Events.Add("cursor:" + e.CursorMode);
        // Showing the form and pumping messages gives the controls handles and a laid-out size
        // before any test measures visible areas.
        Form.Show();
        Application.DoEvents();
    }

    internal ToolStripItem Item(string name) { return Strip.ToolStrip.Items[name]; }
    /// <summary>
    /// Pumps messages after the click so toolbar and viewer updates are applied before the caller
    /// asserts.
    /// </summary>
    internal void Click(string name) { Item(name).PerformClick(); Application.DoEvents(); }

    internal void Type(string boxName, string text)
    {
        ToolStripTextBox box = (ToolStripTextBox)Item(boxName);
        box.Text = text;
        // Calls the protected OnKeyDown of the hosted text box with Enter, standing in for a real
        // keypress so that the typed value is committed.
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box.TextBox, new object[] { new KeyEventArgs(Keys.Enter) });
    }

    /// <summary>
    /// Visible pages with their page-unit and pixel bounds, read again on each access.
    /// </summary>
    internal PageVisibleArea[] Areas { get { return Viewer.GetVisibleAreas(); } }

    public void Dispose()
    {
        Form.Dispose();
        Application.DoEvents();
    }
}

public class ViewerTests
{
    [Fact]
    public void OpenShowsPagesInToolbar()
    {
        using (Host host = new Host())
        {
            // The default Make gives five pages, so the toolbar shows "/ 5" and, on page 1, only
            // forward navigation is enabled.
            Assert.True(host.Viewer.Open(TestPdf.Make("open")));
            Assert.Contains("opened", host.Events);
            Assert.Equal(5, host.Viewer.PageCount);
            Assert.Equal("/ 5", host.Item(PdfToolStripItems.TotalPages).Text);
            Assert.Equal("1", host.Item(PdfToolStripItems.PageNumberTextBox).Text);
            Assert.True(host.Item(PdfToolStripItems.NextPage).Enabled);
            Assert.False(host.Item(PdfToolStripItems.PreviousPage).Enabled);
        }
    }

    [Fact]
    public void OpenButtonAsksForFile()
    {
        using (Host host = new Host())
        {
            // Cancelling in the handler stops the dialog, so "dialog" is the only logged event and
            // no open follows.
            host.Viewer.FileOpenDialogShowing += (s, e) => { host.Events.Add("dialog"); e.Cancel = true; };
            host.Click(PdfToolStripItems.OpenFile);
            Assert.Equal(new[] { "dialog" }, host.Events.ToArray());
        }
    }

    [Fact]
    public void PasswordAskedUntilRight()
    {
        using (Host host = new Host())
        {
            List<string> asked = new List<string>();
            // Answers "wrong" on the first ask and "secret" on the second, so the viewer must ask
            // again after a bad password.
            host.Viewer.PasswordRequired += (s, e) => { asked.Add("ask"); e.Password = asked.Count < 2 ? "wrong" : "secret"; };
            Assert.True(host.Viewer.Open(TestPdf.Encrypted));
            Assert.Equal(2, asked.Count);
            Assert.Equal(5, host.Viewer.PageCount);
            Assert.False(host.Viewer.Document.Permissions.Print);
            // With the right password passed in, no prompt is raised and the count stays at 2.
            Assert.True(host.Viewer.Open(TestPdf.Encrypted, "secret"));
            Assert.Equal(2, asked.Count);
        }
    }

    [Fact]
    public void ThreeWrongPasswordsFail()
    {
        using (Host host = new Host())
        {
            int asked = 0;
            // Always wrong: the viewer asks three times, then gives up with a single failure event
            // and no document.
            host.Viewer.PasswordRequired += (s, e) => { asked++; e.Password = "wrong"; };
            Assert.False(host.Viewer.Open(TestPdf.Encrypted));
            Assert.Equal(3, asked);
            Assert.Equal(new[] { "failed:InvalidPasswordException" }, host.Events.ToArray());
            Assert.Null(host.Viewer.Document);
        }
    }

    [Fact]
    public void CancelledPasswordAndBrokenFileFail()
    {
        using (Host host = new Host())
        {
            // A cancelled prompt is reported as the same InvalidPasswordException; the non-PDF
            // file then fails with DocumentLoadException, and navigation stays disabled.
            host.Viewer.PasswordRequired += (s, e) => e.Cancel = true;
            Assert.False(host.Viewer.Open(TestPdf.Encrypted));
            string broken = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(broken, "not a pdf");
            Assert.False(host.Viewer.Open(broken));
            Assert.Equal(new[] { "failed:InvalidPasswordException", "failed:DocumentLoadException" }, host.Events.ToArray());
            Assert.False(host.Item(PdfToolStripItems.NextPage).Enabled);
        }
    }

    [Fact]
    public void DocumentInfo()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("info", "TwoColumnLeft", true));
            PdfDocument document = host.Viewer.Document;
            // Pages are numbered from 1, so page 2 uses Sizes[1], which is 842 by 595, and page 6
            // of five throws.
            Assert.Equal(842f, document.GetPage(2).Width);
            Assert.Equal(595f, document.GetPage(2).Height);
            Assert.Throws<PdfViewerException>(() => document.GetPage(6));
            Assert.True(document.Permissions.Print && document.Permissions.Modify);
            // Outline destinations point at objects 5 and 9, which are pages 1 and 3.
            Assert.Equal(new[] { "Start:1", "Third page:3" }, document.Bookmarks.Select(b => b.Title + ":" + b.PageNumber).ToArray());
            // TwoColumnLeft maps to TwoUpContinuous and /UseOutlines maps to the bookmark pane;
            // the viewer adopts the document's mode on open.
            Assert.Equal(PageDisplayMode.TwoUpContinuous, document.PageMode);
            Assert.Equal(NavigationPane.Bookmark, document.VisibleNavigationPane);
            Assert.Equal(PageDisplayMode.TwoUpContinuous, host.Viewer.PageDisplayMode);
        }
    }

    [Fact]
    public void NavigateWithToolbarAndPageBox()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("nav"));
            List<string> views = new List<string>();
            // Logs each view change as previous>current page.
            host.Viewer.ViewChanged += (s, e) => views.Add(e.PreviousView.CurrentPageNumber + ">" + e.CurrentView.CurrentPageNumber);
            host.Click(PdfToolStripItems.NextPage);
            Assert.Equal(2, host.Viewer.CurrentPage);
            Assert.Equal(new[] { "1>2" }, views.ToArray());
            host.Click(PdfToolStripItems.LastPage);
            Assert.Equal(5, host.Viewer.CurrentPage);
            Assert.False(host.Item(PdfToolStripItems.NextPage).Enabled);
            host.Click(PdfToolStripItems.FirstPage);
            Assert.Equal(1, host.Viewer.CurrentPage);
            host.Type(PdfToolStripItems.PageNumberTextBox, "3");
            Assert.Equal(3, host.Viewer.CurrentPage);
            // Nine is past the last of five pages, so the page stays at 3 and the box shows 3
            // again.
            host.Type(PdfToolStripItems.PageNumberTextBox, "9");
            Assert.Equal(3, host.Viewer.CurrentPage);
            Assert.Equal("3", host.Item(PdfToolStripItems.PageNumberTextBox).Text);
        }
    }

    [Fact]
    public void ZoomModesAndTypedZoom()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("zoom"));
            PdfViewer viewer = host.Viewer;
            viewer.ZoomMode = Zoom.ActualSize;
            Assert.Equal(100f, viewer.ZoomPercent, 1);
            viewer.ZoomMode = Zoom.FitWidth;
            float fitWidth = viewer.ZoomPercent;
            PageVisibleArea page = host.Areas[0];
            // Visible-area Left and Right are in page units, so fit-width shows the full 612-unit
            // width of page 1.
            Assert.Equal(612f, page.Right - page.Left, 0);
            viewer.ZoomMode = Zoom.FitHeight;
            page = host.Areas.First(a => a.PageNumber == 1);
            // At fit-height, page 1 spans its full 792-unit height.
            Assert.Equal(792f, page.Bottom - page.Top, 0);
            viewer.ZoomMode = Zoom.FitPage;
            Assert.True(viewer.ZoomPercent <= fitWidth);
            // A typed percentage also switches the mode to ZoomPercent.
            host.Type(PdfToolStripItems.ZoomValueTextBox, "150%");
            Assert.Equal(150f, viewer.ZoomPercent, 1);
            Assert.Equal(Zoom.ZoomPercent, viewer.ZoomMode);
            // These asserts pin the steps: zooming in from 150 lands on 200, and two steps out
            // from 200 land on 100, shown as "100%".
            host.Click(PdfToolStripItems.ZoomIn);
            Assert.Equal(200f, viewer.ZoomPercent, 1);
            host.Click(PdfToolStripItems.ZoomOut);
            host.Click(PdfToolStripItems.ZoomOut);
            Assert.Equal(100f, viewer.ZoomPercent, 1);
            Assert.Equal("100%", host.Item(PdfToolStripItems.ZoomValueTextBox).Text);
        }
    }

    [Fact]
    public void MarqueeZoomFillsViewWithRectangle()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("marquee"));
            // At 50%, a 100 by 50 pixel drag covers only a small part of a page, so filling the
            // view with it must push the zoom past 200.
            host.Viewer.ZoomPercent = 50;
            host.Click(PdfToolStripItems.MarqueeZoom);
            // The drawing surface is an internal child control found by its type name; its
            // protected mouse handlers are called directly.
            Control canvas = host.Viewer.Controls.Cast<Control>().First(c => c.GetType().Name == "ViewerCanvas");
            Mouse(canvas, "OnMouseDown", 100, 100, MouseButtons.Left);
            Mouse(canvas, "OnMouseMove", 200, 150, MouseButtons.Left);
            Mouse(canvas, "OnMouseUp", 200, 150, MouseButtons.Left);
            Assert.True(host.Viewer.ZoomPercent > 200f);
        }
    }

    static string Dump(PageVisibleArea[] areas)
    {
        // Page numbers with pixel bounds, used as assertion messages.
        return string.Join(" ", areas.Select(a => a.PageNumber + ":" + a.PixelLeft + "," + a.PixelTop + "-" + a.PixelRight + "," + a.PixelBottom));
    }

    static void Mouse(Control control, string method, int x, int y, MouseButtons buttons)
    {
        // Invokes a protected Control mouse handler with a click count of one and no wheel delta.
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(buttons, 1, x, y, 0) });
    }

    [Theory]
    [InlineData(PageDisplayMode.SinglePageContinuous, 1)]
    [InlineData(PageDisplayMode.TwoUpContinuous, 2)]
    public void FitModesShowPageOrRowWhole(PageDisplayMode mode, int rowPages)
    {
        // Mixes portrait, landscape and small pages, so each fit has to size to the page or row in
        // view.
        float[][] sizes = { new float[] { 612, 792 }, new float[] { 595, 842 }, new float[] { 792, 612 }, new float[] { 400, 500 } };
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("fit", null, false, sizes));
            host.Viewer.PageDisplayMode = mode;
            foreach (Zoom fit in new[] { Zoom.FitWidth, Zoom.FitPage, Zoom.FitWidth })
            {
                // Resetting to ActualSize before each fit makes every fit start from the same
                // state, including the second FitWidth after FitPage.
                host.Viewer.ZoomMode = Zoom.ActualSize;
                host.Viewer.ZoomMode = fit;
                PageVisibleArea[] row = host.Areas.Where(a => a.PageNumber <= rowPages).ToArray();
                Assert.Equal(rowPages, row.Length);
                // Whole width visible within one unit: Left below 1 and Right past width - 1, for
                // example past 611 for page 1.
                Assert.All(row, a => Assert.True(a.Left < 1 && a.Right > sizes[a.PageNumber - 1][0] - 1, fit + " " + Dump(host.Areas)));
            }
        }
    }

    [Fact]
    public void DisplayModesPlacePages()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("modes"));
            PdfViewer viewer = host.Viewer;
            // At 30%, several pages fit inside the 900 by 700 form.
            viewer.ZoomPercent = 30;
            host.Click(PdfToolStripItems.SinglePage);
            // Single-page mode shows only the current page.
            Assert.Equal(new[] { 1 }, host.Areas.Select(a => a.PageNumber).ToArray());
            host.Click(PdfToolStripItems.SingleContinuous);
            PageVisibleArea[] areas = host.Areas;
            // Continuous mode puts page 2 below the bottom of page 1.
            Assert.True(areas.Length >= 2 && areas[1].PixelTop > areas[0].PixelBottom, Dump(areas));
            host.Click(PdfToolStripItems.TwoPage);
            areas = host.Areas;
            Assert.Equal(new[] { 1, 2 }, areas.Select(a => a.PageNumber).ToArray());
            // Two-page mode shows pages 1 and 2 side by side and nothing else.
            Assert.True(areas[1].PixelLeft > areas[0].PixelRight, Dump(areas));
            viewer.PageDisplayMode = PageDisplayMode.TwoUpWithCoverPage;
            // With a cover page, page 1 stands alone and page 3 pairs with page 2.
            Assert.Equal(new[] { 1 }, host.Areas.Select(a => a.PageNumber).ToArray());
            viewer.GoToPage(3);
            Assert.Equal(new[] { 2, 3 }, host.Areas.Select(a => a.PageNumber).ToArray());
            host.Click(PdfToolStripItems.TwoPageContinuous);
            host.Click(PdfToolStripItems.FirstPage);
            areas = host.Areas;
            Assert.True(areas.Length >= 4, Dump(areas));
            // Pages in the same row share a top; page 3 starts a lower row.
            Assert.Equal(areas[0].PixelTop, areas[1].PixelTop);
            Assert.True(areas[2].PixelTop > areas[0].PixelTop, Dump(areas));
            Assert.Equal(PageDisplayMode.TwoUpContinuous, viewer.PageDisplayMode);
        }
    }

    [Fact]
    public void RotateTurnsPages()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("rotate"));
            host.Viewer.ZoomPercent = 30;
            PageVisibleArea before = host.Areas[0];
            host.Click(PdfToolStripItems.RotateClockwise);
            Assert.Equal(Orientation.RotatedClockwise90d, host.Viewer.PageOrientation);
            PageVisibleArea after = host.Areas[0];
            // Turned clockwise, page 1's pixel width equals its former pixel height within one
            // pixel.
            Assert.Equal(before.PixelBottom - before.PixelTop, after.PixelRight - after.PixelLeft, 1);
            host.Click(PdfToolStripItems.RotateCounterClockwise);
            // Two counterclockwise turns after one clockwise turn leave a quarter turn
            // counterclockwise.
            host.Click(PdfToolStripItems.RotateCounterClockwise);
            Assert.Equal(Orientation.RotatedCounterClockwise90d, host.Viewer.PageOrientation);
        }
    }

    [Fact]
    public void ViewHistoryGoesBackAndForward()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("history"));
            Assert.False(host.Item(PdfToolStripItems.PreviousView).Enabled);
            host.Viewer.GoToPage(3);
            // Going to page 3 and then zooming each record a view.
            host.Viewer.ZoomPercent = 200;
            // Going back once restores page 3 at the zoom it had before 200; going back again
            // gives page 1, the first view.
            host.Click(PdfToolStripItems.PreviousView);
            Assert.Equal(3, host.Viewer.CurrentPage);
            Assert.NotEqual(200f, host.Viewer.ZoomPercent);
            host.Click(PdfToolStripItems.PreviousView);
            Assert.Equal(1, host.Viewer.CurrentPage);
            Assert.False(host.Viewer.CanGoToPreviousView);
            Assert.True(host.Item(PdfToolStripItems.NextView).Enabled);
            // Two forward steps restore page 3 at 200%.
            host.Click(PdfToolStripItems.NextView);
            host.Click(PdfToolStripItems.NextView);
            Assert.Equal(3, host.Viewer.CurrentPage);
            Assert.Equal(200f, host.Viewer.ZoomPercent, 1);
            host.Viewer.GoToPreviousView();
            // Navigating after going back drops the forward history.
            host.Viewer.GoToPage(5);
            Assert.False(host.Viewer.CanGoToNextView);
        }
    }

    [Fact]
    public void CursorModeButtonsRaiseEvents()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("cursor"));
            // Drops the "opened" entry so that only cursor events remain.
            host.Events.Clear();
            host.Click(PdfToolStripItems.TextSelect);
            host.Click(PdfToolStripItems.MarqueeZoom);
            // Clicking the active mode again raises no event, so four clicks give three events.
            host.Click(PdfToolStripItems.MarqueeZoom);
            host.Click(PdfToolStripItems.Pan);
            Assert.Equal(new[] { "cursor:TextSelectionMode", "cursor:MarqueeZoomMode", "cursor:PanningMode" }, host.Events.ToArray());
            Assert.Equal(CursorMode.PanningMode, host.Viewer.CursorMode);
        }
    }

    [Fact]
    public void WatermarkIsPaintedWhileUnlicensed()
    {
        using (Host host = new Host())
        {
            host.Viewer.Open(TestPdf.Make("mark"));
            Control canvas = host.Viewer.Controls.Cast<Control>().First(c => c.GetType().Name == "ViewerCanvas");
            int red = 0;
            // Polls up to 100 times at 50 ms, about five seconds, until the frame shows at least
            // 100 sampled reddish pixels.
            for (int i = 0; i < 100 && red < 100; i++)
            {
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
                // The canvas's off-screen frame and its lock object are non-public and read by
                // reflection; pixels are counted while that lock is held.
                Bitmap frame = (Bitmap)canvas.GetType().GetProperty("ReflectanceBmp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(canvas);
                lock (canvas.GetType().GetProperty("RenderLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(canvas))
                    red = CountRed(frame);
            }
            Assert.True(red >= 100);
        }
    }

    static object New(string type, params object[] args)
    {
        // Creates a viewer-assembly type named by its full name, passing args to a constructor
        // found with the Any binding flags.
        return Activator.CreateInstance(typeof(PdfViewer).Assembly.GetType(type), Any, null, args, null);
    }

    [Fact]
    public void ParserPartsReadShortAndChainedInput()
    {
        // Skipping whitespace and comments must not fail on a stream as short as the four-byte "<<
        // \n".
        object header = New("FileHeaderReader", new System.IO.MemoryStream(Encoding.ASCII.GetBytes("<< \n")));
        Call(header, "SkipWhitespaceAndComments");
        object entry = New("XrefEntry", 1, null, 0);
        // ReadNumberBefore reads the digits ending just before the index: index 2 in "10 0 obj"
        // gives 10, and index 5 in "x 205 0 obj" gives 205.
        Assert.Equal(10, Call(entry, "ReadNumberBefore", Encoding.ASCII.GetBytes("10 0 obj"), 2));
        Assert.Equal(205, Call(entry, "ReadNumberBefore", Encoding.ASCII.GetBytes("x 205 0 obj"), 5));

        byte[] file = System.IO.File.ReadAllBytes(TestPdf.Make("startxref"));
        object reader = New("PdfReader", (object)null);
        Call(reader, "FindStartXref", new System.IO.MemoryStream(file));
        // The stored position is just past the 10 characters of "startxref\n", where the offset
        // digits begin.
        Assert.Equal(Encoding.ASCII.GetString(file).LastIndexOf("startxref\n") + 10, reader.GetType().GetField("startXrefPosition", Any).GetValue(reader));

        // two cross-reference streams, each naming the other as the previous one
        string[] parts = new string[2];
        // The first section starts right after the 9-byte "%PDF-1.5\n" header.
        int first = 9, second = 0;
        // The second offset depends on the length of part one, which contains that offset's own
        // digits; repeating the build lets the digit count and the offset settle.
        for (int pass = 0; pass < 3; pass++)
        {
            // Each stream holds 8 bytes, two 4-byte rows under /W [1 2 1], matching /Length 8.
            for (int i = 0; i < 2; i++)
                parts[i] = (i + 1) + " 0 obj\n<< /Type /XRef /Size 3 /W [1 2 1] /Prev " + (i == 0 ? second : first)
                    + " /Length 8 >>\nstream\n\0\0\0\0\u0001\0\u0009\0\nendstream\nendobj\n";
            second = first + parts[0].Length;
        }
        var stream = new System.IO.MemoryStream(Encoding.ASCII.GetBytes("%PDF-1.5\n" + parts[0] + parts[1]));
        reader = New("PdfReader", (object)null);
        Exception error = null;
        // Reads on its own thread with a 256 KB stack and a 10-second join, so a parse that keeps
        // circling the chain fails the test instead of hanging it.
        var parse = new System.Threading.Thread(() => { try { Call(reader, "ReadCrossReferenceAt", null, stream, first); } catch (Exception e) { error = e; } }, 256 * 1024);
        parse.Start();
        Assert.True(parse.Join(10000) && error == null, "cross-reference chain read: " + error);
        // Each section is recorded once, in chain order, so the link back to the first section is
        // not followed again.
        Assert.Equal(new object[] { first, second }, ((System.Collections.ArrayList)reader.GetType().GetField("xrefOffsets", Any).GetValue(reader)).ToArray());

        object output = New("OutputBuffer");
        // Reset discards the three buffered bits, so writing eight zero bits then yields exactly
        // one byte, 0.
        Call(output, "WriteBits", 5, 3);
        Call(output, "Reset");
        Call(output, "WriteBits", 0, 8);
        byte[] bytes = new byte[4];
        Assert.Equal(1, Call(output, "ReadBytes", bytes, 0, 4));
        Assert.Equal(0, bytes[0]);
    }

    [Fact]
    public void MonitorLockMakesSecondThreadWait()
    {
        // This thread takes the lock first, so the second thread's Acquire has to block.
        object gate = New("MonitorLock");
        Call(gate, "Acquire");
        var entered = new System.Threading.ManualResetEventSlim();
        Exception error = null;
        var other = new System.Threading.Thread(() =>
        {
            try { Call(gate, "Acquire"); entered.Set(); Call(gate, "Exit"); }
            catch (Exception e) { error = e; entered.Set(); }
        });
        other.Start();
        // No entry within 300 ms shows the second Acquire is waiting; after Exit it must get in
        // within five seconds.
        Assert.False(entered.Wait(300));
        Call(gate, "Exit");
        Assert.True(entered.Wait(5000));
        other.Join();
        Assert.Null(error);
    }

    /// <summary>A 40-bit RC4 file (revision 3) whose U entry is made with the handler's key: the engine takes the password.</summary>
    [Fact]
    public void ShortRc4KeyOpensWithItsPassword()
    {
        object security = New("PdfRc4Security");
        // Five key bytes, 40 bits, matching /Length 40 in the dictionary.
        security.GetType().GetField("keyLength", Any).SetValue(security, 5);
        security.GetType().GetField("encryptMetadata", Any).SetValue(security, true);
        byte[] pad = { 0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
            0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A };
        byte[] id = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        byte[] owner = Enumerable.Repeat((byte)7, 32).ToArray();
        byte[] key, user;
        using (var md5 = System.Security.Cryptography.MD5.Create())
        {
            // The key comes from the password padded to 32 bytes with pad, the file ID, the O
            // entry and P of -4, the same values written into the encryption dictionary.
            key = (byte[])Call(security, "ComputeEncryptionKey", md5, Encoding.ASCII.GetBytes("secret").Concat(pad).Take(32).ToArray(), id, owner, -4);
            // MD5 of pad followed by the ID, with 16 zero bytes appended to make the 32-byte U
            // entry.
            user = md5.ComputeHash(pad.Concat(id).ToArray()).Concat(new byte[16]).ToArray();
        }
        object rc4 = New("Rc4Cipher");
        for (int i = 0; i < 20; i++)
            Call(rc4, "Encrypt", user, key.Select(b => (byte)(b ^ i)).ToArray());
        Func<byte[], string> hex = b => BitConverter.ToString(b).Replace("-", "");
        string path = TestPdf.Write("rc4-40", new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>", "<< /Filter /Standard /V 2 /R 3 /Length 40 /P -4 /O <" + hex(owner) + "> /U <" + hex(user) + "> >>" });
        // Adds /Encrypt and /ID to the trailer; the edit comes after the cross-reference table, so
        // the recorded offsets stay valid.
        System.IO.File.WriteAllText(path, System.IO.File.ReadAllText(path).Replace("/Root 1 0 R >>", "/Root 1 0 R /Encrypt 4 0 R /ID [<" + hex(id) + "><" + hex(id) + ">] >>"));
        using (Host host = new Host())
        {
            // Cancelling every prompt means only the passed-in password can open the file.
            host.Viewer.PasswordRequired += (s, e) => e.Cancel = true;
            Assert.True(host.Viewer.Open(path, "secret"));
            Assert.Equal(1, host.Viewer.PageCount);
        }
    }

    /// <summary>
    /// Samples every second pixel in each direction, so each count stands for about four pixels;
    /// reddish means R above 200 with G and B both below 190.
    /// </summary>
    static int CountRed(Bitmap bitmap)
    {
        int count = 0;
        for (int y = 0; y < bitmap.Height; y += 2)
            for (int x = 0; x < bitmap.Width; x += 2)
            {
                Color c = bitmap.GetPixel(x, y);
                if (c.R > 200 && c.G < 190 && c.B < 190)
                    count++;
            }
        return count;
    }
}

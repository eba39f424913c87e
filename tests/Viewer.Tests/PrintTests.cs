/*
 * Prints through the viewer's toolbar to the system's default printer, which writes PDF files, and
 * checks the output with the pdfinfo and pdftoppm tools: page counts, sheet size, and where dark
 * text and red watermark pixels fall. Print arms a 50 ms timer before clicking Print, and its tick
 * fills in and closes the print dialog once it is visible; Existing lists the output files
 * beforehand so Printed can wait for the new one. Open records the viewer's dialog and printing
 * events in host.Events, from which each test checks which pages printed and in what order.
 * ScaledRegionPrintsAlikeOnPaperAndPrintableArea builds the viewer's internal page printer by
 * reflection and renders into a bitmap instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;
using Xunit;

/// <summary>Printing through the toolbar's Print button to the default CUPS printer (the PDF printer).</summary>
public class PrintTests
{
    /// <summary>
    /// Output may land under the home PDF folder (/root when HOME is unset) or in the spool folder;
    /// folders that do not exist are skipped wherever they are read.
    /// </summary>
    static readonly string[] OutputDirs = { Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF"), "/var/spool/cups-pdf/ANONYMOUS" };

    static T Find<T>(Control root, Func<T, bool> match) where T : Control
    {
        foreach (Control c in root.Controls)
        {
            // The type test runs before match, so match only sees controls of type T; otherwise
            // the search goes into that child's own controls, depth-first.
            T found = c as T != null && match((T)c) ? (T)c : Find(c, match);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>Clicks Print, lets act fill the dialog when it shows, then clicks what act returns (OK or Cancel).</summary>
    static void Print(Host host, Func<Form, string> act)
    {
        // The tick handler runs while the Print click is still inside the dialog's message loop;
        // using disposes the timer once Click returns.
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "PrintDialogue" && f.Visible);
                if (dialog == null)
                    return;
                // Stopped first so the dialog is handled only once.
                timer.Stop();
                string button = act(dialog);
                // Pending messages are processed after act changes the controls and before the
                // button is pressed.
                Application.DoEvents();
                Find<Button>(dialog, b => b.Name == button).PerformClick();
            };
            timer.Start();
            host.Click(PdfToolStripItems.PrintButton);
        }
    }

    static void Pages(Form dialog, string pages, int subset = 0, bool reverse = false)
    {
        // Subset index 1 keeps odd pages: from 1-5 it yields PagePrinting for 1, 3 and 5 in
        // OddSubsetSkipsCancelledPage.
        Find<RadioButton>(dialog, r => r.Text == "Pages:").Checked = true;
        Find<TextBox>(dialog, t => t.Name == "printRangePagesBox").Text = pages;
        Find<ComboBox>(dialog, c => c.Name == "printRangeSubset").SelectedIndex = subset;
        Find<CheckBox>(dialog, c => c.Name == "printRangeReversePages").Checked = reverse;
    }

    static HashSet<string> Existing()
    {
        // Full paths of the PDFs already present, so a later job's file can be told apart.
        return new HashSet<string>(OutputDirs.Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.pdf")));
    }

    /// <summary>The PDF the printer wrote after 'before' was taken (waits for the job).</summary>
    static string Printed(HashSet<string> before)
    {
        // Up to 300 polls 100 ms apart, about thirty seconds; a new file counts only once pdfinfo
        // reports its pages, so one still being written is not returned.
        for (int i = 0; i < 300; i++)
        {
            Thread.Sleep(100);
            string file = OutputDirs.Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.pdf")).FirstOrDefault(f => !before.Contains(f));
            if (file != null && Run("pdfinfo", file).Contains("Pages:"))
                return file;
        }
        throw new TimeoutException("the PDF printer wrote nothing");
    }

    static string Run(string tool, string args)
    {
        // The argument is quoted as one, so paths with spaces pass intact; standard output is read
        // to the end before WaitForExit so a full pipe cannot stall the tool.
        var info = new ProcessStartInfo(tool, "\"" + args + "\"") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        using (Process p = Process.Start(info))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    static int PageCount(string pdf)
    {
        string line = Run("pdfinfo", pdf).Split('\n').First(l => l.StartsWith("Pages:"));
        // "Pages:" is six characters, so "Pages:          2" yields 2 after Substring(6) and Trim.
        return int.Parse(line.Substring(6).Trim());
    }

    /// <summary>Asserts dark pixels (page text) and red ones (the watermark) on a printed page; returns where the text lies on it (0-1 across, down).</summary>
    static PointF AssertContentAndWatermark(string pdf, int page)
    {
        // A fresh Guid prefix lets Single pick out the one PNG pdftoppm writes for this page.
        string prefix = Path.Combine(Path.GetTempPath(), "viewer-print-" + Guid.NewGuid().ToString("N"));
        Process.Start("pdftoppm", "-r 30 -png -f " + page + " -l " + page + " \"" + pdf + "\" " + prefix).WaitForExit();
        string png = Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(prefix) + "*.png").Single();
        int dark = 0, red = 0;
        double across = 0, down = 0;
        using (Bitmap image = new Bitmap(png))
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    Color c = image.GetPixel(x, y);
                    // Dark means all channels below 90; red means R above 180 with G and B below
                    // 170. Each dark pixel adds its place as a fraction of width and height, so
                    // two dark pixels at 0.2 and 0.4 across average to 0.3.
                    if (c.R < 90 && c.G < 90 && c.B < 90) { dark++; across += (double)x / image.Width; down += (double)y / image.Height; }
                    if (c.R > 180 && c.G < 170 && c.B < 170) red++;
                }
        File.Delete(png);
        Assert.True(dark > 20, "page text printed");
        Assert.True(red > 100, "watermark printed");
        // The asserts run before this division, so dark is above 20 here.
        return new PointF((float)(across / dark), (float)(down / dark));
    }

    static Host Open(string file, string password = null)
    {
        // Events are subscribed after the file is open.
        Host host = new Host();
        Assert.True(host.Viewer.Open(file, password));
        host.Viewer.DialogShowing += (s, e) => host.Events.Add("dialog:" + e.DisplayingDialogType);
        host.Viewer.DocumentPrinting += (s, e) => host.Events.Add("printing:" + e.PrinterName);
        host.Viewer.PagePrinting += (s, e) => host.Events.Add("page:" + e.PageNumber);
        host.Viewer.DocumentPrinted += (s, e) => host.Events.Add("printed");
        return host;
    }

    [Fact]
    public void PrintsRangeReversedWithWatermark()
    {
        using (Host host = Open(TestPdf.Make("print-range")))
        {
            var before = Existing();
            // Pages 2-3 reversed: two pages, page 3 printed first.
            Print(host, d => { Pages(d, "2-3", reverse: true); return "printOkButton"; });
            string pdf = Printed(before);
            Assert.Equal(2, PageCount(pdf));
            // The first sheet holds page 3 with its text toward the top left; the second holds
            // page 2, landscape, turned so its text lies to the right.
            PointF text = AssertContentAndWatermark(pdf, 1);
            Assert.True(text.X < 0.4 && text.Y < 0.3, "page 3: text top left");
            Assert.True(AssertContentAndWatermark(pdf, 2).X > 0.6, "page 2 (landscape) turned: text at the right");
            // Only printing and page entries are compared; the printer reports its name as PDF.
            Assert.Equal(new[] { "printing:PDF", "page:3", "page:2", "printed" }, host.Events.Where(e => e.StartsWith("print") || e.StartsWith("page:")));
        }
    }

    [Fact]
    public void OddSubsetSkipsCancelledPage()
    {
        using (Host host = Open(TestPdf.Make("print-odd")))
        {
            // Page 3 is cancelled in PagePrinting, so of pages 1, 3 and 5 only two reach the file,
            // though all three raise the event.
            host.Viewer.PagePrinting += (s, e) => e.CancelPrintingPage = e.PageNumber == 3;
            var before = Existing();
            Print(host, d => { Pages(d, "1-5", subset: 1); Find<RadioButton>(d, r => r.Text == "Landscape").Checked = true; return "printOkButton"; });
            string pdf = Printed(before);
            Assert.Equal(2, PageCount(pdf));
            // With Landscape chosen, pdfinfo reports the sheet size width first as 841 by 595.
            Assert.Contains("841 x 595", Run("pdfinfo", pdf));
            Assert.True(AssertContentAndWatermark(pdf, 2).Y < 0.3, "page 5 upright on the landscape sheet");
            Assert.Equal(new[] { "page:1", "page:3", "page:5" }, host.Events.Where(e => e.StartsWith("page:")));
        }
    }

    [Fact]
    public void CancelledPrintingOrDialogPrintsNothing()
    {
        using (Host host = Open(TestPdf.Make("print-cancel")))
        {
            // DocumentPrinting is cancelled, so OK in the dialog logs printing:PDF but no page;
            // the second run is cancelled in the dialog and logs only its dialog entry.
            host.Viewer.DocumentPrinting += (s, e) => e.CancelPrinting = true;
            Print(host, d => "printOkButton");
            Print(host, d => "printCancelButton");
            Assert.Equal(new[] { "dialog:PrintDialog", "printing:PDF", "dialog:PrintDialog" }, host.Events.Where(e => e.StartsWith("print") || e.StartsWith("page") || e.StartsWith("dialog")));
        }
    }

    [Fact]
    public void DocumentDenyingPrintShowsNoDialog()
    {
        using (Host host = Open(TestPdf.Encrypted, "secret"))
        {
            // The encrypted test document is opened with its password; clicking Print must show no
            // dialog, so act is never called.
            Print(host, d => "printCancelButton");
            Assert.DoesNotContain(host.Events, e => e.StartsWith("dialog"));
        }
    }

    [Fact]
    public void ProgressOverlayShowsAndItsCloseButtonStopsPrinting()
    {
        using (Host host = Open(TestPdf.Make("print-overlay")))
        {
            Control overlay = null;
            host.Viewer.PagePrinting += (s, e) =>
            {
                // The overlay is looked up on each page; pressing its first button while page 2
                // prints stops the job after that page.
                overlay = Find<Control>(host.Viewer, c => c.GetType().Name == "ProgressOverlay");
                if (e.PageNumber == 2)
                    Find<Button>(overlay, b => true).PerformClick();
            };
            var before = Existing();
            Print(host, d => "printOkButton");
            // The file holds the two pages printed before the stop, and the overlay is hidden
            // afterwards.
            Assert.Equal(2, PageCount(Printed(before)));
            Assert.False(overlay.Visible);
            Assert.Equal(new[] { "page:1", "page:2" }, host.Events.Where(e => e.StartsWith("page:")));
        }
    }

    /// <summary>Where the pixels that match lie on the image (0-1 across, down).</summary>
    static PointF Centre(Bitmap image, Func<Color, bool> match)
    {
        double across = 0, down = 0;
        int count = 0;
        // Samples every second pixel across and down, a quarter of them; with no match count is 0
        // and the result is NaN, which fails any later comparison.
        for (int y = 0; y < image.Height; y += 2)
            for (int x = 0; x < image.Width; x += 2)
                if (match(image.GetPixel(x, y))) { across += x; down += y; count++; }
        return new PointF((float)(across / count / image.Width), (float)(down / count / image.Height));
    }

    /// <summary>The current view scaled to fit: the part of the page and the watermark land alike placed on the paper or on the printable area.</summary>
    [Fact]
    public void ScaledRegionPrintsAlikeOnPaperAndPrintableArea()
    {
        using (Host host = Open(TestPdf.Make("print-region")))
        {
            // Non-public types and members of the viewer assembly are reached by reflection.
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Assembly viewer = typeof(PdfViewer).Assembly;
            Control canvas = Find<Control>(host.Viewer, c => c.GetType().Name == "ViewerCanvas");
            object worker = canvas.GetType().GetProperty("Worker", any).GetValue(canvas);
            // A Dimensions array built from TestPdf.Sizes, each width and height truncated to int.
            Array sizes = Array.CreateInstance(viewer.GetType("Dimensions"), TestPdf.Sizes.Length);
            for (int i = 0; i < sizes.Length; i++)
            {
                object size = Activator.CreateInstance(sizes.GetType().GetElementType());
                size.GetType().GetField("Width").SetValue(size, (int)TestPdf.Sizes[i][0]);
                size.GetType().GetField("Height").SetValue(size, (int)TestPdf.Sizes[i][1]);
                sizes.SetValue(size, i);
            }
            // The default printer's page settings give both the sheet size and the settings passed
            // to Preview.
            PageSettings settings = new PrintDocument().DefaultPageSettings;
            var found = new List<PointF>();
            foreach (int onPaper in new[] { 0, 1 })
            {
                // Only the last argument, the StateToggle value 0 or 1, changes between the two
                // runs.
                object[] args = { worker, worker.GetType().GetProperty("Cache", any).GetValue(worker), sizes, true, true, false, Enum.ToObject(viewer.GetType("StateToggle"), onPaper) };
                object printer = Activator.CreateInstance(viewer.GetType("PagePrinter"), any, null, args, null);
                // Page 3 only, limited to the rectangle (0, 0, 210, 150).
                printer.GetType().GetProperty("Pages", any).SetValue(printer, new[] { 3 });
                printer.GetType().GetProperty("Region", any).SetValue(printer, new RectangleF(0, 0, 210, 150));
                using (Bitmap sheet = new Bitmap(settings.Bounds.Width, settings.Bounds.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(sheet))
                    {
                        // A white background, so only what Preview draws counts as dark or red.
                        graphics.Clear(Color.White);
                        printer.GetType().GetMethod("Preview", any).Invoke(printer, new object[] { graphics, settings, 0 });
                    }
                    // found holds, in order, the text and watermark centres of run 0, then those
                    // of run 1.
                    found.Add(Centre(sheet, c => c.R < 90 && c.G < 90 && c.B < 90));
                    found.Add(Centre(sheet, c => c.R > 180 && c.G < 170 && c.B < 170));
                }
            }
            // Run 0's text sits right of centre and about half-way down; found[i] against found[i
            // + 2] then compares text with text and watermark with watermark across the runs,
            // within 0.03.
            Assert.True(found[0].X > 0.5 && found[0].Y > 0.4 && found[0].Y < 0.6, "page text across the sheet: " + found[0]);
            for (int i = 0; i < 2; i++)
                Assert.True(Math.Abs(found[i].X - found[i + 2].X) < 0.03 && Math.Abs(found[i].Y - found[i + 2].Y) < 0.03, string.Join(" ", found));
        }
    }

    [Fact]
    public void AboutBoxOpensAndCloses()
    {
        // Same timer approach as Print: the tick finds the visible about box, records its title
        // and presses its first button.
        using (Host host = new Host())
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            string title = null;
            timer.Tick += (s, e) =>
            {
                Form about = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "AboutBox" && f.Visible);
                if (about == null) return;
                timer.Stop();
                title = about.Text;
                Find<Button>(about, b => true).PerformClick();
            };
            timer.Start();
            host.Viewer.ShowAboutBox();
            Assert.Equal("About PDF Viewer for WinForms", title);
            // After ShowAboutBox returns, no about box is left visible.
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Name == "AboutBox" && f.Visible);
        }
    }
}

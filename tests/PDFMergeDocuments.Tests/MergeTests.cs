/*
 * Runs Program.Merge end to end. Each test builds PDFs with PdfSharp in its own temp folder and
 * writes a description file. Its semicolon-separated fields are filled with a path, an empty
 * field, a word such as Include or None, an outline title and a level number. The test merges into
 * out/merged.pdf, reopens the result, and checks page count, outline nesting and destinations,
 * text drawn on pages, and which files remain.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace PDFMergeDocuments.Tests
{
    public class MergeTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "merge008-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The out subfolder is created up front because Merge writes merged.pdf there.
        /// </summary>
        public MergeTests() { Directory.CreateDirectory(Path.Combine(dir, "out")); }
        public void Dispose() { Directory.Delete(dir, true); }

        string MakePdf(string name, int pages)
        {
            var doc = new PdfDocument();
            for (int i = 0; i < pages; i++)
                using (var g = XGraphics.FromPdfPage(doc.AddPage())) g.DrawRectangle(XPens.Black, 50, 50, 100 + i, 100);
            var path = Path.Combine(dir, name);
            doc.Save(path);
            return path;
        }

        string Merge(string[] lines, params string[] flags)
        {
            var desc = Path.Combine(dir, "desc.txt");
            File.WriteAllLines(desc, lines);
            var output = Path.Combine(dir, "out", "merged.pdf");
            // Merge receives the description path, then the output path, then any flags such as
            // /B.
            Program.Merge(new[] { desc, output }.Concat(flags).ToArray());
            return output;
        }

        static string Text(PdfPage page) =>
            string.Concat(Enumerable.Range(0, page.Contents.Elements.Count).Select(i => Encoding.GetEncoding(1252).GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue)));

        [Fact]
        public void MergesFilesWithNestedCollapsedOutlines()
        {
            var a = MakePdf("a.pdf", 2);
            var b = MakePdf("b.pdf", 1);
            // A file the user already had in the output folder must survive. The last assertion
            // checks that it is still there beside merged.pdf and that nothing else was left.
            File.WriteAllText(Path.Combine(dir, "out", "notes.tmp.txt"), "the user's own file");
            // Levels 0, 1 and 2 make a three-deep outline chain, and the titles with Å, Ä and Ö
            // check that non-ASCII titles come through intact.
            var output = Merge(new[] { ";;Include;Årsbokslut;0", a + ";;Include;Bilaga Ä;1", b + ";;None;Underbilaga Ö;2" });

            var doc = PdfReader.Open(output, PdfDocumentOpenMode.Modify);
            Assert.Equal(3, doc.PageCount);
            var top = Assert.Single(doc.Outlines);
            Assert.Equal("Årsbokslut", top.Title);
            var child = Assert.Single(top.Outlines);
            Assert.Equal("Bilaga Ä", child.Title);
            var grandChild = Assert.Single(child.Outlines);
            Assert.Equal("Underbilaga Ö", grandChild.Title);
            // a.pdf contributes pages 0 and 1, so b.pdf's single page is index 2.
            Assert.Same(doc.Pages[2], grandChild.DestinationPage);
            // In PDF, an outline item with a non-positive /Count is closed.
            Assert.True(top.Elements.GetInteger("/Count") <= 0 && child.Elements.GetInteger("/Count") <= 0); // collapsed
            Assert.All(doc.Pages.Cast<PdfPage>(), p => Assert.Contains("Unlicensed", Text(p)));
            Assert.Equal(new[] { "merged.pdf", "notes.tmp.txt" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnmergeableFilesGetExplanationPageAndAreCopiedAsideUnlessB(bool bokslut)
        {
            var a = MakePdf("a.pdf", 2);
            var broken = Path.Combine(dir, "broken.pdf");
            File.WriteAllText(broken, "%PDF-1.4 not really");
            var flash = MakePdf("flash.pdf", 1);
            // An object with Subtype SWF appended after an otherwise valid PDF makes a file the
            // merge must treat as unmergeable.
            File.AppendAllText(flash, "9 0 obj<</LoadType/Instance/Subtype/SWF>>endobj\n");
            var output = Merge(new[] { broken + ";;Include;Trasig;0", flash + ";;Include;Flash;1", a + ";;Include;Bra;1" }, bokslut ? new[] { "/B" } : new string[0]);

            var doc = PdfReader.Open(output, PdfDocumentOpenMode.Modify);
            // Four pages: one explanation page for each of the two unmergeable files, plus a.pdf's
            // two pages. The top entry points at page 0, its first child at page 1 and its second
            // at page 2.
            Assert.Equal(4, doc.PageCount);
            var top = Assert.Single(doc.Outlines);
            Assert.Same(doc.Pages[0], top.DestinationPage);
            Assert.Same(doc.Pages[1], top.Outlines[0].DestinationPage);
            Assert.Same(doc.Pages[2], top.Outlines[1].DestinationPage);
            // The expected words tell the broken file's explanation page apart from the Flash
            // one's.
            Assert.Contains("felaktigheter", Text(doc.Pages[0]));
            Assert.Contains("kräver", Text(doc.Pages[1]));
            var aside = Path.Combine(dir, "Okonverterade dokument");
            // Without /B, both unmergeable originals are copied to this folder beside the
            // description file; with /B the folder is never created.
            if (bokslut) Assert.False(Directory.Exists(aside));
            else Assert.Equal(new[] { "broken.pdf", "flash.pdf" }, Directory.GetFiles(aside).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "merged.pdf" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName));
        }
    }
}

// Stand-in for the PDF merge library that part 008 imports (namespaces ceTe.BelleTor, .Merger, .PageElements):
// only the members Program.cs calls, the work done by PDFsharp 6.2.4. No licence key exists, so every drawn page says it is unlicensed.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace ceTe.BelleTor
{
    public enum PageSize { A4 }
    public enum PageOrientation { Portrait }
    public enum TextAlign { Left, Center, Right }

    public class Font
    {
        public static readonly Font Helvetica = new Font("Helvetica");
        internal readonly string Name;
        Font(string name) { Name = name; }
    }

    public class XYDestination
    {
        internal readonly int PageNumber;
        /// <summary>
        /// The x and y arguments are dropped, so an outline built on this destination opens only
        /// its page number, whereas the library's destination also keeps the point on that page to
        /// show.
        /// </summary>
        public XYDestination(int pageNumber, float x, float y) { PageNumber = pageNumber; }
    }

    public class Outline
    {
        internal string Text;
        internal XYDestination Destination;
        public bool Expanded { get; set; } = true;
        public OutlineList ChildOutlines { get; } = new OutlineList();
    }

    public class OutlineList
    {
        internal readonly List<Outline> Items = new List<Outline>();
        public Outline Add(string text, XYDestination destination)
        {
            var outline = new Outline { Text = text, Destination = destination };
            Items.Add(outline);
            return outline;
        }
    }

    public class Page
    {
        internal readonly PdfPage Imported;
        internal readonly bool Annotations;
        internal readonly float Margin;
        public PageElements.Group Elements { get; } = new PageElements.Group();
        /// <summary>
        /// Size and orientation are ignored here, so Draw makes such a page at PDFsharp's default
        /// size, whereas the library's page takes the size and orientation passed to it.
        /// </summary>
        public Page(PageSize size, PageOrientation orientation, float margin) { Margin = margin; }
        internal Page(PdfPage imported, bool annotations) { Imported = imported; Annotations = annotations; }
    }

    public class PageList
    {
        internal readonly List<Page> Items = new List<Page>();
        public int Count => Items.Count;
        public void Add(Page page) { Items.Add(page); }
    }

    public class Document
    {
        const string Unlicensed = "Unlicensed: made by the PDF library without a licence key.";

        static Document()
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        }

        // No key exists: the library stays unlicensed whatever is passed.
        public static bool AddLicense(string licenseKey) { return false; }

        public PageList Pages { get; } = new PageList();
        public OutlineList Outlines { get; } = new OutlineList();

        public void Draw(string filePath)
        {
            var pdf = new PdfDocument();
            foreach (var page in Pages.Items)
            {
                var pdfPage = page.Imported != null ? pdf.AddPage(page.Imported) : pdf.AddPage();
                if (page.Imported != null && !page.Annotations) pdfPage.Elements.Remove("/Annots");
                using (var g = XGraphics.FromPdfPage(pdfPage))
                {
                    foreach (var element in page.Elements.Items) element.Draw(g, page.Margin);
                    g.DrawString(Unlicensed, new XFont("Helvetica", 8), XBrushes.Red, 6, 12);
                }
            }
            AddOutlines(pdf, pdf.Outlines, Outlines);
            pdf.Save(filePath);
        }

        static void AddOutlines(PdfDocument pdf, PdfOutlineCollection to, OutlineList from)
        {
            foreach (var outline in from.Items)
            {
                var pdfOutline = to.Add(outline.Text, pdf.Pages[Math.Min(outline.Destination.PageNumber, pdf.PageCount) - 1], outline.Expanded);
                AddOutlines(pdf, pdfOutline.Outlines, outline.ChildOutlines);
            }
        }
    }

    // Every font name maps to DejaVu Sans (Debian package fonts-dejavu-core), which has the Swedish letters.
    class DejaVuFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
    }
}

namespace ceTe.BelleTor.PageElements
{
    public abstract class PageElement
    {
        internal abstract void Draw(XGraphics g, float margin);
    }

    public class Group
    {
        internal readonly List<PageElement> Items = new List<PageElement>();
        public void Add(PageElement element) { Items.Add(element); }
    }

    public class Label : PageElement
    {
        readonly string text; readonly float x, y, width, height, fontSize; readonly Font font; readonly TextAlign align;
        public Label(string text, float x, float y, float width, float height, Font font, float fontSize, TextAlign align)
        {
            this.text = text; this.x = x; this.y = y; this.width = width; this.height = height; this.font = font; this.fontSize = fontSize; this.align = align;
        }

        internal override void Draw(XGraphics g, float margin)
        {
            var tf = new XTextFormatter(g) { Alignment = align == TextAlign.Center ? XParagraphAlignment.Center : align == TextAlign.Right ? XParagraphAlignment.Right : XParagraphAlignment.Left };
            tf.DrawString(text, new XFont(font.Name, fontSize), XBrushes.Black, new XRect(margin + x, margin + y, width, height));
        }
    }
}

namespace ceTe.BelleTor.Merger
{
    public class MergeOptions
    {
        public static MergeOptions Append => new MergeOptions { PageAnnotations = true, Outlines = true };
        public static MergeOptions None => new MergeOptions();
        public bool PageAnnotations { get; set; }
        public bool Outlines { get; set; }
    }

    public class MergeDocument : Document
    {
        // Throws (PdfReaderException and the like) on a file that is not a valid PDF.
        public void Append(string filePath, MergeOptions options)
        {
            var source = PdfReader.Open(filePath, PdfDocumentOpenMode.Import);
            foreach (PdfPage page in source.Pages) Pages.Add(new Page(page, options.PageAnnotations));
        }
    }
}

/*
 * Builds small PDF files on disk for the viewer tests. Make lays out a catalog, a page tree, a
 * font, an outline slot, and then a page and a content stream for each size. It passes that object
 * list to Write, which numbers the objects from 1, records each one's byte offset, and appends the
 * cross-reference table and trailer. Write returns the temp-file path.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>Writes small PDFs: pages of given sizes with "Page n" text, optional outline and page layout.</summary>
static class TestPdf
{
    /// <summary>
    /// Default page sizes in points, as width and height; the second and fourth differ from letter
    /// size, so tests can tell pages apart by size.
    /// </summary>
    internal static readonly float[][] Sizes = { new float[] { 612, 792 }, new float[] { 842, 595 }, new float[] { 612, 792 }, new float[] { 420, 595 }, new float[] { 612, 792 } };

    internal static string Make(string name, string pageLayout = null, bool outline = false, float[][] sizes = null)
    {
        sizes = sizes ?? Sizes;
        int n = sizes.Length;
        var objs = new List<string>();
        var kids = new StringBuilder();
        // Page i is object 5 + 2i and its content stream is 6 + 2i; with the five default sizes
        // the Kids list is 5, 7, 9, 11, 13.
        for (int i = 0; i < n; i++) kids.Append(5 + 2 * i).Append(" 0 R ");
        string layout = pageLayout == null ? "" : " /PageLayout /" + pageLayout;
        objs.Add("<< /Type /Catalog /Pages 2 0 R" + (outline ? " /Outlines 4 0 R /PageMode /UseOutlines" : "") + layout + " >>");
        objs.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + n + " >>");
        objs.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
        int first = 5 + 2 * n;
        // Object 4 is always written, as an empty dictionary when there is no outline, so page
        // numbering stays fixed; the two outline items follow the last content stream, at 15 and
        // 16 for five pages.
        objs.Add(outline ? "<< /Type /Outlines /First " + first + " 0 R /Last " + (first + 1) + " 0 R /Count 2 >>" : "<< >>");
        for (int i = 0; i < n; i++)
        {
            float w = sizes[i][0], h = sizes[i][1];
            // Draws the text in 48-point type 100 units below the page top; the stream's Length is
            // its character count, which equals its byte count only because the text is ASCII.
            string content = "BT /F1 48 Tf 50 " + (h - 100) + " Td (Page " + (i + 1) + ") Tj ET";
            objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + w + " " + h + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (6 + 2 * i) + " 0 R >>");
            objs.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
        }
        if (outline)
        {
            // Destinations are fixed to objects 5 and 9, which are pages 1 and 3, so an outline
            // needs at least three pages.
            objs.Add("<< /Title (Start) /Parent 4 0 R /Next " + (first + 1) + " 0 R /Dest [5 0 R /Fit] >>");
            objs.Add("<< /Title (Third page) /Parent 4 0 R /Prev " + first + " 0 R /Dest [9 0 R /Fit] >>");
        }
        return Write(name, objs);
    }

    /// <summary>Writes the objects (numbered from 1, the first the catalog) with their cross-reference table.</summary>
    internal static string Write(string name, List<string> objs)
    {
        var output = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int k = 0; k < objs.Count; k++)
        {
            // The builder's length before each object is that object's byte offset, because
            // everything written is ASCII.
            offsets.Add(output.Length);
            output.Append(k + 1).Append(" 0 obj\n").Append(objs[k]).Append("\nendobj\n");
        }
        int xref = output.Length;
        // Entry 0 is the free-list head, so Size is the object count plus one; each entry line is
        // exactly 20 bytes.
        output.Append("xref\n0 ").Append(objs.Count + 1).Append("\n0000000000 65535 f \n");
        foreach (int o in offsets) output.Append(o.ToString("D10")).Append(" 00000 n \n");
        output.Append("trailer\n<< /Size ").Append(objs.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        // The same name reuses the same temp path and overwrites the earlier file.
        string path = Path.Combine(Path.GetTempPath(), "viewer-test-" + name + ".pdf");
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes(output.ToString()));
        return path;
    }

    /// <summary>A committed fixture (made from Make's pages with qpdf, user password "secret", printing denied).</summary>
    internal static string Encrypted
    {
        // Resolved relative to the test assembly's folder, under its data subfolder.
        get { return Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(TestPdf).Assembly.CodeBase).LocalPath), "data", "encrypted.pdf"); }
    }
}

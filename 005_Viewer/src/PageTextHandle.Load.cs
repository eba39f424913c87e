/*
 * Wraps one page loaded by the native backend, together with its text page, and turns the
 * backend's character and line boxes into rectangles in page points from the top left. The static
 * constructor draws the evaluation mark once and keeps it in a GCHandle. The instance constructor
 * loads the page first, then its text page and its size in whole points. HitTest, GetCharBox and
 * GetTextRectangles read the text page, flip the vertical axis with pageHeight and, for boxes,
 * apply RotateRectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using ceTe.BelleTor.Viewer;

/// <summary>
/// A loaded page with its text page. Text positions are page points from the top left, turned by
/// the rotation (0-3 quarter turns) as RotateRectangle does.
/// </summary>
internal unsafe partial class PageTextHandle
{
    static PageTextHandle()
    {
        resolutionScale = 1f;
        // GCHandle.Alloc keeps the bitmap from being collected, and ToIntPtr gives an opaque
        // value, stored as void*, that can be turned back into the handle.
        watermarkImage = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(CreateWatermark()));
    }

    /// <summary>The evaluation mark painted on every page while unlicensed.</summary>
    private static Bitmap CreateWatermark()
    {
        // The origin moves to the centre of this 600 by 600 square and turns 45 degrees
        // counter-clockwise, so the two centred lines run along a diagonal; alpha 110 of 255 makes
        // the red semi-transparent.
        Bitmap bitmap = new Bitmap(600, 600);
        using (Graphics g = Graphics.FromImage(bitmap))
        using (Font font = new Font(FontFamily.GenericSansSerif, 54, FontStyle.Bold, GraphicsUnit.Pixel))
        using (Brush brush = new SolidBrush(Color.FromArgb(110, 220, 0, 0)))
        using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
        {
            g.Clear(Color.Transparent);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.TranslateTransform(300, 300);
            g.RotateTransform(-45);
            // The 840 by 300 box is centred on the turned origin; the diagonal is about 849 pixels
            // long, and anything past the bitmap edges is cut off.
            g.DrawString("UNLICENSED\nEVALUATION COPY", font, brush, new RectangleF(-420, -150, 840, 300), format);
        }
        return bitmap;
    }

    internal PageTextHandle(PdfDocument document, int pageIndex)
    {
        this.pageIndex = pageIndex;
        this.zoomFactor = 1f;
        this.pageHandle = Backend.LoadPage(document.DocumentHandle, pageIndex);
        // A null page handle is the only load failure checked; the text page and the size are read
        // only after it.
        if (this.pageHandle == null)
            throw new PdfViewerException("Invalid page number.");
        this.textHandle = NativeMethods.LoadTextPage(this.pageHandle);
        this.pageWidth = (int)Backend.GetPageWidth(this.pageHandle);
        this.pageHeight = (int)Backend.GetPageHeight(this.pageHandle);
        // Default hit tolerances; HitTest takes its own tolerances as arguments.
        this.toleranceX = 5;
        this.toleranceY = 5;
    }

    /// <summary>Character at a point (page points from the top left, unrotated); 1 when found.</summary>
    internal short HitTest(int page, Point point, ref int index, int toleranceX, int toleranceY)
    {
        if (this.textHandle == null)
            return 0;
        // y is flipped with pageHeight, so y 100 on a 792-point page becomes 692. A negative index
        // means no character within the tolerances and gives 0, but it is still written to index.
        index = NativeMethods.GetCharIndexAtPos(this.textHandle, point.X, this.pageHeight - point.Y, toleranceX, toleranceY);
        return (short)(index >= 0 ? 1 : 0);
    }

    internal Rectangle GetCharBox(ref int index, int rotation, int page)
    {
        int length = NativeMethods.CountChars(this.textHandle);
        // An index past the end is clamped to the last character and written back through ref; on
        // an empty text page this gives -1, and the next check returns Rectangle.Empty.
        if (index >= length)
            index = length - 1;
        double left, top, right, bottom;
        if (index < 0 || !NativeMethods.GetCharBox(this.textHandle, index, out left, out top, out right, out bottom))
            return Rectangle.Empty;
        // Top and right round up, left and bottom are truncated, so the whole-point box covers the
        // fractional one. Top and bottom swap under the flip: top 700.4 on a 792 page gives 792 -
        // 701 = 91.
        Rectangle box = Rectangle.FromLTRB((int)left, this.pageHeight - (int)Math.Ceiling(top), (int)Math.Ceiling(right), this.pageHeight - (int)bottom);
        return this.RotateRectangle(box, this.pageWidth, this.pageHeight, rotation);
    }

    /// <summary>Line rectangles covering the characters start..end.</summary>
    internal List<Rectangle> GetTextRectangles(int start, int end, int rotation)
    {
        List<Rectangle> list = new List<Rectangle>();
        if (this.textHandle == null)
            return list;
        int from = Math.Min(start, end);
        // start and end may come in either order: start 10, end 4 gives from 4 and count 7, with
        // both ends included.
        int count = Math.Abs(end - start) + 1;
        int rects = NativeMethods.CountRects(this.textHandle, from, count);
        for (int i = 0; i < rects; i++)
        {
            double left, top, right, bottom;
            // GetRect reads by index the rectangles counted by CountRects for this range, so it is
            // called only after that count.
            NativeMethods.GetRect(this.textHandle, i, out left, out top, out right, out bottom);
            Rectangle box = Rectangle.FromLTRB((int)left, this.pageHeight - (int)Math.Ceiling(top), (int)Math.Ceiling(right), this.pageHeight - (int)bottom);
            list.Add(this.RotateRectangle(box, this.pageWidth, this.pageHeight, rotation));
        }
        return list;
    }
}

/*
 * Stores the page cache it is given and, when paintBackground is set, fills a bitmap with white.
 * While doing so it records the bitmap's size in the width and height fields.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

class BackgroundPainter
{
    private bool paintBackground;

    private ViewerCanvas canvas;

    private PageCache pageCache;

    private float left;

    private float top;

    private float right;

    private float bottom;

    private float width;

    private float height;

    private float zoom;

    private float scrollX;

    private float scrollY;

    private float pageWidth;

    private float pageHeight;

    internal BackgroundPainter(PageCache pageCache)
    {
        this.pageCache = pageCache;
    }

    private void ClearBitmap(Bitmap bitmap)
    {
        // When paintBackground is false, the bitmap and the width and height fields are left as
        // they were. Otherwise the fill covers the whole bitmap, e.g. an 800 by 600 bitmap is
        // filled from (0,0) at 800 by 600.
        if (this.paintBackground)
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (SolidBrush brush = new SolidBrush(Color.White))
            {
                float bitmapHeight;
                this.width = (float)bitmap.Width;
                bitmapHeight = (float)bitmap.Height;
                this.height = bitmapHeight;
                graphics.FillRectangle(brush, 0f, 0f, this.width, bitmapHeight);
                graphics.Flush();
            }
        }
    }
}

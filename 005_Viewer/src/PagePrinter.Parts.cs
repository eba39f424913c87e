using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

/// <summary>
/// Prints the chosen pages (zero-based, in print order). Each page is drawn at PrintDpi into a
/// bitmap through a DeviceContext (origin at the printable area) and that bitmap is put on the
/// printer page; the bitmap lives until the next page or the end, as the print surface keeps it.
/// PagePrinting is raised before each page; a cancelled page is skipped.
/// </summary>
partial class PagePrinter
{
    internal const int PrintDpi = 150;

    private int[] pages = new int[0];

    private PdfViewer viewer;

    private Bitmap lastBitmap;

    private RectangleF region;

    private int dpi = PrintDpi;

    /// <summary>The pages to print (zero-based) in print order.</summary>
    internal int[] Pages
    {
        get { return this.pages; }
        set { this.pages = value; this.pageLimit = value.Length; }
    }

    internal PdfViewer Viewer
    {
        set { this.viewer = value; }
    }

    /// <summary>Prints only this part of each page (page points from the top left); empty: whole pages.</summary>
    internal RectangleF Region
    {
        set { this.region = value; this.customRegion = !value.IsEmpty; }
    }

    /// <summary>Landscape pages turn a quarter on portrait paper and back (Auto orientation).</summary>
    internal bool AutoRotate
    {
        get { return this.extraFlag; }
        set { this.extraFlag = value; }
    }

    internal bool RenderAnnotations
    {
        set { this.renderOption = value; }
    }

    internal bool ExpandUndersized
    {
        set { this.expandUndersized = value; }
    }

    /// <summary>Set by the progress overlay's close button: the page being printed is the last.</summary>
    internal void Abort()
    {
        this.abortRequested = true;
    }

    /// <summary>Moves before the first page that is not cancelled; false when none is left.</summary>
    internal bool Start()
    {
        this.abortRequested = false;
        this.pageIndex = -1;
        return this.NextPage();
    }

    /// <summary>Draws one chosen page (index in print order) as it prints, on a graphics in 1/100 inch.</summary>
    internal void Preview(Graphics graphics, PageSettings settings, int index)
    {
        this.pageIndex = index;
        this.dpi = 48;
        try
        {
            this.PrintCurrentPage(new PrintPageEventArgs(graphics, settings.Bounds, settings.Bounds, settings));
        }
        finally
        {
            this.dpi = PrintDpi;
            this.Finish();
        }
    }

    /// <summary>Frees the last page's bitmap (after the document was printed).</summary>
    internal void Finish()
    {
        if (this.lastBitmap != null)
            this.lastBitmap.Dispose();
        this.lastBitmap = null;
    }

    private unsafe void PrintCurrentPage(PrintPageEventArgs e)
    {
        int page = this.pages[this.pageIndex];
        int dpi = this.dpi;
        Rectangle bounds = e.PageBounds;
        if (e.PageSettings.Landscape && bounds.Width < bounds.Height)
            bounds = new Rectangle(bounds.Y, bounds.X, bounds.Height, bounds.Width);
        RectangleF printable = e.PageSettings.PrintableArea;
        if (printable.Width <= 0 || printable.Height <= 0)
            printable = new RectangleF(0, 0, bounds.Width, bounds.Height);
        int width = Math.Max(1, (int)(printable.Width * dpi / 100));
        int height = Math.Max(1, (int)(printable.Height * dpi / 100));
        this.Finish();
        Bitmap bitmap = new Bitmap(width, height);
        this.lastBitmap = bitmap;
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.Clear(Color.White);
            DeviceContext dc = DeviceContext.Create(graphics, width, height);
            dc.DpiX = dc.DpiY = dpi;
            dc.OffsetX = (int)(printable.X * dpi / 100);
            dc.OffsetY = (int)(printable.Y * dpi / 100);
            try
            {
                int paperWidth = bounds.Width * dpi / 100;
                int paperHeight = bounds.Height * dpi / 100;
                Dimensions size = this.pageSizes[page];
                this.pageCache.GetPage(page);
                bool turn = this.extraFlag && !this.customRegion && size.Width > size.Height != paperWidth > paperHeight;
                bool actual = !this.shrinkOversized && !this.expandUndersized;
                if (turn && actual)
                    this.PrintActualSize(&dc, page, 1, paperWidth, paperHeight, size.Width, size.Height);
                else if (turn)
                    this.PrintPage(&dc, page, 1, paperWidth, paperHeight, size.Width, size.Height);
                else if (actual)
                    this.PrintActualSize(&dc, page, paperWidth, paperHeight, size.Width, size.Height);
                else
                    this.PrintPage(&dc, page, paperWidth, paperHeight, size.Width, size.Height);
            }
            finally
            {
                dc.Release();
            }
        }
        e.Graphics.DrawImage(bitmap, new RectangleF(0, 0, printable.Width, printable.Height));
    }

    /// <summary>Moves to the next page that PagePrinting does not cancel; false after the last.</summary>
    private bool NextPage()
    {
        while (++this.pageIndex < this.pageLimit)
        {
            PagePrintingEventArgs args = new PagePrintingEventArgs(this.worker.Document, this.pages[this.pageIndex]);
            if (this.viewer != null)
                this.viewer.RaisePagePrinting(args);
            if (!args.CancelPrintingPage)
                return true;
        }
        return false;
    }

    /// <summary>The printed part of the page and the whole page, in page points.</summary>
    private void GetClip(ref float clipX, ref float clipY, ref float clipWidth, ref float clipHeight, ref float fullWidth, ref float fullHeight)
    {
        Dimensions size = this.pageSizes[this.pages[this.pageIndex]];
        fullWidth = size.Width;
        fullHeight = size.Height;
        RectangleF part = RectangleF.Intersect(this.region, new RectangleF(0, 0, fullWidth, fullHeight));
        if (part.Width <= 0 || part.Height <= 0)
            part = new RectangleF(0, 0, fullWidth, fullHeight);
        clipX = part.X;
        clipY = part.Y;
        clipWidth = part.Width;
        clipHeight = part.Height;
    }

    /// <summary>Turns the part from points to device pixels at actual size and centres it on the area.</summary>
    private unsafe void Center(DeviceContext* dc, ref float clipX, ref float clipY, ref float clipWidth, ref float clipHeight, ref float fullWidth, ref float fullHeight, ref int x, ref int y, int areaWidth, int areaHeight)
    {
        float scaleX = NativeHelpers.GetDeviceCaps(dc, 88) / 72f;
        float scaleY = NativeHelpers.GetDeviceCaps(dc, 90) / 72f;
        clipX *= scaleX;
        clipWidth *= scaleX;
        fullWidth *= scaleX;
        clipY *= scaleY;
        clipHeight *= scaleY;
        fullHeight *= scaleY;
        x = (int)((areaWidth - clipWidth) / 2);
        y = (int)((areaHeight - clipHeight) / 2);
    }

    /// <summary>Renders the page at full size so that the part (device pixels) lands at (x, y), clipped to it.</summary>
    private unsafe void RenderClipped(DeviceContext* dc, int page, int x, int y, int rotation, float clipWidth, float clipHeight, float fullWidth, float fullHeight, float clipX, float clipY, int areaWidth, int areaHeight)
    {
        Graphics graphics = dc->Graphics;
        Region saved = graphics.Clip;
        try
        {
            graphics.SetClip(new RectangleF(x, y, clipWidth, clipHeight));
            NativeMethods.RenderPage(dc, this.pageCache[page].PageHandle, x - (int)clipX, y - (int)clipY, (int)fullWidth, (int)fullHeight, rotation, this.renderOption ? 1 : 0);
        }
        finally
        {
            graphics.Clip = saved;
            saved.Dispose();
        }
    }
}

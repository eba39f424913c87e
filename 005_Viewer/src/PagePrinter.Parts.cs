using System.Drawing.Printing;

/// <summary>Placeholders of the page printer until printing (V9) is done.</summary>
partial class PagePrinter
{
    private void a(PrintPageEventArgs e)
    {
    }

    /// <summary>Moves to the next page; false after the last.</summary>
    private bool a()
    {
        this.pageIndex++;
        return this.pageIndex < this.pageLimit;
    }

    private void a(ref float clipX, ref float clipY, ref float clipWidth, ref float clipHeight, ref float fullWidth, ref float fullHeight)
    {
    }

    private unsafe void a(DeviceContext* dc, ref float clipX, ref float clipY, ref float clipWidth, ref float clipHeight, ref float fullWidth, ref float fullHeight, ref int x, ref int y, int areaWidth, int areaHeight)
    {
    }

    private unsafe void a(DeviceContext* dc, int page, int x, int y, int rotation, float clipWidth, float clipHeight, float fullWidth, float fullHeight, float clipX, float clipY, int areaWidth, int areaHeight)
    {
    }
}

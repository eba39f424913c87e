/*
 * Lays out and renders document pages onto a device context, one page per print-page event.
 * OnPrintPage prints the current page and lets NextPage decide whether more follow. Both PrintPage
 * overloads convert the source size to device pixels, then choose one of four placement routines
 * from areaMode and the shrink and expand settings. Each placement routine, like the
 * PrintActualSize overloads, aligns the page by the horizontal and vertical alignment fields. It
 * then renders the whole page through the page cache, or with a custom region uses GetClip, Center
 * or FitRegion, RenderClipped and a watermark, and finally unlocks that page in the cache.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

partial class PagePrinter
{
    /// <summary>
    /// OnPrintPage checks this after each page; when it is set, it is cleared and the job ends with
    /// no more pages.
    /// </summary>
    private bool abortRequested;

    private int pageIndex;

    private int pageLimit;

    /// <summary>
    /// When true, a page whose device size exceeds the target area in either dimension goes to a
    /// scaled routine instead of printing at natural size.
    /// </summary>
    private bool shrinkOversized;

    /// <summary>
    /// When true, a page is scaled up only if it is smaller than the area in both dimensions; being
    /// smaller in one dimension is not enough.
    /// </summary>
    private bool expandUndersized;

    private bool customRegion;

    private RenderWorker worker;

    /// <summary>
    /// In the placement code, Alpha centres, Gamma puts the left edge at the area origin, and any
    /// other value aligns the right edge with the area's right side.
    /// </summary>
    private HorizontalPlacement horizontalAlignment;

    /// <summary>
    /// Turned into the integer flag 1 (true) or 0 (false), which is passed to both RenderPage and
    /// DrawWatermark.
    /// </summary>
    private bool renderOption;

    private VerticalPlacement verticalAlignment;

    /// <summary>
    /// Its zero value makes PrintPage lay out against the device's own width and height with no
    /// offset correction; any other value uses the paper area passed in and subtracts the device
    /// offsets.
    /// </summary>
    private StateToggle areaMode;

    private PageCache pageCache;

    private Dimensions[] pageSizes;

    private Priority priority;

    private bool extraFlag;

    private bool secondaryFlag;

    /// <summary>
    /// Stores the worker, cache, page sizes and option flags as given; the bool parameters are
    /// marshalled as one-byte values. Both alignments start at Alpha, which every placement routine
    /// treats as centering.
    /// </summary>
    internal PagePrinter(RenderWorker worker, PageCache pageCache, Dimensions[] pageSizes, [MarshalAs(UnmanagedType.U1)] bool shrinkOversized, [MarshalAs(UnmanagedType.U1)] bool expandUndersized, [MarshalAs(UnmanagedType.U1)] bool renderOption, StateToggle areaMode)
    {
        this.worker = worker;
        this.pageCache = pageCache;
        this.pageSizes = pageSizes;
        this.shrinkOversized = shrinkOversized;
        this.expandUndersized = expandUndersized;
        this.renderOption = renderOption;
        this.areaMode = areaMode;
        this.horizontalAlignment = HorizontalPlacement.Alpha;
        this.verticalAlignment = VerticalPlacement.Alpha;
    }

    /// <summary>
    /// Prints the current page first, then reads the abort flag. If it is set, the flag is cleared
    /// and no more pages are reported, so a later job does not inherit it. Otherwise the print loop
    /// calls again only if NextPage returns true.
    /// </summary>
    internal void OnPrintPage(object sender, PrintPageEventArgs e)
    {
        bool aborted = true;
        this.PrintCurrentPage(e);
        if (this.abortRequested == aborted)
        {
            this.abortRequested = false;
            e.HasMorePages = false;
        }
        else
        {
            e.HasMorePages = this.NextPage();
        }
    }

    /// <summary>
    /// Returns and replaces the array reference itself, so changes made through the returned array
    /// are seen by this instance.
    /// </summary>
    internal Dimensions[] PageSizes
    {
        get
        {
            return this.pageSizes;
        }
        set
        {
            this.pageSizes = value;
        }
    }

    /// <summary>
    /// Uses the same one-byte marshalling as the constructor parameter. PrintPage reads the field
    /// on every call, so a change applies to the pages printed after it.
    /// </summary>
    internal bool ShrinkOversized
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return this.shrinkOversized;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            this.shrinkOversized = value;
        }
    }

    internal Priority Priority
    {
        get
        {
            return this.priority;
        }
        set
        {
            this.priority = value;
        }
    }

    internal int PageIndex
    {
        get
        {
            return this.pageIndex;
        }
        set
        {
            this.pageIndex = value;
        }
    }

    /// <summary>
    /// Prints an unrotated page at its natural device size and does not apply the shrink or expand
    /// settings. The source size is multiplied by device caps 88 and 90 and divided by 72, e.g. a
    /// cap of 600 and a source width of 612 give 5100. The device offsets from caps 112 and 113 are
    /// subtracted from every aligned position.
    /// </summary>
    private unsafe void PrintActualSize(DeviceContext* dc, int page, int areaWidth, int areaHeight, double sourceWidth, double sourceHeight)
    {
        int y;
        int x;
        int targetHeight;
        int targetWidth;
        int renderFlag;
        int offsetY;
        int offsetX = NativeHelpers.GetDeviceCaps(dc, 112);
        offsetY = NativeHelpers.GetDeviceCaps(dc, 113);
        targetWidth = (int)((double)NativeHelpers.GetDeviceCaps(dc, 88) * sourceWidth / 72);
        targetHeight = (int)((double)NativeHelpers.GetDeviceCaps(dc, 90) * sourceHeight / 72);
        float fullHeight = 0f;
        float fullWidth = 0f;
        float clipHeight = 0f;
        float clipWidth = 0f;
        float clipY = 0f;
        float clipX = 0f;
        int originY;
        int originX;
        VerticalPlacement vertical;
        HorizontalPlacement horizontal = this.horizontalAlignment;
        if (horizontal != HorizontalPlacement.Gamma)
        {
            if (horizontal != HorizontalPlacement.Alpha)
            {
                x = areaWidth - targetWidth - offsetX;
            }
            else
            {
                // Integer division centres the page, e.g. area 5100, target 4800 and offset 75
                // give 150 - 75 = 75. A target wider than the area gives a negative x.
                x = (areaWidth - targetWidth) / 2 - offsetX;
            }
        }
        else
        {
            x = -offsetX;
        }
        vertical = this.verticalAlignment;
        if (vertical != VerticalPlacement.Gamma)
        {
            if (vertical != VerticalPlacement.Alpha)
            {
                y = areaHeight - targetHeight - offsetY;
            }
            else
            {
                y = (areaHeight - targetHeight) / 2 - offsetY;
            }
        }
        else
        {
            y = -offsetY;
        }
        // The aligned position is saved because Center takes x and y by ref and may move them. The
        // watermark is drawn at this saved position with the full target size.
        originX = x;
        originY = y;
        renderFlag = 0;
        if (this.renderOption)
        {
            renderFlag = 1;
        }
        // With a custom region, only the clipped part is rendered with rotation 0, at the position
        // Center computes. Otherwise the whole page is rendered in one call.
        if (this.customRegion)
        {
            this.GetClip(ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight);
            this.Center(dc, ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
            this.RenderClipped(dc, page, x, y, 0, clipWidth, clipHeight, fullWidth, fullHeight, clipX, clipY, areaWidth, areaHeight);
            _ = this.pageCache[page];
            PageTextHandle.DrawWatermark(dc, originX, originY, targetWidth, targetHeight, 0, renderFlag);
        }
        else
        {
            this.pageCache[page].RenderPage(dc, x, y, targetWidth, targetHeight, 0, renderFlag);
        }
        // Runs after either branch for the same page index, so the cache entry used above is
        // unlocked before returning.
        this.pageCache.Unlock(page);
    }

    /// <summary>
    /// Rotated variant: source width and height are swapped before conversion, so the target width
    /// comes from sourceHeight and cap 88. E.g. a 612 by 792 source with both caps at 600 gives
    /// 6600 by 5100. The rotation value is passed through to rendering and the watermark.
    /// </summary>
    private unsafe void PrintActualSize(DeviceContext* dc, int page, int rotation, int areaWidth, int areaHeight, double sourceWidth, double sourceHeight)
    {
        int y;
        int x;
        float clipX = 0f;
        int targetHeight;
        int targetWidth;
        float fullWidth = 0f;
        float clipWidth = 0f;
        int renderFlag;
        int offsetY;
        int offsetX = NativeHelpers.GetDeviceCaps(dc, 112);
        offsetY = NativeHelpers.GetDeviceCaps(dc, 113);
        targetWidth = (int)((double)NativeHelpers.GetDeviceCaps(dc, 88) * sourceHeight / 72);
        targetHeight = (int)((double)NativeHelpers.GetDeviceCaps(dc, 90) * sourceWidth / 72);
        float fullHeight = 0f;
        float clipHeight = 0f;
        float clipY = 0f;
        int originY;
        int originX;
        VerticalPlacement vertical;
        HorizontalPlacement horizontal = this.horizontalAlignment;
        if (horizontal != HorizontalPlacement.Gamma)
        {
            if (horizontal != HorizontalPlacement.Alpha)
            {
                x = areaWidth - targetWidth - offsetX;
            }
            else
            {
                x = (areaWidth - targetWidth) / 2 - offsetX;
            }
        }
        else
        {
            x = -offsetX;
        }
        vertical = this.verticalAlignment;
        if (vertical != VerticalPlacement.Gamma)
        {
            if (vertical != VerticalPlacement.Alpha)
            {
                y = areaHeight - targetHeight - offsetY;
            }
            else
            {
                y = (areaHeight - targetHeight) / 2 - offsetY;
            }
        }
        else
        {
            y = -offsetY;
        }
        renderFlag = 0;
        if (this.renderOption)
        {
            renderFlag = 1;
        }
        originX = x;
        originY = y;
        if (this.customRegion)
        {
            this.GetClip(ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight);
            // For rotation 3, the clip width and height go to Center in swapped order. The clip x
            // is then mirrored within the full width, e.g. fullWidth 600, clipX 100 and clipWidth
            // 200 give 300. RenderClipped receives height-first and y-first arguments to match.
            if (rotation == 3)
            {
                this.Center(dc, ref clipX, ref clipY, ref clipHeight, ref clipWidth, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
                clipX = (float)((double)fullWidth - (double)clipX - (double)clipWidth);
                this.RenderClipped(dc, page, x, y, 3, clipHeight, clipWidth, fullHeight, fullWidth, clipY, clipX, areaWidth, areaHeight);
            }
            else
            {
                this.Center(dc, ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
                this.RenderClipped(dc, page, x, y, rotation, clipWidth, clipHeight, fullWidth, fullHeight, clipX, clipY, areaWidth, areaHeight);
            }
            _ = this.pageCache[page];
            PageTextHandle.DrawWatermark(dc, originX, originY, targetWidth, targetHeight, rotation, renderFlag);
        }
        else
        {
            this.pageCache[page].RenderPage(dc, x, y, targetWidth, targetHeight, rotation, renderFlag);
        }
        this.pageCache.Unlock(page);
    }

    /// <summary>
    /// Picks natural-size or scaled printing for an unrotated page. The target size is computed as
    /// in PrintActualSize. In areaMode zero the comparison area is the device size from caps 8 and
    /// 10; otherwise it is the paper area passed in.
    /// </summary>
    private unsafe void PrintPage(DeviceContext* dc, int page, int areaWidth, int areaHeight, double sourceWidth, double sourceHeight)
    {
        int targetHeight;
        int targetWidth = (int)((double)NativeHelpers.GetDeviceCaps(dc, 88) * sourceWidth / 72);
        targetHeight = (int)((double)NativeHelpers.GetDeviceCaps(dc, 90) * sourceHeight / 72);
        if (this.areaMode == 0)
        {
            int deviceHeight;
            int deviceWidth = NativeHelpers.GetDeviceCaps(dc, 8);
            deviceHeight = NativeHelpers.GetDeviceCaps(dc, 10);
            // && binds tighter than ||, so this reads as (shrink and either side too large) or
            // (expand and both sides smaller). E.g. 5100 by 6600 against 4800 by 6400 shrinks,
            // while 4000 by 6600 against the same area is not expanded.
            if (this.shrinkOversized && (targetWidth > deviceWidth || targetHeight > deviceHeight) || this.expandUndersized && targetWidth < deviceWidth && targetHeight < deviceHeight)
            {
                this.PrintScaledOnPrintableArea(dc, page, 0, deviceWidth, deviceHeight, targetWidth, targetHeight);
            }
            else
            {
                this.PrintOnPrintableArea(dc, page, 0, deviceWidth, deviceHeight, targetWidth, targetHeight);
            }
        }
        else if (this.shrinkOversized && (targetWidth > areaWidth || targetHeight > areaHeight) || this.expandUndersized && targetWidth < areaWidth && targetHeight < areaHeight)
        {
            this.PrintScaledOnPaper(dc, page, 0, areaWidth, areaHeight, targetWidth, targetHeight);
        }
        else
        {
            this.PrintOnPaper(dc, page, 0, areaWidth, areaHeight, targetWidth, targetHeight);
        }
    }

    /// <summary>
    /// Makes the same decision for a rotated page. Width and height are swapped on conversion, so
    /// the size test is made against the page as it will lie on the device. The rotation value is
    /// passed unchanged to the chosen routine.
    /// </summary>
    private unsafe void PrintPage(DeviceContext* dc, int page, int rotation, int areaWidth, int areaHeight, double sourceWidth, double sourceHeight)
    {
        int targetHeight;
        int targetWidth;
        int dpiX = NativeHelpers.GetDeviceCaps(dc, 88);
        targetWidth = (int)((double)dpiX * sourceHeight / 72);
        targetHeight = (int)((double)NativeHelpers.GetDeviceCaps(dc, 90) * sourceWidth / 72);
        if (this.areaMode == 0)
        {
            int deviceHeight;
            int deviceWidth = NativeHelpers.GetDeviceCaps(dc, 8);
            deviceHeight = NativeHelpers.GetDeviceCaps(dc, 10);
            if (this.shrinkOversized && (targetWidth > deviceWidth || targetHeight > deviceHeight) || this.expandUndersized && targetWidth < deviceWidth && targetHeight < deviceHeight)
            {
                this.PrintScaledOnPrintableArea(dc, page, rotation, deviceWidth, deviceHeight, targetWidth, targetHeight);
            }
            else
            {
                this.PrintOnPrintableArea(dc, page, rotation, deviceWidth, deviceHeight, targetWidth, targetHeight);
            }
        }
        else if (this.shrinkOversized && (targetWidth > areaWidth || targetHeight > areaHeight) || this.expandUndersized && targetWidth < areaWidth && targetHeight < areaHeight)
        {
            this.PrintScaledOnPaper(dc, page, rotation, areaWidth, areaHeight, targetWidth, targetHeight);
        }
        else
        {
            this.PrintOnPaper(dc, page, rotation, areaWidth, areaHeight, targetWidth, targetHeight);
        }
    }

    /// <summary>
    /// Fits the page into the paper area by one factor, the smaller of the width and height ratios,
    /// so the aspect ratio is kept and neither side exceeds the area. E.g. area 4800 by 6400 and
    /// target 5100 by 6600 give ratios of about 0.941 and 0.970, so the scale is 0.941 and the
    /// scaled size is about 4800 by 6211. The scaled size is then aligned with the device offsets
    /// subtracted.
    /// </summary>
    private unsafe void PrintScaledOnPaper(DeviceContext* dc, int page, int rotation, int areaWidth, int areaHeight, int targetWidth, int targetHeight)
    {
        float scale;
        int y;
        int x;
        float clipX = 0f;
        float fullHeight = 0f;
        float fullWidth = 0f;
        int renderFlag;
        int offsetY;
        int offsetX;
        int scaledHeight;
        int scaledWidth;
        double scaledClipWidth;
        double scaledFullWidth;
        float clipHeight = 0f;
        float clipWidth = 0f;
        float clipY = 0f;
        float scaleY;
        float heightF;
        float scaleX;
        float widthF = (float)targetWidth;
        scaleX = (float)areaWidth / widthF;
        heightF = (float)targetHeight;
        scaleY = (float)areaHeight / heightF;
        scale = scaleX;
        if (scaleY < scaleX)
        {
            scale = scaleY;
        }
        scaledWidth = (int)((double)widthF * (double)scale);
        scaledHeight = (int)((double)heightF * (double)scale);
        offsetX = NativeHelpers.GetDeviceCaps(dc, 112);
        offsetY = NativeHelpers.GetDeviceCaps(dc, 113);
        int originY;
        int originX;
        VerticalPlacement vertical;
        HorizontalPlacement horizontal = this.horizontalAlignment;
        if (horizontal != HorizontalPlacement.Gamma)
        {
            if (horizontal != HorizontalPlacement.Alpha)
            {
                x = areaWidth - offsetX - scaledWidth;
            }
            else
            {
                x = (areaWidth - scaledWidth) / 2 - offsetX;
            }
        }
        else
        {
            x = -offsetX;
        }
        vertical = this.verticalAlignment;
        if (vertical != VerticalPlacement.Gamma)
        {
            if (vertical != VerticalPlacement.Alpha)
            {
                y = areaHeight - offsetY - scaledHeight;
            }
            else
            {
                y = (areaHeight - scaledHeight) / 2 - offsetY;
            }
        }
        else
        {
            y = -offsetY;
        }
        originX = x;
        originY = y;
        renderFlag = 0;
        if (this.renderOption)
        {
            renderFlag = 1;
        }
        if (this.customRegion)
        {
            this.GetClip(ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight);
            // Center works on unscaled clip values. The full width, clip width and clip x are then
            // multiplied by scale, and clip x is mirrored in scaled units, e.g. scale 0.5,
            // fullWidth 600, clipX 100 and clipWidth 200 give 300 - 50 - 100 = 150. The remaining
            // values are scaled inline in the RenderClipped call.
            if (rotation == 3)
            {
                this.Center(dc, ref clipX, ref clipY, ref clipHeight, ref clipWidth, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
                scaledFullWidth = (double)fullWidth * (double)scale;
                scaledClipWidth = (double)clipWidth * (double)scale;
                clipX = (float)(scaledFullWidth - (double)clipX * (double)scale - scaledClipWidth);
                this.RenderClipped(dc, page, x, y, 3, (float)((double)clipHeight * (double)scale), (float)scaledClipWidth, (float)((double)fullHeight * (double)scale), (float)scaledFullWidth, (float)((double)clipY * (double)scale), clipX, areaWidth, areaHeight);
            }
            else
            {
                this.Center(dc, ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
                // FitRegion replaces x, y and scale with its own fit of the clip into the area, so
                // the x and y that Center just produced are not used for rendering.
                this.FitRegion(dc, ref x, ref y, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight, ref areaWidth, ref areaHeight, ref clipX, ref clipY, ref scale);
                this.RenderClipped(dc, page, x, y, rotation, clipWidth, clipHeight, fullWidth, fullHeight, clipX, clipY, areaWidth, areaHeight);
            }
            _ = this.pageCache[page];
            // The watermark uses the position saved before clipping and the scaled page size
            // rather than the clip's size.
            PageTextHandle.DrawWatermark(dc, originX, originY, scaledWidth, scaledHeight, rotation, renderFlag);
        }
        else
        {
            this.pageCache[page].RenderPage(dc, x, y, scaledWidth, scaledHeight, rotation, renderFlag);
        }
        this.pageCache.Unlock(page);
    }

    /// <summary>
    /// Applies the same uniform fit as PrintScaledOnPaper, but the area is the device size and no
    /// device offsets are subtracted, so Gamma places the page at 0. Center is not called here;
    /// with a custom region, FitRegion alone positions the clip.
    /// </summary>
    private unsafe void PrintScaledOnPrintableArea(DeviceContext* dc, int page, int rotation, int areaWidth, int areaHeight, int targetWidth, int targetHeight)
    {
        int y;
        int x;
        float clipX = 0f;
        int scaledHeight;
        int scaledWidth;
        float fullWidth = 0f;
        float clipWidth = 0f;
        int renderFlag;
        float scale;
        float fullHeight = 0f;
        float clipHeight = 0f;
        float clipY = 0f;
        float scaleY;
        float heightF;
        float scaleX;
        float widthF = (float)targetWidth;
        scaleX = (float)areaWidth / widthF;
        heightF = (float)targetHeight;
        scaleY = (float)areaHeight / heightF;
        scale = scaleX;
        if (scaleY < scaleX)
        {
            scale = scaleY;
        }
        scaledWidth = (int)((double)widthF * (double)scale);
        scaledHeight = (int)((double)heightF * (double)scale);
        int originY;
        int originX;
        VerticalPlacement vertical;
        HorizontalPlacement horizontal = this.horizontalAlignment;
        if (horizontal != HorizontalPlacement.Gamma)
        {
            if (horizontal != HorizontalPlacement.Alpha)
            {
                x = areaWidth - scaledWidth;
            }
            else
            {
                x = (areaWidth - scaledWidth) / 2;
            }
        }
        else
        {
            x = 0;
        }
        vertical = this.verticalAlignment;
        if (vertical != VerticalPlacement.Gamma)
        {
            if (vertical != VerticalPlacement.Alpha)
            {
                y = areaHeight - scaledHeight;
            }
            else
            {
                y = (areaHeight - scaledHeight) / 2;
            }
        }
        else
        {
            y = 0;
        }
        originX = x;
        originY = y;
        renderFlag = 0;
        if (this.renderOption)
        {
            renderFlag = 1;
        }
        if (this.customRegion)
        {
            this.GetClip(ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight);
            if (rotation == 3)
            {
                // Here the mirroring happens before FitRegion, so it is done in source units and
                // then converted and scaled along with the other values. FitRegion receives clip
                // height and width in swapped order.
                clipX = (float)((double)fullWidth - (double)clipX - (double)clipWidth);
                this.FitRegion(dc, ref x, ref y, ref clipHeight, ref clipWidth, ref fullWidth, ref fullHeight, ref areaWidth, ref areaHeight, ref clipX, ref clipY, ref scale);
                this.RenderClipped(dc, page, x, y, 3, clipHeight, clipWidth, fullHeight, fullWidth, clipY, clipX, areaWidth, areaHeight);
            }
            else
            {
                this.FitRegion(dc, ref x, ref y, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight, ref areaWidth, ref areaHeight, ref clipX, ref clipY, ref scale);
                this.RenderClipped(dc, page, x, y, rotation, clipWidth, clipHeight, fullWidth, fullHeight, clipX, clipY, areaWidth, areaHeight);
            }
            _ = this.pageCache[page];
            PageTextHandle.DrawWatermark(dc, originX, originY, scaledWidth, scaledHeight, rotation, renderFlag);
        }
        else
        {
            this.pageCache[page].RenderPage(dc, x, y, scaledWidth, scaledHeight, rotation, renderFlag);
        }
        this.pageCache.Unlock(page);
    }

    /// <summary>
    /// Places the page at its natural target size on the paper area, subtracting the device offsets
    /// as PrintActualSize does. When called from the rotated PrintPage, the target width and height
    /// arrive already swapped.
    /// </summary>
    private unsafe void PrintOnPaper(DeviceContext* dc, int page, int rotation, int areaWidth, int areaHeight, int targetWidth, int targetHeight)
    {
        int y;
        int x;
        float clipX = 0f;
        float fullWidth = 0f;
        float clipWidth = 0f;
        int renderFlag;
        int offsetY;
        int offsetX = NativeHelpers.GetDeviceCaps(dc, 112);
        offsetY = NativeHelpers.GetDeviceCaps(dc, 113);
        float fullHeight = 0f;
        float clipHeight = 0f;
        float clipY = 0f;
        int originY;
        int originX;
        VerticalPlacement vertical;
        HorizontalPlacement horizontal = this.horizontalAlignment;
        if (horizontal != HorizontalPlacement.Gamma)
        {
            if (horizontal != HorizontalPlacement.Alpha)
            {
                x = areaWidth - offsetX - targetWidth;
            }
            else
            {
                x = (areaWidth - targetWidth) / 2 - offsetX;
            }
        }
        else
        {
            x = -offsetX;
        }
        vertical = this.verticalAlignment;
        if (vertical != VerticalPlacement.Gamma)
        {
            if (vertical != VerticalPlacement.Alpha)
            {
                y = areaHeight - offsetY - targetHeight;
            }
            else
            {
                y = (areaHeight - targetHeight) / 2 - offsetY;
            }
        }
        else
        {
            y = -offsetY;
        }
        originX = x;
        originY = y;
        renderFlag = 0;
        if (this.renderOption)
        {
            renderFlag = 1;
        }
        if (this.customRegion)
        {
            this.GetClip(ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight);
            if (rotation == 3)
            {
                this.Center(dc, ref clipX, ref clipY, ref clipHeight, ref clipWidth, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
                clipX = (float)((double)fullWidth - (double)clipX - (double)clipWidth);
                this.RenderClipped(dc, page, x, y, 3, clipHeight, clipWidth, fullHeight, fullWidth, clipY, clipX, areaWidth, areaHeight);
            }
            else
            {
                this.Center(dc, ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
                this.RenderClipped(dc, page, x, y, rotation, clipWidth, clipHeight, fullWidth, fullHeight, clipX, clipY, areaWidth, areaHeight);
            }
            _ = this.pageCache[page];
            PageTextHandle.DrawWatermark(dc, originX, originY, targetWidth, targetHeight, rotation, renderFlag);
        }
        else
        {
            this.pageCache[page].RenderPage(dc, x, y, targetWidth, targetHeight, rotation, renderFlag);
        }
        this.pageCache.Unlock(page);
    }

    /// <summary>
    /// Places the page at natural size against the device size with no offset correction, e.g.
    /// centred, an area of 4800 and a target of 4000 give x = 400. The clip and rotation-3 handling
    /// match PrintOnPaper.
    /// </summary>
    private unsafe void PrintOnPrintableArea(DeviceContext* dc, int page, int rotation, int areaWidth, int areaHeight, int targetWidth, int targetHeight)
    {
        int y;
        int x;
        float clipX = 0f;
        float fullWidth = 0f;
        float clipWidth = 0f;
        int renderFlag;
        float fullHeight = 0f;
        float clipHeight = 0f;
        float clipY = 0f;
        int originY;
        int originX;
        VerticalPlacement vertical;
        HorizontalPlacement horizontal = this.horizontalAlignment;
        if (horizontal != HorizontalPlacement.Gamma)
        {
            if (horizontal != HorizontalPlacement.Alpha)
            {
                x = areaWidth - targetWidth;
            }
            else
            {
                x = (areaWidth - targetWidth) / 2;
            }
        }
        else
        {
            x = 0;
        }
        vertical = this.verticalAlignment;
        if (vertical != VerticalPlacement.Gamma)
        {
            if (vertical != VerticalPlacement.Alpha)
            {
                y = areaHeight - targetHeight;
            }
            else
            {
                y = (areaHeight - targetHeight) / 2;
            }
        }
        else
        {
            y = 0;
        }
        originX = x;
        originY = y;
        renderFlag = 0;
        if (this.renderOption)
        {
            renderFlag = 1;
        }
        if (this.customRegion)
        {
            this.GetClip(ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight);
            if (rotation == 3)
            {
                this.Center(dc, ref clipX, ref clipY, ref clipHeight, ref clipWidth, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
                clipX = (float)((double)fullWidth - (double)clipX - (double)clipWidth);
                this.RenderClipped(dc, page, x, y, 3, clipHeight, clipWidth, fullHeight, fullWidth, clipY, clipX, areaWidth, areaHeight);
            }
            else
            {
                this.Center(dc, ref clipX, ref clipY, ref clipWidth, ref clipHeight, ref fullWidth, ref fullHeight, ref x, ref y, areaWidth, areaHeight);
                this.RenderClipped(dc, page, x, y, rotation, clipWidth, clipHeight, fullWidth, fullHeight, clipX, clipY, areaWidth, areaHeight);
            }
            _ = this.pageCache[page];
            PageTextHandle.DrawWatermark(dc, originX, originY, targetWidth, targetHeight, rotation, renderFlag);
        }
        else
        {
            this.pageCache[page].RenderPage(dc, x, y, targetWidth, targetHeight, rotation, renderFlag);
        }
        this.pageCache.Unlock(page);
    }

    /// <summary>
    /// Converts the clip size, full page size and clip offset from source units to device pixels:
    /// each value is multiplied by cap 88 or 90, divided by 72, then passed through
    /// NativeHelpers.Round. It then scales all of them by the smaller of the area-to-clip ratios,
    /// overwrites scale with that factor, and centres the scaled clip through x and y. E.g. a
    /// converted clip of 200 by 100 in an 800 by 800 area gives min(4, 8) = 4, a clip of 800 by
    /// 400, x = 0 and y = 200.
    /// </summary>
    private unsafe void FitRegion(DeviceContext* dc, ref int x, ref int y, ref float regionWidth, ref float regionHeight, ref float pageWidth, ref float pageHeight, ref int areaWidth, ref int areaHeight, ref float regionX, ref float regionY, ref float scale)
    {
        int dpiX = NativeHelpers.GetDeviceCaps(dc, 88);
        float dpiYf;
        float dpiXf;
        float fitScale;
        float scaleY;
        float scaleX;
        int dpiY = NativeHelpers.GetDeviceCaps(dc, 90);
        dpiXf = dpiX;
        // Every ref value is read in source units and left in device pixels, so callers must pass
        // unconverted values. Any scale passed in is discarded.
        regionWidth = NativeHelpers.Round((float)((double)dpiXf * (double)regionWidth / 72));
        dpiYf = dpiY;
        regionHeight = NativeHelpers.Round((float)((double)dpiYf * (double)regionHeight / 72));
        pageWidth = NativeHelpers.Round((float)((double)dpiXf * (double)pageWidth / 72));
        pageHeight = NativeHelpers.Round((float)((double)pageHeight * (double)dpiYf / 72));
        regionX = NativeHelpers.Round((float)((double)regionX * (double)dpiXf / 72));
        regionY = NativeHelpers.Round((float)((double)regionY * (double)dpiYf / 72));
        scaleX = (float)areaWidth / regionWidth;
        scaleY = (float)areaHeight / regionHeight;
        // Math.Min picks the tighter axis. If a converted clip side is zero, its ratio is infinite
        // for a positive area and the other ratio is taken.
        fitScale = System.Math.Min(scaleX, scaleY);
        scale = fitScale;
        regionWidth = (float)((double)regionWidth * (double)fitScale);
        regionHeight = (float)((double)scale * (double)regionHeight);
        pageWidth = (float)((double)scale * (double)pageWidth);
        pageHeight = (float)((double)pageHeight * (double)scale);
        regionX = (float)((double)regionX * (double)scale);
        regionY = (float)((double)regionY * (double)scale);
        // Each offset is half the leftover space, truncated toward zero. The clip offsets stay as
        // the clip's position within the scaled page, for RenderClipped to use.
        x = (int)(((double)areaWidth - (double)regionWidth) * 0.5);
        y = (int)(((double)areaHeight - (double)regionHeight) * 0.5);
    }
}

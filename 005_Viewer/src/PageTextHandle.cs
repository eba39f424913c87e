/*
 * Wraps a native page and its text layer. It renders the page under a lock, overlays a watermark
 * when the license check fails, and answers text queries by character index. Text is read in two
 * native calls: the first reports the length and the second fills a buffer. Hit-testing turns a
 * screen point into a character index. FindSegment, MoveSelection and the point helpers then use
 * that index to find line bounds, step the selection and place selection anchor points for page
 * rotations 0 to 3. The instance owns both native handles and closes them in ReleaseHandles,
 * reached through Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class PageTextHandle : IDisposable
{
    // Fields
    private static void* nativeContext;
    /// <summary>
    /// Shared by every instance; DrawWatermark draws this image over the page whenever the license
    /// check fails.
    /// </summary>
    private static void* watermarkImage;
    private float zoomFactor;
    private int pageIndex;
    private void* pageHandle;
    private void* textHandle;
    private int pageWidth;
    private int pageHeight;
    /// <summary>
    /// Default hit-test tolerances that the three-argument HitTest overload passes on.
    /// </summary>
    private int toleranceX;
    private int toleranceY;
    private static float resolutionScale;
    /// <summary>
    /// Set only by RenderPage, after the native render call returns; exposed through IsRendered.
    /// </summary>
    private bool rendered;

    // Methods
    internal unsafe void RenderPage(DeviceContext* dc, int x, int y, int width, int height, int rotation, int flags)
    {
        // The lock on this instance serializes native rendering. Any exception is swallowed, so a
        // failing native render leaves rendered false. A failure inside DrawWatermark comes after
        // rendered is already true.
        try
        {
            Monitor.Enter(this);
            NativeMethods.RenderPage(dc, this.pageHandle, x, y, width, height, rotation, flags);
            this.rendered = true;
            DrawWatermark(dc, x, y, width, height, rotation, flags);
        }
        catch (Exception)
        {
        }
        finally
        {
            Monitor.Exit(this);
        }
    }

    /// <summary>
    /// Fits the watermark into the target rectangle, keeping the ratio of the two device values,
    /// then centers it; the 13.8889 factor cancels out in that ratio. Example with equal device
    /// values, width 200 and height 100: drawHeight starts at 200, which exceeds 100, so both sides
    /// become 100, left = x + 50 and top = y.
    /// </summary>
    internal static unsafe void DrawWatermark(DeviceContext* dc, int x, int y, int width, int height, int rotation, int flags)
    {
        if (!ViewerLicense.IsLicensed)
        {
            float dpiX = NativeMethods.GetDeviceCaps(dc, 88) * 13.8889f;
            float dpiY = NativeMethods.GetDeviceCaps(dc, 90) * 13.8889f;
            int drawHeight = (int) (((double) dpiY / (double) dpiX) * width);
            int drawWidth;
            if (drawHeight <= height)
            {
                drawWidth = width;
            }
            else
            {
                drawHeight = height;
                drawWidth = (int) (((double) dpiX / (double) dpiY) * height);
            }
            int left = ((width - drawWidth) / 2) + x;
            int top = ((height - drawHeight) / 2) + y;
            NativeMethods.DrawImage(dc, watermarkImage, left, top, drawWidth, drawHeight, 0, 0);
        }
    }

    /// <summary>
    /// Forwards to the five-argument overload with this page's stored tolerances.
    /// </summary>
    internal short HitTest(int page, Point point, ref int index)
    {
        return this.HitTest(page, point, ref index, this.toleranceX, this.toleranceY);
    }

    /// <summary>
    /// Finds the separator-delimited segment around index and writes its bounds to start and end.
    /// Both stay untouched when index is negative or the window text is empty.
    /// </summary>
    private unsafe void FindSegment(int index, ref int start, ref int end, int radius, string[] separators)
    {
        string[] parts = null;
        if (index > -1)
        {
            int length = NativeMethods.CountChars(this.textHandle);
            int from;
            int to;
            // Widens a window of radius characters on each side of index, doubling radius each
            // pass. It stops once the text splits into more than one part or the window already
            // spans the whole text.
            while (true)
            {
                from = index - radius;
                to = index + radius;
                if (from < 0)
                {
                    from = 0;
                }
                if (to > length)
                {
                    to = length;
                }
                // With endExclusive false, GetText reads one character past to.
                string text = this.GetText(from, to, true, false);
                if (string.IsNullOrEmpty(text))
                {
                    break;
                }
                parts = text.Split(separators, StringSplitOptions.None);
                if ((parts.Length > 1) || ((from == 0) && (to == length)))
                {
                    break;
                }
                radius = radius << 1;
            }
            if ((parts != null) && (parts.Length > 0))
            {
                int position = from;
                int partIndex = 0;
                if (0 < parts.Length)
                {
                    // Walks the parts, adding each part's length plus one for the separator after
                    // it, until position passes index + 1; partIndex then names the part that
                    // holds index.
                    int target = index + 1;
                    do
                    {
                        position = (parts[partIndex].Length + position) + 1;
                        if (position > target)
                        {
                            break;
                        }
                        partIndex += 1;
                    }
                    while (partIndex < parts.Length);
                }
                int partCount = parts.Length;
                // Clamps to the last part when the walk ran past every part.
                if (partIndex >= partCount)
                {
                    partIndex = partCount - 1;
                }
                // Example: text ab, newline, cd with index 3 and from 0. After ab, position is 3;
                // after cd it is 6, which exceeds 4, so start = 6 - 2 - 1 = 3 and end = 5, one
                // past the final d.
                start = (position - parts[partIndex].Length) - 1;
                end = position - 1;
            }
        }
    }

    internal void LocateLine(int page, Point point, ref int start, ref int end, int radius, string[] separators, double zoom)
    {
        // Tolerance grows with zoom; zoom 1.5 gives 75 on both axes. If the hit test leaves index
        // at -1, FindSegment changes nothing.
        int tolerance = (int) (zoom * 50);
        int index = -1;
        this.HitTest(page, point, ref index, tolerance, tolerance);
        this.FindSegment(index, ref start, ref end, radius, separators);
    }

    internal int HitTestByZoom(int page, Point point, double zoom)
    {
        // Tolerance is zoom times 20, so zoom 2 gives 40. The index found is discarded and only
        // the hit-test result is returned.
        int tolerance = (int) (zoom * 20);
        int index = 0;
        return this.HitTest(page, point, ref index, tolerance, tolerance);
    }

    internal unsafe int GetLength()
    {
        return NativeMethods.CountChars(this.textHandle);
    }

    /// <summary>
    /// includeStart false skips the character at start, and endExclusive false extends end by one.
    /// Reversed ranges work because count is the absolute difference and start becomes the smaller
    /// bound: start 10, end 4 reads 6 characters from 4. Any negative bound yields an empty string.
    /// </summary>
    internal unsafe string GetText(int start, int end, bool includeStart, bool endExclusive)
    {
        if (!includeStart)
        {
            start += 1;
        }
        if (!endExclusive)
        {
            end += 1;
        }
        string text = "";
        if ((end > -1) && (start > -1))
        {
            int count = Math.Abs(end - start);
            start = Math.Min(start, end);
            // The first native call, with a null buffer, only reports the length. The buffer holds
            // that many UTF-16 units plus a terminator, two bytes each.
            int length = NativeMethods.GetText(this.textHandle, start, count, null);
            int bufferSize = ((uint) (length + 1) <= 0x7fffffffu) ? ((length + 1) << 1) : -1;
            ushort* buffer = (ushort*) NativeMethods.Allocate((uint) bufferSize);
            NativeMethods.GetText(this.textHandle, start, count, buffer);
            // Terminates the buffer before the string constructor copies up to the terminator; the
            // native buffer is freed right after.
            buffer[length] = 0;
            text = new string((char*) buffer);
            NativeHelpers.freea(buffer);
        }
        return text;
    }

    internal unsafe string GetAllText()
    {
        // Returns an empty string when the text layer reports no characters. Otherwise it does the
        // same two-call read as GetText, from index 0 with count -1.
        int charCount = NativeMethods.CountChars(this.textHandle);
        string text = "";
        if (charCount > 0)
        {
            int length = NativeMethods.GetText(this.textHandle, 0, -1, null);
            int bufferLength = length + 1;
            int bufferSize = ((uint) bufferLength <= 0x7fffffffu) ? (bufferLength << 1) : -1;
            ushort* buffer = (ushort*) NativeMethods.Allocate((uint) bufferSize);
            NativeMethods.GetText(this.textHandle, 0, -1, buffer);
            buffer[length] = 0;
            text = new string((char*) buffer);
            NativeHelpers.freea(buffer);
        }
        return text;
    }

    /// <summary>
    /// Direction -3 or 3 moves to the start or end of the current newline-delimited line via
    /// FindSegment, and returns -1 when no line is found. Directions ±1 and ±2 step through the
    /// native MoveIndex. Any other value returns index unchanged. forward is read and may be
    /// updated only for ±1.
    /// </summary>
    internal unsafe int MoveSelection(int direction, int index, ref bool forward)
    {
        int result;
        if (Math.Abs(direction) == 3)
        {
            string[] separators = new string[] { "\n" };
            int lineStart = -1;
            int lineEnd = -1;
            this.FindSegment(index, ref lineStart, ref lineEnd, 200, separators);
            if (direction == -3)
            {
                result = lineStart;
            }
            else
            {
                result = lineEnd;
            }
        }
        else if ((Math.Abs(direction) != 1) && (Math.Abs(direction) != 2))
        {
            result = index;
        }
        else
        {
            int length = NativeMethods.CountChars(this.textHandle);
            // Clamps index to the last character before calling MoveIndex.
            if (index > (length - 1))
            {
                index = length - 1;
            }
            result = NativeMethods.MoveIndex(this.textHandle, index, direction);
            // Edge flags for the boundary cases of steps ±1; direction ±2 returns the MoveIndex
            // result as is.
            bool beforeLast = (index == (length - 2)) && !forward;
            bool atLast = (index == (length - 1)) && forward;
            bool notLast = (index != (length - 1)) && !forward;
            bool afterFirst = (index == 1) && forward;
            bool atFirst = (index == 0) && !forward;
            switch (direction)
            {
                case 1:
                    // Stepping forward near the end pins the result to the last index and clears
                    // forward; for example, length 10, index 8 and forward false give 9.
                    // Otherwise, with forward false, it steps once more and sets forward.
                    if (!beforeLast && !atLast)
                    {
                        if (notLast)
                        {
                            forward = true;
                            result = NativeMethods.MoveIndex(this.textHandle, result, 1);
                        }
                    }
                    else
                    {
                        result = length - 1;
                        forward = false;
                    }
                    break;

                case -1:
                    // Stepping back pins the result to 0 and sets forward, either at index 0 with
                    // forward false or at index 1 with forward true. Otherwise, with forward
                    // false, the index stays and only forward is set.
                    if (!afterFirst && !atFirst)
                    {
                        if (!forward)
                        {
                            result = index;
                            forward = true;
                        }
                    }
                    else
                    {
                        result = 0;
                        forward = true;
                    }
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns a point on the character box at index, chosen by rotation and forward. It returns
    /// fallback for a negative index, or when either coordinate is not positive.
    /// </summary>
    internal unsafe Point GetAnchorPoint(ref int index, int page, Point fallback, int rotation, ref int lineHeight, bool measure, ref bool forward)
    {
        Point result = Point.Empty;
        NativeMethods.CountChars(this.textHandle);
        if (index >= 0)
        {
            result = new Point(-1, -1);
            Rectangle bounds = this.GetCharBox(ref index, rotation, page);
            // When measure is set, lineHeight becomes 1.2 times the box width for rotations 1 and
            // 3 and the height otherwise; a 10-pixel box gives 12. A zero extent leaves lineHeight
            // unchanged.
            if (measure)
            {
                switch (rotation)
                {
                    case 1:
                    case 3:
                        if (bounds.Width != 0)
                        {
                            lineHeight = (int) (Math.Abs(bounds.Width) * 1.2);
                        }
                        break;

                    default:
                        if (bounds.Height != 0)
                        {
                            lineHeight = (int) (Math.Abs(bounds.Height) * 1.2);
                        }
                        break;
                }
            }
            // Rotation 0 uses the left edge when forward and the right otherwise, at mid-height,
            // and rotation 2 swaps them. Rotation 1 uses top when forward and bottom otherwise, at
            // mid-width. Any other value uses bottom when forward and top otherwise.
            if (rotation == 0)
            {
                if (forward)
                {
                    result = new Point(bounds.Left, (bounds.Top + bounds.Bottom) / 2);
                }
                else
                {
                    result = new Point(bounds.Right, (bounds.Top + bounds.Bottom) / 2);
                }
            }
            else if (rotation == 2)
            {
                if (forward)
                {
                    result = new Point(bounds.Right, (bounds.Top + bounds.Bottom) / 2);
                }
                else
                {
                    result = new Point(bounds.Left, (bounds.Top + bounds.Bottom) / 2);
                }
            }
            else if (rotation == 1)
            {
                if (forward)
                {
                    result = new Point((bounds.Left + bounds.Right) / 2, bounds.Top);
                }
                else
                {
                    result = new Point((bounds.Left + bounds.Right) / 2, bounds.Bottom);
                }
            }
            else if (forward)
            {
                result = new Point((bounds.Left + bounds.Right) / 2, bounds.Bottom);
            }
            else
            {
                result = new Point((bounds.Left + bounds.Right) / 2, bounds.Top);
            }
            if ((result.X <= 0) || (result.Y <= 0))
            {
                result = fallback;
            }
        }
        else
        {
            result = fallback;
        }
        return result;
    }

    /// <summary>
    /// Works like GetAnchorPoint, but picks the edge from which half of the character box point
    /// falls in, and sets forward to match. Min and Max keep the edge correct when the box is
    /// inverted. A null text handle or a non-positive coordinate returns point itself.
    /// </summary>
    internal unsafe Point GetEdgePoint(ref int index, int page, Point point, int rotation, ref int lineHeight, bool measure, ref bool forward)
    {
        Point result = Point.Empty;
        if (index >= 0)
        {
            result = new Point(-1, -1);
            if (this.textHandle != null)
            {
                Rectangle bounds = this.GetCharBox(ref index, rotation, page);
                NativeMethods.CountChars(this.textHandle);
                if (measure)
                {
                    switch (rotation)
                    {
                        case 1:
                        case 3:
                            if (bounds.Width != 0)
                            {
                                lineHeight = (int) (Math.Abs(bounds.Width) * 1.2);
                            }
                            break;

                        default:
                            if (bounds.Height != 0)
                            {
                                lineHeight = (int) (Math.Abs(bounds.Height) * 1.2);
                            }
                            break;
                    }
                }
                switch (rotation)
                {
                    case 0:
                    case 2:
                    {
                        int middleX = (bounds.Left + bounds.Right) / 2;
                        if (point.X < middleX)
                        {
                            // In the left half, forward is true except for rotation 2, which
                            // reverses it.
                            forward = rotation != 2;
                            result = new Point(Math.Min(bounds.Left, bounds.Right), (bounds.Top + bounds.Bottom) / 2);
                        }
                        else
                        {
                            forward = rotation == 2;
                            result = new Point(Math.Max(bounds.Left, bounds.Right), (bounds.Top + bounds.Bottom) / 2);
                        }
                        break;
                    }

                    default:
                    {
                        // Other rotations split the box by height instead; in the upper half
                        // forward is true except for rotation 3.
                        int middleY = (bounds.Top + bounds.Bottom) / 2;
                        if (point.Y < middleY)
                        {
                            forward = rotation != 3;
                            result = new Point((bounds.Left + bounds.Right) / 2, Math.Min(bounds.Top, bounds.Bottom));
                        }
                        else
                        {
                            forward = rotation == 3;
                            result = new Point((bounds.Left + bounds.Right) / 2, Math.Max(bounds.Top, bounds.Bottom));
                        }
                        break;
                    }
                }
            }
            if ((result.X <= 0) || (result.Y <= 0))
            {
                result = point;
            }
        }
        else
        {
            result = point;
        }
        return result;
    }

    /// <summary>
    /// Unions the rectangles that GetTextRectangles returns for the range and reports the union's
    /// height. An empty list returns Rectangle.Empty and leaves height unchanged. Example: LTRB
    /// (0,0,10,5) and (8,2,20,9) give (0,0,20,9), height 9.
    /// </summary>
    internal Rectangle GetLineBounds(int start, int end, int rotation, ref int height)
    {
        List<Rectangle> list = this.GetTextRectangles(start, end, rotation);
        Rectangle bounds = Rectangle.Empty;
        if (list.Count > 0)
        {
            int left = list[0].Left;
            int right = list[0].Right;
            int top = list[0].Top;
            int bottom = list[0].Bottom;
            int index = 1;
            if (1 < list.Count)
            {
                do
                {
                    if (list[index].Left < left)
                    {
                        left = list[index].Left;
                    }
                    if (list[index].Right > right)
                    {
                        right = list[index].Right;
                    }
                    if (list[index].Top < top)
                    {
                        top = list[index].Top;
                    }
                    if (list[index].Bottom > bottom)
                    {
                        bottom = list[index].Bottom;
                    }
                    index += 1;
                }
                while (index < list.Count);
            }
            bounds = Rectangle.FromLTRB(left, top, right, bottom);
            height = bounds.Height;
        }
        return bounds;
    }

    // Properties
    internal int PageIndex
    {
        get
        {
            return this.pageIndex;
        }
    }

    internal int PageWidth
    {
        get
        {
            return this.pageWidth;
        }
    }

    internal int PageHeight
    {
        get
        {
            return this.pageHeight;
        }
    }

    /// <summary>
    /// Closes the text page before its page. It runs only while pageHandle is set, so repeated
    /// calls after a successful close do nothing.
    /// </summary>
    private unsafe void ReleaseHandles()
    {
        if (this.pageHandle != null)
        {
            try
            {
                NativeMethods.CloseTextPage(this.textHandle);
                NativeMethods.ClosePage(this.pageHandle);
                this.pageHandle = null;
            }
            catch (ThreadAbortException)
            {
                // On thread abort, both fields are cleared so the guard above skips them on any
                // later call.
                this.textHandle = null;
                this.pageHandle = null;
            }
        }
    }

    private void Release()
    {
        this.ReleaseHandles();
    }

    internal unsafe void* TextHandle
    {
        get
        {
            return this.textHandle;
        }
    }

    internal unsafe void* PageHandle
    {
        get
        {
            return this.pageHandle;
        }
    }

    internal int ToleranceX
    {
        get
        {
            return this.toleranceX;
        }
    }

    internal int ToleranceY
    {
        get
        {
            return this.toleranceY;
        }
    }

    internal bool IsRendered
    {
        get
        {
            return this.rendered;
        }
    }

    /// <summary>
    /// Maps a point onto a page turned in quarter turns. With width 100, height 50 and point
    /// (10,20): rotation 1 gives (30,10), 2 gives (90,30) and 3 gives (20,90). Any other rotation
    /// returns (0,0).
    /// </summary>
    private Point RotatePoint(Point point, int width, int height, int rotation)
    {
        Point result = Point.Empty;
        switch (rotation)
        {
            case 0:
                result = point;
                break;

            case 1:
                result.X = height - point.Y;
                result.Y = point.X;
                break;

            case 2:
                result.X = width - point.X;
                result.Y = height - point.Y;
                break;

            case 3:
                result.X = point.Y;
                result.Y = width - point.X;
                break;
        }
        return result;
    }

    /// <summary>
    /// Rotating the two corners can swap their order, so the result is rebuilt from each axis's
    /// minimum and maximum.
    /// </summary>
    private Rectangle RotateRectangle(Rectangle rectangle, int width, int height, int rotation)
    {
        Point topLeft = new Point(rectangle.Left, rectangle.Top);
        Point first = this.RotatePoint(topLeft, width, height, rotation);
        Point bottomRight = new Point(rectangle.Right, rectangle.Bottom);
        Point second = this.RotatePoint(bottomRight, width, height, rotation);
        return Rectangle.FromLTRB(Math.Min(first.X, second.X), Math.Min(first.Y, second.Y), Math.Max(first.X, second.X), Math.Max(first.Y, second.Y));
    }

    /// <summary>
    /// Both branches release the native handles, so finalization and explicit disposal behave the
    /// same.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.ReleaseHandles();
        }
        else
        {
            this.ReleaseHandles();
        }
    }

    /// <summary>
    /// Releases the handles here, then suppresses finalization.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}

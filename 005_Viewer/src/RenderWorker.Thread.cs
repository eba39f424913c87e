/*
 * Renders page tiles into bitmaps on a dedicated background thread. The UI thread calls
 * RequestRender, which copies the layout's tiles, page sizes and rotation into pending fields
 * under syncRoot and signals renderRequested. RenderLoop wakes, takes that snapshot, clears it,
 * draws a frame through RenderFrame and DrawPage, and passes the frame to the canvas. The signal
 * is an auto-reset event and the pending fields are overwritten, so requests made before the
 * thread wakes collapse into one frame of the latest snapshot. Initialize must run before any
 * request, and Shutdown sets stopping, wakes the loop and waits for it to end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using ceTe.BelleTor.Viewer;

/// <summary>
/// Rasterises the visible tiles on its own thread: the UI thread hands over a snapshot of the
/// tiles, the thread renders them with the engine (watermark included) into a new frame and gives
/// it to the canvas.
/// </summary>
partial class RenderWorker
{
    /// <summary>
    /// Snapshot fields written by RequestRender and read by RenderLoop, both under syncRoot; a null
    /// pendingTiles means there is no unrendered request.
    /// </summary>
    private List<PageLayout> pendingTiles;
    private int[] pendingWidths;
    private int[] pendingHeights;
    private Size pendingSize;
    private Color pendingBackColor;
    private int pendingRotation;
    private int dpi;

    internal int Dpi
    {
        get { return dpi; }
    }

    /// <summary>Sets up the cache, the layout and the render thread.</summary>
    private void Initialize()
    {
        syncRoot = new object();
        viewer = canvas.ParentViewer;
        renderRequested = new AutoResetEvent(false);
        renderCompleted = new AutoResetEvent(false);
        loadRequested = new AutoResetEvent(false);
        loadCompleted = new AutoResetEvent(false);
        // Screen resolution of the canvas, rounded to whole dots per inch; a non-positive reading
        // falls back to 96.
        using (Graphics g = canvas.CreateGraphics())
            dpi = (int)Math.Round(g.DpiX);
        if (dpi <= 0)
            dpi = 96;
        pageCache = new PageCache(this, document.PageCount);
        // The viewport is at least 1 x 1, so a minimised or not yet sized canvas still gives a
        // non-empty viewport.
        layout = new ViewLayout(this, document, canvas.Settings, new Rectangle(0, 0, Math.Max(1, canvas.Width), Math.Max(1, canvas.Height)), dpi);
        renderThread = new Thread(new ThreadStart(RenderLoop));
        renderThread.Name = "Page render";
        // A background thread does not keep the process alive; initialized is set before Start, so
        // Shutdown already acts once the thread runs.
        renderThread.IsBackground = true;
        renderThreadRunning = true;
        initialized = true;
        renderThread.Start();
    }

    /// <summary>Stops the render thread and releases the pages.</summary>
    private void Shutdown()
    {
        // Repeated calls return here, so only the first call stops the thread and disposes the
        // cache.
        if (!initialized)
            return;
        initialized = false;
        stopping = true;
        // Wakes RenderLoop from WaitOne so it can see stopping and leave; without this the join
        // would wait out its full timeout.
        renderRequested.Set();
        // A call made on the render thread itself skips the join, which would otherwise wait on
        // itself; the join is bounded to 5 seconds.
        if (renderThread != null && renderThread.IsAlive && Thread.CurrentThread != renderThread)
            renderThread.Join(5000);
        renderThreadRunning = false;
        lock (syncRoot)
            pageCache.Dispose();
    }

    /// <summary>Queues a frame of the current tiles (called on the UI thread).</summary>
    internal void RequestRender(Size size, Color backColor)
    {
        lock (syncRoot)
        {
            // The tiles and size arrays are copied so the render thread never reads layout state
            // that the UI thread changes afterwards; a newer call simply replaces a snapshot that
            // is not yet rendered.
            pendingTiles = new List<PageLayout>();
            foreach (PageLayout tile in layout.Tiles)
                pendingTiles.Add(tile.Clone());
            pendingWidths = (int[])layout.PageWidths.Clone();
            pendingHeights = (int[])layout.PageHeights.Clone();
            pendingRotation = (int)layout.CurrentOrientation;
            pendingSize = size;
            pendingBackColor = backColor;
        }
        // Signalled outside the lock; several signals before the loop wakes count as one.
        renderRequested.Set();
    }

    /// <summary>Renders one frame synchronously (also used by tests through the canvas).</summary>
    internal Bitmap RenderFrame(List<PageLayout> tiles, int[] widths, int[] heights, int rotation, Size size, Color backColor)
    {
        // Each frame is a new bitmap of at least 1 x 1, cleared to the back colour before any tile
        // is drawn.
        Bitmap frame = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
        using (Graphics g = Graphics.FromImage(frame))
        {
            g.Clear(backColor);
            foreach (PageLayout tile in tiles)
            {
                // Shutdown can cut a frame short; RenderLoop then does not hand that partial frame
                // to the canvas.
                if (stopping)
                    break;
                Rectangle clip = new Rectangle(tile.Origin, tile.Size);
                // The whole page rectangle in frame pixels is the tile's destination minus the
                // tile's offset into the page, e.g. origin (100, 50) and location (0, 300) put the
                // page top at (100, -250).
                Rectangle page = new Rectangle(tile.Origin.X - tile.Location.X, tile.Origin.Y - tile.Location.Y, widths[tile.PageNumber], heights[tile.PageNumber]);
                // The shadow is offset 3 pixels right and down; the page drawn over it leaves a
                // 3-pixel strip along the tile's right and bottom edges.
                using (Brush shadow = new SolidBrush(Color.FromArgb(80, 0, 0, 0)))
                    g.FillRectangle(shadow, Rectangle.Intersect(new Rectangle(clip.X + 3, clip.Y + 3, clip.Width, clip.Height), new Rectangle(page.X + 3, page.Y + 3, page.Width, page.Height)));
                // The page is rendered at full size but clipped to the tile, so only its visible
                // part reaches the frame.
                g.SetClip(clip);
                DrawPage(g, tile.PageNumber, page, rotation, size);
                g.ResetClip();
            }
        }
        return frame;
    }

    private unsafe void DrawPage(Graphics g, int pageIndex, Rectangle page, int rotation, Size size)
    {
        // GetPage locks the page in the cache; the finally block unlocks it and releases the
        // device context even when rendering throws.
        PageTextHandle handle = pageCache.GetPage(pageIndex);
        DeviceContext dc = DeviceContext.Create(g, size.Width, size.Height);
        try
        {
            handle.RenderPage(&dc, page.X, page.Y, page.Width, page.Height, rotation, 1);
        }
        finally
        {
            dc.Release();
            pageCache.Unlock(pageIndex);
        }
    }

    private void RenderLoop()
    {
        while (!stopping)
        {
            renderRequested.WaitOne();
            if (stopping)
                break;
            List<PageLayout> tiles;
            int[] widths, heights;
            Size size;
            Color backColor;
            int rotation;
            lock (syncRoot)
            {
                tiles = pendingTiles;
                widths = pendingWidths;
                heights = pendingHeights;
                size = pendingSize;
                backColor = pendingBackColor;
                rotation = pendingRotation;
                // Clearing the snapshot marks it as taken; a later signal that finds it null
                // renders nothing.
                pendingTiles = null;
            }
            if (tiles == null)
                continue;
            try
            {
                Bitmap frame = RenderFrame(tiles, widths, heights, rotation, size, backColor);
                // A frame finished during shutdown is dropped rather than handed to the canvas.
                if (!stopping)
                    canvas.SetFrame(frame);
                // renderCompleted is signalled only after a frame was produced without an
                // exception.
                renderCompleted.Set();
            }
            catch (Exception ex)
            {
                // Render errors go to the viewer's exception event instead of ending the thread,
                // so the loop keeps running; they are not reported while stopping.
                if (viewer != null && !stopping)
                    viewer.RaiseExceptionOccurred(ex);
            }
        }
    }
}

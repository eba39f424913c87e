/*
 * Holds the rendering state for one document: its canvas, page cache, layout and a shared lock
 * object. It also holds two threads, render and load, each with a running flag and AutoResetEvents
 * for request and completion. Of those events, only render-requested and load-completed are
 * exposed. The constructor finishes setup through Initialize, and Dispose(true) calls Shutdown.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;


partial class RenderWorker : IDisposable
{
    internal object syncRoot;
    private ViewerCanvas canvas;
    private PdfDocument document;
    private Rectangle clientBounds;
    private PageCache pageCache;
    private ViewLayout layout;
    private Thread renderThread;
    private bool renderThreadRunning;
    private Thread loadThread;
    private bool loadThreadRunning;
    /// <summary>
    /// An AutoResetEvent releases one waiting thread per Set and then resets by itself, so each
    /// request or completion signal is consumed once.
    /// </summary>
    private AutoResetEvent renderRequested;
    private AutoResetEvent renderCompleted;
    private AutoResetEvent loadRequested;
    private AutoResetEvent loadCompleted;
    private PdfViewer viewer;
    private Graphics graphics;
    private bool initialized;
    private bool suspended;
    private bool stopping;

    internal RenderWorker(PdfDocument document, ViewerCanvas canvas)
    {
        this.document = document;
        this.canvas = canvas;
        Initialize();
    }

    internal bool Stopping
    {
        get { return stopping; }
        set { stopping = value; }
    }

    internal PdfDocument Document
    {
        get { return document; }
    }

    internal ViewerCanvas Canvas
    {
        get { return canvas; }
    }

    internal ViewLayout Layout
    {
        get { return layout; }
    }

    internal PageCache Cache
    {
        get { return pageCache; }
    }

    internal AutoResetEvent RenderRequestedEvent
    {
        get { return renderRequested; }
    }

    internal AutoResetEvent LoadCompletedEvent
    {
        get { return loadCompleted; }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.Shutdown();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

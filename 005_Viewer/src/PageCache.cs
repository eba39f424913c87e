/*
 * Keeps a text handle for each page of a document, loading a page on its first GetPage and
 * recording it in load order. Each GetPage also marks the page as locked, and callers must pair it
 * with Unlock, as SearchSession.FindOnPage does in a finally block. When more than 24 pages are
 * queued, the oldest unlocked pages are disposed and dropped. Dispose releases every loaded
 * handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Resources;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

class PageCache : IDisposable
{
    private PageTextHandle[] pages;
    private RenderWorker worker;
    private int minimumCount;
    private int maximumCount;
    private Process process;
    private Queue<int> loadOrder;
    private List<int> lockedPages;

    internal PageCache(RenderWorker worker, int pageCount)
    {
        this.worker = worker;
        pages = new PageTextHandle[pageCount];
        minimumCount = 4;
        maximumCount = 24;
        loadOrder = new Queue<int>();
        lockedPages = new List<int>();
    }

    /// <summary>The loaded page (loading it if needed), locked until Unlock.</summary>
    internal PageTextHandle GetPage(int pageIndex)
    {
        lock (this)
        {
            if (pages[pageIndex] == null)
            {
                pages[pageIndex] = new PageTextHandle(worker.Document, pageIndex);
                loadOrder.Enqueue(pageIndex);
            }
            // A page is added once per GetPage, so two gets leave two entries and Unlock removes
            // only one; the page stays locked until both are undone.
            lockedPages.Add(pageIndex);
            // Trimming runs inside the lock and after the new page is locked, so the page about to
            // be returned is never evicted.
            if (loadOrder.Count > maximumCount) TrimCache();
            return pages[pageIndex];
        }
    }

    internal PageTextHandle this[int index]
    {
        get { return pages[index]; }
    }

    internal bool IsLoaded(int pageIndex)
    {
        return (pages[pageIndex] != null);
    }

    internal void Unlock(int pageIndex)
    {
        lock (this)
            if (lockedPages.Contains(pageIndex)) lockedPages.Remove(pageIndex);
    }

    private void ReleaseAll()
    {
        for (int i = 0; i < pages.Length; i++)
            if (pages[i] != null)
            {
                IDisposable page = pages[i];
                if (page != null) page.Dispose();
                pages[i] = null;
            }
    }

    private void TrimCache()
    {
        // Trimming stops as soon as the queue is no longer longer than the locked list.
        if (loadOrder.Count <= lockedPages.Count)
            return;
        int pageIndex, attempts;
        // At most ten entries are examined per call: with 25 queued and one locked, up to ten are
        // disposed, leaving 15, or nine leaving 16 if the locked one came up and was requeued.
        for (attempts = 0; attempts < 10; attempts++)
        {
            pageIndex = loadOrder.Dequeue();
            if (pages[pageIndex] != null)
            {
                // A locked page goes to the back of the queue to be tried again later; an entry
                // whose slot is already empty is simply dropped.
                if (lockedPages.Contains(pageIndex)) loadOrder.Enqueue(pageIndex);
                else
                {
                    PageTextHandle evicted = pages[pageIndex];
                    pages[pageIndex] = null;
                    if (evicted != null) evicted.Dispose();
                }
            }
            if (loadOrder.Count <= lockedPages.Count) break;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.ReleaseAll();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

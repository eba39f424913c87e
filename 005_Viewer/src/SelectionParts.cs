/*
 * Keeps a character selection on one page together with the rectangles of its characters, plus two
 * small helpers. Select and GetSelectedText lock the page in the render worker's cache and unlock
 * it in a finally block. Clear and Select call IncrementChangeCount whenever the selection
 * changes. ValuePair.Reset empties both of its values, and ProgressOverlay.CloseOverlay hides the
 * overlay.
 */
using System;
using System.Drawing;
using ceTe.BelleTor.Viewer;

/// <summary>Selected characters of one page (a text selection or a search hit) and their boxes in page points.</summary>
internal partial class SelectionTracker
{
    internal System.Collections.Generic.List<RectangleF> Boxes = new System.Collections.Generic.List<RectangleF>();

    internal RenderWorker Worker
    {
        get { return this.renderWorker; }
    }

    internal bool HasSelection
    {
        get { return this.hasSelection; }
    }

    internal void Clear()
    {
        this.hasSelection = false;
        this.Boxes.Clear();
        this.IncrementChangeCount();
    }

    /// <summary>Selects start..end (inclusive, either order; end clamped to the page's text) on page.</summary>
    internal void Select(int page, int start, int end)
    {
        // The page stays locked in the cache until the finally block, even when the page has no
        // text.
        PageTextHandle handle = this.renderWorker.Cache.GetPage(page);
        try
        {
            int last = handle.GetLength() - 1;
            // A page without text returns early and keeps any earlier selection and its boxes.
            if (last < 0)
                return;
            this.selectedPage = page;
            // The endpoints are ordered and clamped to 0..last, e.g. start 50 and end 10 on a
            // 30-character page give 10..29.
            this.startIndex = Math.Max(0, Math.Min(Math.Min(start, end), last));
            this.endIndex = Math.Max(0, Math.Min(Math.Max(start, end), last));
            this.Boxes.Clear();
            foreach (Rectangle r in handle.GetTextRectangles(this.startIndex, this.endIndex, 0))
                this.Boxes.Add(r);
            this.hasSelection = true;
            this.IncrementChangeCount();
        }
        finally
        {
            this.renderWorker.Cache.Unlock(page);
        }
    }

    internal SelectionTracker(RenderWorker renderWorker, ViewerSettings settings)
    {
        this.renderWorker = renderWorker;
        this.settings = settings;
    }

    /// <summary>The selected characters of the selected page ("" when nothing is selected).</summary>
    internal string GetSelectedText()
    {
        // Without a selection or a render worker, no page is fetched from the cache.
        if (!this.hasSelection || this.renderWorker == null)
            return "";
        PageTextHandle page = this.renderWorker.Cache.GetPage(this.selectedPage);
        try
        {
            return page.GetText(this.startIndex, this.endIndex, true, false);
        }
        finally
        {
            this.renderWorker.Cache.Unlock(this.selectedPage);
        }
    }
}

internal partial class ValuePair
{
    internal ValueType Second
    {
        get { return second; }
        set { second = value; }
    }

    internal void Reset()
    {
        this.first = null;
        this.second = null;
    }
}

partial class ProgressOverlay
{
    /// <summary>Closes the overlay.</summary>
    private void CloseOverlay()
    {
        // Only hides the overlay; it is not disposed.
        this.Visible = false;
    }
}

using System;
using System.Drawing;
using ceTe.BelleTor.Viewer;

/// <summary>Text selection state; selecting with the mouse (V8) is a placeholder here.</summary>
internal partial class SelectionTracker
{
    internal SelectionTracker(RenderWorker renderWorker, ViewerSettings settings)
    {
        this.renderWorker = renderWorker;
        this.settings = settings;
    }

    /// <summary>The selected characters of the selected page ("" when nothing is selected).</summary>
    internal string GetSelectedText()
    {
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
    internal void Reset()
    {
        this.first = null;
        this.second = null;
    }
}

partial class ProgressOverlay
{
    /// <summary>Closes the overlay.</summary>
    private void c()
    {
        this.Visible = false;
    }
}

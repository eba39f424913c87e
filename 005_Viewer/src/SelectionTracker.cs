/*
 * Keeps the state of a text selection on a page. That state covers the anchor and current points,
 * layouts for the region and the selection, start and end indices, the start and end range
 * holders, and the selecting and page fields. CopyToClipboard clears the clipboard and then puts
 * the selected text there as Unicode only when it is not empty. IsSameIndex compares two indices
 * after shifting each inexact one up by one.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class SelectionTracker : BaseObject
{          
    /// <summary>
    /// Raised by one on each IncrementChangeCount call.
    /// </summary>
    internal int changeCount;
    internal Point anchorPoint;
    internal Point currentPoint;
    internal PageLayout region;
    internal PageLayout selectionRegion;
    internal int startIndex;
    internal int endIndex;
    private PageRange currentRange;
    private PageRangeHolder startRange;
    private PageRangeHolder endRange;
    private RenderWorker renderWorker;
    private ViewerSettings settings;
    private bool selecting;
    private bool dragging;
    private Point lastPoint;
    private int selectedPage;
    private bool hasSelection;

    internal void CopyToClipboard()
    {
        // Clearing first means a copy with nothing selected still removes whatever was on the
        // clipboard before.
        Clipboard.Clear(); // clear clipboard of all formats

        // exit if no text is selected
        string copiedText = this.GetSelectedText();
        // Clipboard.SetText rejects an empty string, so text is only set when at least one
        // character was selected.
        if (copiedText.Length > 0) {
            // set the clipboard data to the text copied from the document
            System.Windows.Forms.Clipboard.SetText(copiedText, System.Windows.Forms.TextDataFormat.UnicodeText);
        }
    }

    internal void IncrementChangeCount()
    {
        changeCount = changeCount + 1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal bool IsSameIndex(int first, int second, [MarshalAs(UnmanagedType.U1)] bool firstExact, [MarshalAs(UnmanagedType.U1)] bool secondExact)
    {
        // Adjust var values to enable use of comparison.
        if (firstExact == false)
        {
            // An inexact index is shifted up by one before the comparison. For example, first 4
            // inexact and second 5 exact gives 5 == 5, which is true. When both are inexact, the
            // result equals comparing the raw values.
            first = first + 1;
        }
        if (secondExact == false)
        {
            second = second + 1;
        }
        return (first == second);
    }

    internal PageRangeHolder StartRange {
        get { return startRange; }
    }

    internal PageRangeHolder EndRange {
        get { return endRange; }
    }

    internal bool Selecting {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return selecting; }
		[param:MarshalAs(UnmanagedType.U1)]
        set { selecting = value; }
    }

    internal int SelectedPage {
        get { return selectedPage; }
        set { selectedPage = value; }
    }
}

/*
 * A named toolstrip text box that keeps references to the canvas and the search toolbar; if
 * construction fails, it disposes itself before the exception escapes.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Resources;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

class SearchTextBox : ToolStripTextBox
{
    internal ViewerCanvas host;
    protected SearchToolBar toolBar;

    internal SearchTextBox(ViewerCanvas host, SearchToolBar toolBar) : base()
    {
        bool initialized = false;
        try
        {
            this.host = host;
            this.toolBar = toolBar;
            Name = "SearchTextBox";
            initialized = true;
        }
        finally
        {
            if (!initialized) base.Dispose(true);
        }
    }

    /// <summary>The set width (the hosted box may report none, which would hide it).</summary>
    public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
    {
        // Only the height follows the base measurement; a box set to a width of 150 reports 150
        // whatever the base would suggest.
        return new System.Drawing.Size(Width, base.GetPreferredSize(constrainingSize).Height);
    }
}

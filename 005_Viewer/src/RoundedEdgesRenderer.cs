/*
 * Renders toolstrips in the professional style. Rounded edges are turned off unless the given
 * strip has exactly five items, and borders are drawn for every strip except that one.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ceTe.BelleTor.Viewer;

internal class RoundedEdgesRenderer : ToolStripProfessionalRenderer
{
    private ToolStrip toolStrip;
    internal RoundedEdgesRenderer(ToolStrip toolStrip) : base()
    {
        this.toolStrip = toolStrip;
        if (toolStrip.Items.Count != 5) RoundedEdges = false;
    }
    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
    {
        if (e.ToolStrip.GetHashCode() != this.toolStrip.GetHashCode()) base.OnRenderToolStripBorder(e);
    }
}

using System.Drawing;
using System.Windows.Forms;

internal class MarqueeZoomTool : InteractionTool
{
    private Cursor zoomInCursor;
    private Cursor zoomOutCursor;
    private Point startPoint;
    private Point currentPoint;
    private int left;
    private int top;
    private int right;
    private int bottom;
    private int threshold;

    internal MarqueeZoomTool(ViewerCanvas canvas) : base(canvas)
    {
    }
}

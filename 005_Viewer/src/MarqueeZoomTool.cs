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

    /// <summary>Panning: dragging moves the pages with the mouse.</summary>
    internal override void Stop()
    {
        this.threshold = 0;
        this.Canvas.Cursor = Cursors.Hand;
    }

    internal override void OnMouseDown(Point location, MouseButtons buttons)
    {
        if (buttons != MouseButtons.Left || this.Canvas.Layout == null)
            return;
        this.startPoint = location;
        this.currentPoint = location;
        this.left = this.Canvas.Layout.HorizontalScroll;
        this.top = this.Canvas.Layout.VerticalScroll;
        this.threshold = 1;
    }

    internal override void OnMouseMove(Point location, MouseButtons buttons)
    {
        if (this.threshold == 0 || buttons != MouseButtons.Left)
            return;
        this.currentPoint = location;
        this.Canvas.ScrollTo(this.left - (location.X - this.startPoint.X), this.top - (location.Y - this.startPoint.Y), false);
    }

    internal override void OnMouseUp(Point location, MouseButtons buttons)
    {
        if (buttons == MouseButtons.Right)
            this.Canvas.ShowContextMenu(location);
        else if (this.threshold != 0 && location == this.startPoint)
            this.Canvas.HandleLinkClick(location);
        if (this.threshold != 0 && location != this.startPoint)
            this.Canvas.ScrollTo(this.left - (location.X - this.startPoint.X), this.top - (location.Y - this.startPoint.Y), true);
        this.threshold = 0;
    }
}

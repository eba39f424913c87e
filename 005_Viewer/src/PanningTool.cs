/*
 * A drag-to-scroll tool for the canvas. A left press records the mouse point and the layout's
 * scroll offsets, each move scrolls so the content follows the pointer, and the release shows the
 * context menu, follows a link, or makes the final scroll. The panning field is a flag: it is set
 * only on a left press while a layout exists and is cleared by Stop and by every release.
 */
using System.Drawing;
using System.Windows.Forms;

internal class PanningTool : InteractionTool
{
    private Cursor zoomInCursor;
    private Cursor zoomOutCursor;
    private Point startPoint;
    private Point currentPoint;
    private int startScrollX;
    private int startScrollY;
    private int right;
    private int bottom;
    private int panning;

    internal PanningTool(ViewerCanvas canvas) : base(canvas)
    {
    }

    /// <summary>Panning: dragging moves the pages with the mouse.</summary>
    internal override void Stop()
    {
        this.panning = 0;
        this.Canvas.Cursor = Cursors.Hand;
    }

    internal override void OnMouseDown(Point location, MouseButtons buttons)
    {
        if (buttons != MouseButtons.Left || this.Canvas.Layout == null)
            return;
        this.startPoint = location;
        this.currentPoint = location;
        this.startScrollX = this.Canvas.Layout.HorizontalScroll;
        this.startScrollY = this.Canvas.Layout.VerticalScroll;
        this.panning = 1;
    }

    internal override void OnMouseMove(Point location, MouseButtons buttons)
    {
        if (this.panning == 0 || buttons != MouseButtons.Left)
            return;
        this.currentPoint = location;
        // The scroll moves opposite to the drag: dragging 30 pixels right from scroll 200 gives
        // 170. The last argument is false while dragging and true only on release.
        this.Canvas.ScrollTo(this.startScrollX - (location.X - this.startPoint.X), this.startScrollY - (location.Y - this.startPoint.Y), false);
    }

    internal override void OnMouseUp(Point location, MouseButtons buttons)
    {
        if (buttons == MouseButtons.Right)
            this.Canvas.ShowContextMenu(location);
        else if (this.panning != 0 && location == this.startPoint)
            this.Canvas.HandleLinkClick(location);
        if (this.panning != 0 && location != this.startPoint)
            this.Canvas.ScrollTo(this.startScrollX - (location.X - this.startPoint.X), this.startScrollY - (location.Y - this.startPoint.Y), true);
        // Cleared so that later moves do nothing until the next left press.
        this.panning = 0;
    }
}

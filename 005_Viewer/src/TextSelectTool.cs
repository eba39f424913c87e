using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class TextSelectTool : InteractionTool
{
    private DateTime lastClickTime;
    private short clickCount;
    private Point startPoint;
    private Point endPoint;
    private Point lastPoint;
    private Cursor textCursor;

    internal override void OnMouseUp(Point location, MouseButtons buttons)
    {
    }

    internal TextSelectTool(ViewerCanvas canvas) : base(canvas)
    {
    }

    internal override void Stop()
    {
        this.clickCount = 0;
        this.Canvas.Cursor = Cursors.IBeam;
    }

    internal override void OnMouseDown(Point location, MouseButtons buttons)
    {
        this.startPoint = location;
        this.lastPoint = location;
    }

    internal override void OnMouseMove(Point location, MouseButtons buttons)
    {
        if (buttons == MouseButtons.Left)
            this.endPoint = this.lastPoint = location;
    }
}

/*
 * Default canvas tool: presses and moves do nothing; on release a right button opens the context
 * menu at the pointer, a left button passes the point to the canvas link handling, and Stop
 * restores the default cursor.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

internal class MouseInteractionTool : InteractionTool
{
    internal MouseInteractionTool(ViewerCanvas canvas) : base(canvas)
    {
    }

    internal override void OnMouseDown(Point location, MouseButtons buttons)
    {
    }

    internal override void OnMouseMove(Point location, MouseButtons buttons)
    {
    }

    internal override void OnMouseUp(Point location, MouseButtons buttons)
    {
        if (buttons == MouseButtons.Right)
            this.Canvas.ShowContextMenu(location);
        else if (buttons == MouseButtons.Left)
            this.Canvas.HandleLinkClick(location);
    }

    internal override void Stop()
    {
        this.Canvas.Cursor = Cursors.Default;
    }
}

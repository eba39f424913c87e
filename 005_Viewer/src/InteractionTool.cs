/*
 * Base for mouse tools on a canvas: each subclass handles mouse down, move and up at a canvas
 * point with the pressed buttons, and can be stopped; the canvas is fixed at construction.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

abstract class InteractionTool
{
    private ViewerCanvas canvas;

    internal InteractionTool(ViewerCanvas canvas)
    {
        this.canvas = canvas;
    }

    internal abstract void Stop();
    internal abstract void OnMouseDown(Point location, MouseButtons buttons);
    internal abstract void OnMouseMove(Point location, MouseButtons buttons);
    internal abstract void OnMouseUp(Point location, MouseButtons buttons);

    protected ViewerCanvas Canvas
    {
        get { return canvas; }
    }
}

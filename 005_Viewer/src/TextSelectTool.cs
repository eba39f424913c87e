/*
 * Selects text with the left button: a press asks the canvas to begin a selection, left-button
 * moves update it from the press point, and the release sends the final span and ends it. Whether
 * a selection is active comes from the result of BeginSelection, so moves and the release do
 * nothing when the canvas declines. Stop resets the click count and sets the I-beam cursor.
 */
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

    private bool selecting;

    /// <summary>Left: ends the drag (TextSelected); right: the context menu with Copy.</summary>
    internal override void OnMouseUp(Point location, MouseButtons buttons)
    {
        if (buttons == MouseButtons.Right)
        {
            this.Canvas.ShowContextMenu(location);
            return;
        }
        // Ignores a left release when no selection was accepted, such as after a middle press.
        if (!this.selecting)
            return;
        this.selecting = false;
        this.endPoint = location;
        this.Canvas.UpdateSelection(this.startPoint, location);
        this.Canvas.EndSelection();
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
        if (buttons == MouseButtons.Left)
            this.selecting = this.Canvas.BeginSelection();
    }

    internal override void OnMouseMove(Point location, MouseButtons buttons)
    {
        if (buttons == MouseButtons.Left)
            this.endPoint = this.lastPoint = location;
        if (this.selecting && buttons == MouseButtons.Left)
            this.Canvas.UpdateSelection(this.startPoint, location);
    }
}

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
}

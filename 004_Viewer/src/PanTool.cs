/*
 * A mouse tool for the canvas that keeps two cursors, a start point and a current point, a box's
 * position and size, and a drag distance; its constructor only hands the host to the base class.
 */
using System.Windows.Forms;
using System.Drawing;

class PanTool : MouseTool
{
	private Cursor _MarqueeCursor;
	private Cursor _ZoomInCursor;
	private Point _CurrentPoint;
	private Point _StartedPoint;
	private int _BoxX;
	private int _BoxY;
	private int _BoxWidth;
	private int _BoxHeight;
	private int _intDistanceFromOriginalMouseDownPointToMouseMovePoint;

	internal PanTool(ViewerCanvas hostInstance)
		: base(hostInstance)
	{
	}
}

/*
 * A mouse tool that starts with the I-beam cursor and overrides MouseMove with an empty body; it
 * holds a double-click time, a move count, and the down, move and up points.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

class TextSelectTool : MouseTool
{
	private DateTime _DateDoubleClickMouseDownWasCalled;
	private short _intTimesMouseMoveCalled;
	private Point _ptOriginalMouseDownPoint;
	private Point _ptOriginalMouseMovePoint;
	private Point _ptMouseUpPoint;
	private Cursor _CurrentCursor;

	internal TextSelectTool(ViewerCanvas hostInstance)
		: base(hostInstance)
	{
		this._CurrentCursor = Cursors.IBeam;
	}

	internal override void MouseMove(Point pt, MouseButtons mb)
	{
	}
}

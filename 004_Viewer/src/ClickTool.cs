/*
 * A mouse tool whose press, release and move handlers have empty bodies, so while it is active no
 * pointer event changes any state.
 */
using System.Windows.Forms;
using System.Drawing;

internal class ClickTool : MouseTool
{

	internal ClickTool(ViewerCanvas hostInstance)
		: base(hostInstance)
	{

	}

	internal override void MouseDown(Point pt, MouseButtons mb)
	{
		//Do Nothing
	}
	internal override void MouseUp(Point pt, MouseButtons mb)
	{
		//Do Nothing
	}
	internal override void MouseMove(Point pt, MouseButtons mb)
	{
		//Do Nothing
	}

}

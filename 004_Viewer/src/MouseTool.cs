/*
 * Each of the base class's three mouse overrides is passed on to a same-named virtual method with
 * an empty body, so a subclass overrides only MouseDown, MouseUp or MouseMove. Stop does nothing.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>004's pointer tool over 005's InteractionTool: the canvas's mouse calls reach the virtual handlers.</summary>
internal class MouseTool : InteractionTool
{
	internal MouseTool(ViewerCanvas hostInstance)
		: base(hostInstance)
	{
	}

	internal virtual void MouseDown(Point pt, MouseButtons mb) { }
	internal virtual void MouseUp(Point pt, MouseButtons mb) { }
	internal virtual void MouseMove(Point pt, MouseButtons mb) { }
	internal override void Stop() { }
	internal override void OnMouseDown(Point location, MouseButtons buttons) { this.MouseDown(location, buttons); }
	internal override void OnMouseMove(Point location, MouseButtons buttons) { this.MouseMove(location, buttons); }
	internal override void OnMouseUp(Point location, MouseButtons buttons) { this.MouseUp(location, buttons); }
}

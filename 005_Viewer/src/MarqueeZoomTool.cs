/*
 * Zooms the canvas by mouse: a left press starts a drag, moves draw the marquee through the
 * canvas, and the release picks the zoom action. Stop clears the drag state and the marquee and
 * restores the cross cursor.
 */
using System.Drawing;




internal class MarqueeZoomTool : InteractionTool
{
	/// <summary>
	/// Sets both points to -1, the state the tool holds after construction and after each Stop.
	/// </summary>
	private void ResetPoints()
	{
		this.startPoint.X = -1;
		this.startPoint.Y = -1;
		this.endPoint.X = -1;
		this.endPoint.Y = -1;
	}

	private Point startPoint;

	private Point endPoint;

	private Point offsetPoint;

	private float horizontalScale;

	private float verticalScale;

	private Point scrollPosition;

	private PageLayout layout;

	private bool isDragging;

	internal MarqueeZoomTool(ViewerCanvas canvas) : base(canvas)
	{
		this.ResetPoints();
	}

	/// <summary>Marquee zoom: drag a rectangle to fill the view with it; a click zooms in a step, a right click out.</summary>
	internal override void Stop()
	{
		this.ResetPoints();
		this.isDragging = false;
		this.Canvas.SetMarquee(Point.Empty, Point.Empty);
		this.Canvas.Cursor = System.Windows.Forms.Cursors.Cross;
	}

	internal override void OnMouseDown(Point location, System.Windows.Forms.MouseButtons buttons)
	{
		this.startPoint = location;
		this.endPoint = location;
		// Only a left press starts a drag; with any other button, moves draw nothing and the
		// release cannot zoom in.
		this.isDragging = buttons == System.Windows.Forms.MouseButtons.Left;
	}

	internal override void OnMouseMove(Point location, System.Windows.Forms.MouseButtons buttons)
	{
		if (this.isDragging)
		{
			this.endPoint = location;
			this.Canvas.SetMarquee(this.startPoint, this.endPoint);
		}
	}

	internal override void OnMouseUp(Point location, System.Windows.Forms.MouseButtons buttons)
	{
		// Corners are normalized so a drag in any direction gives a positive size; start (10,20)
		// released at (5,30) gives width 5 and height 10, which is enough to zoom to it.
		Rectangle rectangle = Rectangle.FromLTRB(System.Math.Min(this.startPoint.X, location.X), System.Math.Min(this.startPoint.Y, location.Y),
			System.Math.Max(this.startPoint.X, location.X), System.Math.Max(this.startPoint.Y, location.Y));
		// Read before Stop, because Stop clears isDragging.
		bool dragged = this.isDragging;
		this.Stop();
		if (buttons == System.Windows.Forms.MouseButtons.Right)
			this.Canvas.StepZoom(-1);
		else if (dragged && rectangle.Width > 4 && rectangle.Height > 4)
			this.Canvas.ZoomToRectangle(rectangle);
		else if (dragged)
			this.Canvas.StepZoom(1);
	}
}

using System.Drawing;




internal class DragState : InteractionTool
{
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
}

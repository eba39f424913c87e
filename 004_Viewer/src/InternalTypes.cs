/// <summary>
/// Internal enums and structs shared by the viewer code: view open state, input source, tool
/// gesture stage, hit zones, scroll direction, alignment, zoom step and limit, plus integer point
/// and size pairs.
/// </summary>
internal enum ViewState
{
	Closed = 0,
	Opening = 1,
	Open = 2
}

internal enum InputKind
{
	None = 0,
	Keyboard = 1,
	Mouse = 2,
	Touch = 3,
	Pen = 4,
	Other = 5
}

internal enum ToolState
{
	Idle = 0,
	Hovering = 1,
	Pressing = 2,
	Dragging = 3,
	Releasing = 4,
	Selecting = 5,
	Finished = 6
}

internal enum HitZone
{
	Outside = 0,
	Top = 32,
	Right = 64,
	/// <summary>
	/// Bottom is 96, which equals Top plus Right, so these values can't be OR-combined as bit
	/// flags.
	/// </summary>
	Bottom = 96,
	Left = 112
}

internal delegate void BookmarkEventHandler(object sender, BookmarkEventArgs e);

internal struct PointPair
{
	public int X;
	public int Y;
}

internal enum ScrollDirection
{
	Backward = 0,
	Forward = 1
}

internal enum Alignment
{
	Left = 0,
	Center = 1,
	Right = 2
}

internal enum ZoomStep
{
	Small = 1,
	Medium = 2,
	Large = 3
}

internal enum ZoomLimit
{
	Min = 1,
	Default = 2,
	Max = 3
}

internal struct Size2D
{
	public int Width;
	public int Height;
}

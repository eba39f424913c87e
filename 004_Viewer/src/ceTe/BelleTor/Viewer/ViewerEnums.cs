/*
 * Public enums that configure and report on the viewer: action kinds, context state, cursor modes,
 * dialogs, match options, navigation panes, rotation, page layouts, search status, units and zoom
 * modes.
 */
namespace ceTe.BelleTor.Viewer
{
	public enum ActionType
	{
		UnSupported = 0,
		GoTo = 1,
		RemoteGoTo = 2,
		URI = 3,
		Launch = 4
	}

	public enum ContextType
	{
		General = 0,
		TextSelected = 1
	}

	public enum CursorMode
	{
		/// <summary>
		/// Numbering starts at 1 and None is 10, so an unassigned CursorMode field holds 0, which
		/// matches no named member.
		/// </summary>
		TextSelectionMode = 1,
		PanningMode = 2,
		MarqueeZoomMode = 3,
		None = 10
	}

	public enum DialogType
	{
		FileOpenDialog = 0,
		PrintDialog = 1
	}

	public enum MatchOptions
	{
		None = 0,
		CaseSensitive = 1,
		WholeWordOnly = 2,
		/// <summary>
		/// All is 3, the same value as CaseSensitive and WholeWordOnly combined bitwise.
		/// </summary>
		All = 3
	}

	public enum NavigationPane
	{
		None = 0,
		Bookmark = 1,
		PageThumbnail = 2
	}

	public enum Orientation
	{
		Normal = 0,
		RotatedClockwise90d = 1,
		Rotated180d = 2,
		RotatedCounterClockwise90d = 3
	}

	public enum PageDisplayMode
	{
		SinglePage = 0,
		SinglePageContinuous = 1,
		TwoUp = 2,
		TwoUpContinuous = 3,
		TwoUpWithCoverPage = 4,
		TwoUpContinuousWithCoverPage = 5
	}

	public enum SearchStatus
	{
		Completed = 0,
		Progressing = 1,
		Canceled = 2
	}

	public enum Units
	{
		Picas = 0,
		Centimeters = 1,
		Millimeters = 2,
		Inches = 3,
		PdfPoints = 4
	}

	public enum Zoom
	{
		FitPage = 0,
		FitWidth = 1,
		FitHeight = 2,
		ActualSize = 3,
		ZoomPercent = 4
	}
}

/*
 * Holds the viewer's display preferences: zoom mode and factor, page display mode, rotation,
 * cursor mode, visible navigation pane, background colour and an enabled flag. It also owns two
 * translucent brushes, one for selection and one for highlighting. RotateClockwise and
 * RotateCounterclockwise step rotation through 0 to 3 and wrap at both ends. The brushes are
 * created in the constructor. Dispose disposes them and sets them to null, so SelectionBrush and
 * HighlightBrush return null afterwards.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ceTe.BelleTor.Viewer;

/// <summary>
/// Container for the user's display preferences.
/// </summary>
internal class ViewerSettings : IDisposable
{
	private Zoom zoomMode;
	private float zoomFactor;
	private bool enabled;
	private int rotation;
	private int layoutValue;
	private int pageOffset;
	private float scaleValue;
	private PageDisplayMode displayMode;
	private Brush selectionBrush;
	private Brush highlightBrush;
	private CursorMode cursorMode;
	private bool flagValue;
	private NavigationPane visiblePane;
	private Color backgroundColor;

	/// <summary>
	/// A fixed value with no backing field; it cannot be changed.
	/// </summary>
	internal int SamplingType {
		get {return 2;}
	}

	/// <summary>
	/// Also fixed and not backed by a field.
	/// </summary>
	internal int ColorDepth {
		get {return 4;}
	}

	internal Zoom ZoomMode {
		get { return zoomMode; }
		set { zoomMode = value; }
	}

    /// <summary>
    /// Gets or sets the zoom factor, rounded to four decimal places.
    /// </summary>
    internal float ZoomFactor {
        get { return zoomFactor; }
        // The value widens to double, is rounded to four decimals with Math.Round's default
        // to-even rule on midpoints, then narrows back to float. For example, 1.23456 becomes
        // about 1.2346.
        set { zoomFactor = (float) Math.Round(value, 4); }
    }

    internal PageDisplayMode DisplayMode
    {
        get { return displayMode; }
        set { displayMode = value; }
    }

    internal bool Enabled {
		[return: MarshalAs(UnmanagedType.U1)]
		get { return enabled; }
		[param: MarshalAs(UnmanagedType.U1)]
		set { enabled = value; }
	}

	internal int Rotation {
		get { return rotation; }
		// Stores the value as given; only the rotate methods wrap it.
		set { rotation = value; }
	}

	internal CursorMode CurrentCursorMode {
		get { return cursorMode; }
		set { cursorMode = value; }
	}

	internal Brush SelectionBrush
    {
		get { return selectionBrush; }           
	}

	internal Brush HighlightBrush
    {
		get { return highlightBrush; }
	}

    internal NavigationPane VisiblePane
    {
        get { return visiblePane; }
        set { visiblePane = value; }
    }

    internal Color BackgroundColor
    {
        get { return backgroundColor; }
        set { backgroundColor = value; }
    }

    internal void RotateClockwise()
    {
        // Wraps 3 back to 0, so four calls return to the starting value; for example 2 becomes 3,
        // then 0.
        if (this.rotation == 3) {
            this.rotation = 0;
        } else {
            this.rotation = this.rotation + 1;
        }
    }

    internal void RotateCounterclockwise()
    {
        // Mirror of RotateClockwise: 0 wraps to 3, so 1 becomes 0, then 3.
        if (this.rotation == 0) {
            this.rotation = 3;
        } else {
            this.rotation = this.rotation - 1;
        }
    }

    internal ViewerSettings() {

        // initializations
        this.zoomMode = Zoom.FitWidth;
        // Assigned to the field directly, so the rounding in the ZoomFactor setter is not applied
        // here.
        this.zoomFactor = 0.01F;

        this.enabled = true;

        this.displayMode = PageDisplayMode.SinglePageContinuous;

        this.cursorMode = CursorMode.PanningMode;

        this.backgroundColor = Color.White;

        this.pageOffset = 0;

        // brushes
		this.selectionBrush = new SolidBrush(Color.FromArgb(90, 0, 110, 255));
		// The first FromArgb argument is alpha; 120 of 255 keeps the brush translucent so page
		// content shows through.
		this.highlightBrush = new SolidBrush(Color.FromArgb(120, 255, 255, 0));
	}

    private void ReleaseBrushes()
    {

        // Each brush is disposed and then set to null, so a second call skips it instead of
        // disposing it again.
        if (this.selectionBrush != null) {
            this.selectionBrush.Dispose();
            this.selectionBrush = null;
        }
        if (this.highlightBrush != null)
        {
            this.highlightBrush.Dispose();
            this.highlightBrush = null;
        }
    }

	/// <summary>
	/// Releases the resources used by the settings.
	/// </summary>
	/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged 
	/// resources.</param>
	protected virtual void ReleaseResources([MarshalAs(UnmanagedType.U1)] bool disposing) {

		// Only the brushes are released, and only when disposing is true; with false nothing is
		// freed.
		if (disposing) {
            ReleaseBrushes();
		}		
	}

	/// <summary>
	/// Releases all resources used by the settings.
	/// </summary>
	public void Dispose() 
	{		
		ReleaseResources(true);
        // Tells the garbage collector that finalization is not needed for this instance once its
        // resources are released.
        GC.SuppressFinalize(this);
    }
}

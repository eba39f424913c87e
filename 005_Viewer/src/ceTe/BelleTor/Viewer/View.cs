/*
 * Records a viewer position as a snapshot: start and current page, scroll positions and limits,
 * zoom value and mode, display mode and orientation. Equals holds when start page, display mode,
 * orientation and zoom mode match and start positions differ by at most 2 on each axis. In percent
 * mode the zoom value must match too. IsSameView applies the same test without the positions.
 * Clone makes a memberwise copy, and setters are internal so outside code can only read a
 * snapshot.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// Marked serializable, so the raw orientation integer and the other fields are all part of the
    /// serialized form.
    /// </summary>
    [Serializable]
    public class View
    {
        // Methods
        public override bool Equals(object obj)
        {
            View other = obj as View;
            if (other != null && ((this.startPageIndex == other.startPageIndex) && (this.pageDisplayMode == other.pageDisplayMode)) && (this.pageOrientation == other.pageOrientation))
            {
                if (this.zoomMode == other.zoomMode)
                {
                    double dx = this.pageStartXPosition - other.pageStartXPosition;
                    // Example: start X positions 100 and 101.5 differ by -1.5 and pass; 103
                    // against 100 differ by 3 and fail.
                    if (((dx >= -2) && (dx <= 2)) && ((this.pageStartYPosition - other.pageStartYPosition) >= -2))
                    {
                        double dy = this.pageStartYPosition - other.pageStartYPosition;
                        if ((dy <= 2) && (((this.zoomMode != Zoom.ZoomPercent) || (this.zoom == other.zoom))))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal View(int startPageIndex, int currentPageIndex, float pageStartXPosition, float pageStartYPosition, float zoom, PageDisplayMode pageDisplayMode, Zoom zoomMode, int pageOrientation, int maxScrollX, int maxScrollY, int currentScrollXPosition, int currentScrollYPosition)
        {
            this.startPageIndex = startPageIndex;
            this.currentPageIndex = currentPageIndex;
            this.pageStartXPosition = pageStartXPosition;
            this.pageStartYPosition = pageStartYPosition;
            this.zoom = zoom;
            this.pageDisplayMode = pageDisplayMode;
            this.zoomMode = zoomMode;
            this.pageOrientation = pageOrientation;
            this.maxScrollX = maxScrollX;
            this.maxScrollY = maxScrollY;
            this.currentScrollXPosition = currentScrollXPosition;
            this.currentScrollYPosition = currentScrollYPosition;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool IsSameView(View other)
        {
            if (((this.startPageIndex == other.startPageIndex) && (this.pageDisplayMode == other.pageDisplayMode)) && (this.pageOrientation == other.pageOrientation))
            {
                if (this.zoomMode == other.zoomMode)
                {
                    // Outside percent zoom mode the zoom value is ignored; start positions are
                    // never compared here.
                    if (this.zoomMode != Zoom.ZoomPercent)
                    {
                        return true;
                    }
                    return (this.zoom == other.zoom);
                }
            }
            return false;
        }

        internal View Clone()
        {
            // Shallow copy of every field.
            return (View) base.MemberwiseClone();
        }

        // Properties
        public int StartPageNumber
        {
            get
            {
                // Converts the zero-based index to a one-based page number.
                return (this.startPageIndex + 1);
            }
        }

        public int CurrentPageNumber
        {
            get
            {
                return (this.currentPageIndex + 1);
            }
        }

        public float ZoomPercent
        {
            get
            {
                return this.zoom;
            }
            internal set
            {
                this.zoom = value;
            }
        }

        public PageDisplayMode PageDisplayMode
        {
            get
            {
                return this.pageDisplayMode;
            }
            internal set
            {
                this.pageDisplayMode = value;
            }
        }

        public ceTe.BelleTor.Viewer.Zoom ZoomMode
        {
            get
            {
                return this.zoomMode;
            }
            internal set
            {
                this.zoomMode = value;
            }
        }

        public Orientation PageOrientation
        {
            get
            {
                // Values 0 to 3 map to the four orientations; any other value reads as Normal.
                switch (this.pageOrientation)
                {
                    case 0:
                        return Orientation.Normal;
                        
                    case 1:
                        return Orientation.RotatedClockwise90d;
                        
                    case 2:
                        return Orientation.Rotated180d;
                }
                if (this.pageOrientation == 3)
                {
                    return Orientation.RotatedCounterClockwise90d;
                }
                return Orientation.Normal;
            }
            internal set
            {
                // Stores the enum's integer value, which the getter reads back through the 0-to-3
                // mapping.
                this.pageOrientation = (int) value;
            }
        }

        /// <summary>
        /// Misspelled obsolete name; returns the same field as CurrentScrollXPosition.
        /// </summary>
        [Obsolete("This property is obsolete. Use 'CurrentScrollXPosition' instead."), EditorBrowsable(EditorBrowsableState.Never)]
        public int CurrentScrollXPostion
        {
            get
            {
                return this.currentScrollXPosition;
            }
        }

        [Obsolete("This property is obsolete. Use 'CurrentScrollYPosition' instead."), EditorBrowsable(EditorBrowsableState.Never)]
        public int CurrentScrollYPostion
        {
            get
            {
                return this.currentScrollYPosition;
            }
        }

        public int CurrentScrollXPosition
        {
            get
            {
                return this.currentScrollXPosition;
            }
        }

        public int CurrentScrollYPosition
        {
            get
            {
                return this.currentScrollYPosition;
            }
        }

        public int MaxScrollX
        {
            get
            {
                return this.maxScrollX;
            }
        }

        public int MaxScrollY
        {
            get
            {
                return this.maxScrollY;
            }
        }

        internal float StartXPosition
        {
            get
            {
                return this.pageStartXPosition;
            }
            set
            {
                this.pageStartXPosition = value;
            }
        }

        // Fields
        private int startPageIndex;
        private int currentPageIndex;
        private float pageStartXPosition;
        private float pageStartYPosition;
        private int maxScrollX;
        private int maxScrollY;
        private int currentScrollXPosition;
        private int currentScrollYPosition;
        private float zoom;
        private PageDisplayMode pageDisplayMode;
        private Zoom zoomMode;
        private int pageOrientation;
    }
}

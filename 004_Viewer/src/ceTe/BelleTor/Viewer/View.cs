/*
 * Holds one snapshot of a document viewer's display state: start and current page, page start
 * position, zoom percentage and zoom mode, page display mode, orientation, and scroll limits and
 * positions. Callers outside the assembly can only read it, while internal setters and Clone let
 * the assembly copy a view and adjust it. Equals and HasSameState compare start page, display
 * mode, orientation and zoom mode; Equals also compares page start positions within 2 units.
 * Neither method looks at the current page or the scroll values, so views that differ only in
 * those count as the same.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ceTe.BelleTor.Viewer {
    [Serializable] public class View {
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
        /// <summary>
        /// Orientation is kept as an integer code from 0 to 3, which PageOrientation maps to the
        /// Orientation values.
        /// </summary>
        private int pageOrientation;
        [return: MarshalAs(UnmanagedType.U1)] public override bool Equals(object obj) {
            View other = obj as View;
            if (other == null) {
                return false;
            }
            // The current page, max scroll and scroll positions are left out, so two views
            // differing only there compare equal.
            if (startPageIndex == other.startPageIndex && pageDisplayMode == other.pageDisplayMode && pageOrientation == other.pageOrientation) {
                double yDifference, xDifference;
                if (zoomMode == other.zoomMode) {
                    // Page start positions match within 2 units either way: 100.0 against 101.5
                    // gives -1.5, which is inside [-2, 2], while 100.0 against 102.5 gives -2.5
                    // and fails.
                    xDifference = (double)pageStartXPosition - (double)other.pageStartXPosition;
                    if (xDifference >= -2d && xDifference <= 2d) {
                        yDifference = (double)pageStartYPosition - (double)other.pageStartYPosition;
                        if (yDifference >= -2d && yDifference <= 2d) {
                            // The stored zoom percentage is compared only in ZoomPercent mode, so
                            // under any other zoom mode different percentages still match.
                            if (zoomMode == Zoom.ZoomPercent) {
                                if (zoom == other.zoom) {
                                    return true;
                                }
                                return false;
                            }
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// The stored index is zero-based and the exposed number one-based: index 0 reads as page
        /// 1.
        /// </summary>
        public int StartPageNumber {
            get {
                return startPageIndex + 1;
            }
        }
        public int CurrentPageNumber {
            get {
                return currentPageIndex + 1;
            }
        }
        public float ZoomPercent {
            get {
                return zoom;
            }
            internal set {
                zoom = value;
            }
        }
        public PageDisplayMode PageDisplayMode {
            get {
                return pageDisplayMode;
            }
            internal set {
                pageDisplayMode = value;
            }
        }
        public Zoom ZoomMode {
            get {
                return zoomMode;
            }
            internal set {
                zoomMode = value;
            }
        }
        public Orientation PageOrientation {
            get {
                // Any code outside 0 to 3, such as one passed to the constructor, reads as Normal
                // instead of failing.
                switch (pageOrientation) {
                case 0:
                    return Orientation.Normal;
                case 1:
                    return Orientation.RotatedClockwise90d;
                case 2:
                    return Orientation.Rotated180d;
                case 3:
                    return Orientation.RotatedCounterClockwise90d;
                default:
                    return Orientation.Normal;
                }
            }
            // Stores the enum's underlying integer, which the getter reads back through the 0 to 3
            // table above.
            internal set {
                pageOrientation = (int)value;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)] [Obsolete("This property is obsolete. Use 'CurrentScrollXPosition' instead.")] public int CurrentScrollXPostion {
            get {
                return currentScrollXPosition;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)] [Obsolete("This property is obsolete. Use 'CurrentScrollYPosition' instead.")] public int CurrentScrollYPostion {
            get {
                return currentScrollYPosition;
            }
        }
        public int CurrentScrollXPosition {
            get {
                return currentScrollXPosition;
            }
        }
        public int CurrentScrollYPosition {
            get {
                return currentScrollYPosition;
            }
        }
        public int MaxScrollX {
            get {
                return maxScrollX;
            }
        }
        public int MaxScrollY {
            get {
                return maxScrollY;
            }
        }
        internal float PageStartXPosition {
            get {
                return pageStartXPosition;
            }
            set {
                pageStartXPosition = value;
            }
        }
        /// <summary>
        /// startPage and currentPage are zero-based indexes, and orientation is the integer code
        /// the PageOrientation getter decodes.
        /// </summary>
        internal View(int startPage, int currentPage, float startX, float startY, float zoomPercent, PageDisplayMode displayMode, Zoom zoomType, int orientation, int maxX, int maxY, int scrollX, int scrollY) {
            startPageIndex = startPage;
            currentPageIndex = currentPage;
            pageStartXPosition = startX;
            pageStartYPosition = startY;
            zoom = zoomPercent;
            pageDisplayMode = displayMode;
            zoomMode = zoomType;
            pageOrientation = orientation;
            maxScrollX = maxX;
            maxScrollY = maxY;
            currentScrollXPosition = scrollX;
            currentScrollYPosition = scrollY;
        }
        /// <summary>
        /// Like Equals without the page start position check. It does not test other for null, so a
        /// null argument throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)] internal bool HasSameState(View other) {
            if (startPageIndex == other.startPageIndex && pageDisplayMode == other.pageDisplayMode && pageOrientation == other.pageOrientation) {
                if (zoomMode == other.zoomMode) {
                    if (zoomMode == Zoom.ZoomPercent) {
                        if (zoom == other.zoom) {
                            return true;
                        }
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// MemberwiseClone gives a shallow field-by-field copy, so changing the clone through the
        /// internal setters leaves this view unchanged.
        /// </summary>
        internal View Clone() {
            return (View)MemberwiseClone();
        }
    }
}

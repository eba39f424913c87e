using System;

namespace ceTe.BelleTor.Viewer {
    /// <summary>
    /// Provides data for the DocumentDisplaying event.
    /// </summary>
    public class DocumentDisplayingEventArgs : EventArgs {
        private PdfDocument document;
        private bool cancel;
        private int? initialPage;
        private PageDisplayMode? initialPageMode;
        private Zoom? initialZoomMode;
        private float? initialZoomPercent;
        private Orientation? initialOrientation;
        private NavigationPane? initialNavigationPane;
        private bool focusDocument;

        /// <summary>
        /// Gets the PdfDocument to be displayed by the PdfViewer.
        /// </summary>
        public PdfDocument Document {
            get {
                return document;
            }
        }

        /// <summary>
        /// Gets or sets a Boolean indicating whether to terminate the display action.
        /// </summary>
        public bool Cancel {
            get {
                return cancel;
            }
            set {
                cancel = value;
            }
        }

        /// <summary>
        /// Gets or sets the page to be initially displayed.
        /// </summary>
        public int? InitialPage {
            get {
                return initialPage;
            }
            set {
                if (value.HasValue && value.Value < 1) throw new PdfViewerException("Value should be a positive integer.");
                initialPage = value;
            }
        }

        /// <summary>
        /// Gets or sets the page layout model to be initially used for displaying pages.
        /// </summary>
        public PageDisplayMode? InitialPageMode {
            get {
                return initialPageMode;
            }
            set {
                initialPageMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the zoom mode to be initially used for displaying pages.
        /// </summary>
        public Zoom? InitialZoomMode {
            get {
                return initialZoomMode;
            }
            set {
                initialZoomMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the zoom level in percentage to be initially used for displaying pages.
        /// </summary>
        public float? InitialZoomPercent {
            get {
                return initialZoomPercent;
            }
            set {
                if (value.HasValue) {
                    if (value.Value < 1) throw new PdfViewerException("Cannot zoom below 1%");
                    if (value.Value > 6400) throw new PdfViewerException("Cannot zoom above 6400%");
                }
                initialZoomPercent = value;
            }
        }

        /// <summary>
        /// Gets or sets the orientation to be initially used for displaying pages.
        /// </summary>
        public Orientation? InitialOrientation {
            get {
                return initialOrientation;
            }
            set {
                initialOrientation = value;
            }
        }
        /// <summary>
        /// Gets or sets the navigation pane to be initially visible.
        /// </summary>
        public NavigationPane? InitialVisibleNavigationPane {
            get {
                return initialNavigationPane;
            }
            set {
                initialNavigationPane = value;
            }
        }
        
        /// <summary>
        /// Gets or sets a Boolean indicating whether the pdf viewer will focus on the document panel. Default value is true.
        /// </summary>
        public bool FocusDocument {
            get {
                return focusDocument;
            }
            set {
                focusDocument = value;
            }
        }

        internal DocumentDisplayingEventArgs(PdfDocument document) {
            this.document = document;
            this.focusDocument = true;
            this.cancel = false;
        }
    }
}

using System;

namespace ceTe.BelleTor.Viewer {
    /// <summary>
    /// Provides data for the FileOpenDialogShowing event.
    /// </summary>
    public class FileOpenDialogShowingEventArgs : EventArgs {
        private PdfDocument document;
        private string dir;
        private bool cancel;

        /// <summary>
        /// Gets or sets a Boolean indicating whether to terminate the file open action.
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
        /// Gets or sets the initial directory of the file open dialog for PDF files.
        /// </summary>
        public string InitialDirectory {
            get {
                return dir;
            }
            set {
                dir = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the PdfDocument.
        /// </summary>
        public PdfDocument PdfDocument {
            get {
                return document;
            }
            set {
                document = value;
            }
        }

        internal FileOpenDialogShowingEventArgs() {
        }
    }
}

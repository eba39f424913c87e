using System;

namespace ceTe.BelleTor.Viewer {
    /// <summary>
    /// Provides data for the FileOpenFailed event.
    /// </summary>
    public class FileOpenFailedEventArgs : EventArgs {
        Exception exception;
        bool showFileOpenFailedDialog;

        /// <summary>
        /// Gets the exception which occurred.
        /// </summary>
        public Exception Exception {
            get {
                return exception;
            }
        }

        /// <summary>
        /// Gets or sets a Boolean indicating whether to show the system dialog indicating that the file open action failed.
        /// </summary>
        public bool ShowFileOpenFailedDialog {
            get {
                return showFileOpenFailedDialog;
            }
            set {
                showFileOpenFailedDialog = value;
            }
        }

        internal FileOpenFailedEventArgs(Exception exception, bool showFileOpenFailedDialog) {
            this.exception = exception;
            this.showFileOpenFailedDialog = showFileOpenFailedDialog;
        }
    }
}

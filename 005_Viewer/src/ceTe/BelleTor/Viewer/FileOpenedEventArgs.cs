using System;

namespace ceTe.BelleTor.Viewer {
    /// <summary>
    /// Provides data for the FileOpened event.
    /// </summary>
    public class FileOpenedEventArgs : EventArgs {
        PdfDocument document;

        /// <summary>
        /// Gets the PdfDocument.
        /// </summary>
        public PdfDocument PdfDocument {
            get {
                return document;
            }
        }

        internal FileOpenedEventArgs(PdfDocument document) {
            this.document = document;
        }
    }
}

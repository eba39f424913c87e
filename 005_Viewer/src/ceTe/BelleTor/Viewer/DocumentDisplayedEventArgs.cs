using System;

namespace ceTe.BelleTor.Viewer {
    /// <summary>
    /// Provides data for the DocumentDisplayed event.
    /// </summary>
    public class DocumentDisplayedEventArgs : EventArgs {
        private PdfDocument document;

        /// <summary>
        /// Gets the PdfDocument to be displayed by the PdfViewer.
        /// </summary>
        public PdfDocument Document {
            get {
                return document;
            }
        }

        internal DocumentDisplayedEventArgs(PdfDocument document) {
            this.document = document;
        }
    }
}

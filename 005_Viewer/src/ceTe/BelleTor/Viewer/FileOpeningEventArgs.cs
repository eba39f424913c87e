using System;

namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// Provides data for the FileOpening event.
    /// </summary>
    public class FileOpeningEventArgs : EventArgs
    {
        private string filePath;
        private bool cancel;
        private PdfDocument pdfDocument;

        /// <summary>
        /// Determines whether the file opening event is canceled.
        /// </summary>
        public bool Cancel { get { return cancel; } set { cancel = value; } }

        /// <summary>
        /// Gets or sets the file path of the pdf to open.
        /// </summary>
        public string FilePath { get { return filePath; } set { filePath = value; } }

        /// <summary>
        /// Gets or sets the PdfDocument being opened.
        /// </summary>
        public PdfDocument PdfDocument { get { return pdfDocument; } set { pdfDocument = value; } }

        internal FileOpeningEventArgs(string filePath) { this.filePath = filePath; }
    }
}

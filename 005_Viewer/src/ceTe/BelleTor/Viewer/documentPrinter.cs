/*
 * Event data for document printing. One class carries the printed document; the other carries a
 * document and a page index, and its handler may set a flag to cancel that page.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace ceTe.BelleTor.Viewer
{
    public class DocumentPrintedEventArgs : System.EventArgs
    {
        private PdfDocument document;

        public PdfDocument Document
        {
            get { return document; }
        }

        internal DocumentPrintedEventArgs(PdfDocument value)
        {
            this.document = value;
        }
    }

    public class PagePrintingEventArgs : System.EventArgs
    {
        private PdfDocument document;
        private int pageIndex;
        private bool cancelPage;

        public PdfDocument Document
        {
            get { return document; }
        }

        //Get Actual Zero-based Page Number to one-based
        public int PageNumber
        {
            get { return pageIndex + 1; }
        }
        public bool CancelPrintingPage
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return cancelPage; }
            // This is the only settable member. It starts false, and the code that raises the
            // event can read back what a handler chose.
            [param: MarshalAs(UnmanagedType.U1)]
            set { cancelPage = value; }
        }

        /// <summary>
        /// value is the zero-based page index, which PageNumber reports one-based; index 0 becomes
        /// page 1.
        /// </summary>
        internal PagePrintingEventArgs(PdfDocument input, int value)
        {
            this.document = input;
            this.pageIndex = value;
        }
    }
}

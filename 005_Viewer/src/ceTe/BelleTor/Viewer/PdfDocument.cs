using ceTe.BelleTor.Viewer;
using System;
using System.Runtime.InteropServices;

namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// Represents a PDF document.
    /// </summary>
    public partial class PdfDocument
        : IDisposable
    {
        
		private unsafe void* documentHandle;

		private unsafe byte* buffer;
		private uint printMask;

		private uint modifyMask;
		private int[] pageIndexMap;

		private int[] pageNumberMap;

		private bool flagged;
		private bool enabled;
		private int state1;

		private int state2;

		private int state3;

		private int state4;

		private int setting1;
		private int setting2;

		private int setting3;

		private int setting4;

		private int setting5;

		private int setting6;
		private int state5;
		private int state6;
		private int state7;
		private int state8;
		private int pageCount;
		private static float defaultScale;		
		private BookmarkList bookmarks;		
		private Permission permissions;		
		private string text1;		
		private string text2;		
		private string text3;		
		private string text4;
		private string text5;
		private string text6;
		private bool printDenied;
		private bool modifyDenied;
		private unsafe void* nativeContext;		
		private int? initialPage;		
		private PageDisplayMode? pageMode;		
		private NavigationPane? visibleNavigationPane;		
		private Zoom? zoomMode;

        private static bool initialized;
        private DocumentBuffer fileBuffer;
        private CoordinateCallback coordinateCallback;
        private NativeWriteCallback writeCallback;

        /// <summary>
		/// Gets the page with the specified page number.
		/// </summary>
		/// <param name="pageNumber">The one-based page number.</param>
		public unsafe PdfPage GetPage(int pageNumber)
		{
			PdfPage page;
			void* pagePointer;
			int pg = pageNumber - 1;

			if (pg >= 0 & pg < this.pageCount)
			{
				pagePointer = (void*)Backend.LoadPage(documentHandle, pg);
				page = new PdfPage();
				page.Height = (float) Backend.GetPageHeight(pagePointer);
				page.Width = (float) Backend.GetPageWidth(pagePointer);
				Backend.ClosePage(pagePointer);
				return page;
			}
			else
			{
				throw new PdfViewerException("Invalid page number.");
			}
		}

		/// <summary>
		/// Gets the document-level bookmarks of the document.
		/// </summary>
		public unsafe BookmarkList Bookmarks
		{
			get
			{
				void* firstChild;

				if (bookmarks == null)
				{
					bookmarks = new BookmarkList();
					firstChild = (void*)Backend.GetFirstChildBookmark(documentHandle, 0);
					if (firstChild != null)
					{
                        PopulateBookmarks(bookmarks, firstChild);
					}
				}
				return bookmarks;
			}
		}

		/// <summary>
		/// Gets the number of pages in the document.
		/// </summary>
		public int PageCount
		{
			get
			{
				return pageCount;
			}
		}

		/// <summary>
		/// Gets the page on which to display the document when it opens or null if no initial page was 
		/// specified.
		/// </summary>
		public int? InitialPage
		{
			get
			{
				return initialPage;
			}
		}

		/// <summary>
		/// Gets the page mode for how the document should be displayed or null if 
		/// no page mode was specified.
		/// </summary>
		public PageDisplayMode? PageMode
		{
			get
			{
				return pageMode;
			}
		}

		/// <summary>
		/// Gets the navigation pane that should be displayed or null if no navigation 
		/// pane was specified.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <see cref="VisibleNavigationPane"/> value is based on a combination of settings.
		/// </para>
		/// <para>
		/// In a PDF document, a combination of the 
		/// <see cref="PageDisplayMode"/> and <see cref="PageLayout"/>
		/// with <see cref="PdfViewerPreferences"/> values may cause the navigation panel
		/// to automatically appear.  <see cref="VisibleNavigationPane"/> indicates which
		/// navigation panel is visible at the document's opening, if any.
		/// </para>
		/// </remarks>
		public NavigationPane? VisibleNavigationPane
		{
			get
			{
				return visibleNavigationPane;
			}
		}

		/// <summary>
		/// Gets the default zoom percentage for the document when it is opened or null
		/// if no default zoom percentage was specified.
		/// </summary>
		public Zoom? ZoomMode
		{
			get
			{
				return zoomMode;
			}
		}

		/// <summary>
		/// Gets the document permissions.
		/// </summary>
		public Permission Permissions
		{
			get
			{
				return permissions;
			}
		}

		private void Release() {
			ReleaseNative();
		}

		private unsafe void ReleaseNative() {
			if (documentHandle != null) {
				Backend.Finalize(nativeContext);
				Backend.ClosePDFDocument(documentHandle);
				documentHandle = null;
			}
			byte* pc = buffer;
            if (pc != null) {
                Backend.UnBuffer(pc);
                buffer = null;
            }
        }

		/// <summary>
		/// Returns the pointer to the C struct PdfDoc.
		/// </summary>
		internal unsafe void* DocumentHandle {
			get { return documentHandle;}
		}

		/// <summary>
		/// Returns the pointer to the first child BookmarkObject.
		/// </summary>
		internal unsafe void* FirstBookmarkHandle {
			get { return Backend.GetFirstChildBookmark(documentHandle, 0);}
		}

		internal int[] PageIndexMap {
			get { return pageIndexMap;}
		}

		internal int[] PageNumberMap {
			get { return pageNumberMap;}
		}

		internal bool IsFlagged {
			[return: MarshalAs(UnmanagedType.U1)]
			get {return flagged;}
		}

		internal bool IsEnabled {
			[return: MarshalAs(UnmanagedType.U1)]
			get {return enabled;}
			[param: MarshalAs(UnmanagedType.U1)]
			set {enabled = value; }
		}

		internal int Setting1 {
			get { return setting1; }
		}

		internal int Setting2 {
			get { return setting2; }
		}

		internal int Setting3 {
			get { return setting3; }
		}

		internal int Setting4 {
			get { return setting4; }
		}

		internal int Setting5 {
			get { return setting5; }
		}

		internal int Setting6 {
			get { return setting6; }
		}

		/// <summary>
		/// Maps an error code returned from the backend to an exception with an appropriate message.
		/// </summary>
		/// <param name="rc">An error code returned from backend code.</param>
		/// <returns>An exception with an appropriate message.</returns>
		private Exception TrapError(int rc) {
			Exception except = null;

			switch (rc) { 
				case 1:
					except = new DocumentLoadException("There was an unknown error and the document could not be loaded.");
					break;
				case 2:
					except = new DocumentLoadException("The file could not be opened as it is either not a supported file type or because the file has been damaged");
					break;
				case 3:
					except = new DocumentLoadException("The file could not be opened as it is either not a supported file type or because the file has been damaged.");
					break;
				case 4:
					except = new InvalidPasswordException("The password was not specified or is incorrect.Please make sure that Caps Lock is not on by mistake and try again.");
					break;
				case 5:
					except = new DocumentLoadException("The file uses an unsupported security scheme and cannot be opened.");
					break;
				default:
					except = new DocumentLoadException("Document could not be loaded (" + rc + ").");
					break;			
			}		
			return except;
		}

        /// <summary>
        /// Builds the document permissions from the permission flags of the document.
        /// </summary>
        private unsafe void MakePermissionObj()
        {
            uint target;
            int value;
            bool modify, print;

            value = Backend.GetPermissions(documentHandle);
            target = printMask;
            if ((target & value) != target)
                printDenied = true;
            target = modifyMask;
            if ((target & value) != target)
                modifyDenied = true;
            modify = (modifyDenied == false);
            print = (printDenied == false);
            permissions = new Permission(print, modify);
        }

        /// <summary>
        /// Gets the page number for the page, or -1 if it cannot be resolved.
        /// </summary>
        /// <param name="pagePointer">Pointer to the page.</param>
        private unsafe int GetPageIndex(void* pagePointer) {

            void* page;
            void* previous;

            previous = Backend.GetBookmarkAction(pagePointer);
            if (previous != null) {
                if (Backend.GetActionType(previous) != 1)
                    return -1;
                page = Backend.GetActionDest(documentHandle, previous);
            } else {
                page = Backend.GetBookmarkDest(documentHandle, pagePointer);
            }
            if (page != null)
                return Backend.GetPageNum(documentHandle, page);
            return -1;
        }

		/// <summary>
		/// Releases the unmanaged resources used by the PdfDocument instance.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged 
		/// resources.</param>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {

			if (disposing) {
				ReleaseNative();
			} else {		
				ReleaseNative();  
			}		
		}

		/// <summary>
		/// Releases all unmanaged resources used by the PdfDocument instance.
		/// </summary>
		public void Dispose() 
		{		
			Dispose(true);
            GC.SuppressFinalize(this);
		}
	}
}

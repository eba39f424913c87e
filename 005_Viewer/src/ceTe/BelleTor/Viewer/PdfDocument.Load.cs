/*
 * Opens a PDF through the native engine and sets up the state the viewer needs. The constructor
 * reads the file into a native buffer, opens it with the optional password and checks the page
 * count. It then builds the page maps, the permissions and the navigation pane, and scans the raw
 * bytes for a layout hint; enabled is set only after every step succeeds. PopulateBookmarks turns
 * the engine's outline into a Bookmark tree.
 */
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace ceTe.BelleTor.Viewer
{
    public partial class PdfDocument
    {
        private string filePath;

        /// <summary>
        /// Opens a PDF file. Throws InvalidPasswordException when the password is missing or wrong,
        /// DocumentLoadException when the file cannot be read.
        /// </summary>
        public PdfDocument(string filePath) : this(filePath, null)
        {
        }

        public unsafe PdfDocument(string filePath, string password)
        {
            // A missing file is reported as DocumentLoadException before any reading starts.
            if (!System.IO.File.Exists(filePath))
                throw new DocumentLoadException("The file " + filePath + " could not be found.");
            this.filePath = filePath;
            fileBuffer = new DocumentBuffer(filePath);
            buffer = fileBuffer.Data;
            int rc;
            // On failure the handle is null and rc carries the engine's code, which TrapError
            // turns into the exception.
            documentHandle = Backend.OpenPDFDocument(buffer, fileBuffer.Length, password, out rc);
            if (documentHandle == null)
            {
                // No document is open yet, so only the buffer is released before throwing.
                Backend.UnBuffer(buffer);
                buffer = null;
                throw TrapError(rc);
            }
            // This is set before the page-count check, so ReleaseNative on that failure path runs
            // with the document already opened.
            initialized = true;
            pageCount = Backend.GetPageCount(documentHandle);
            if (pageCount <= 0)
            {
                ReleaseNative();
                throw TrapError(3);
            }
            pageIndexMap = new int[pageCount];
            pageNumberMap = new int[pageCount];
            // The maps start as identity: with 3 pages, pageIndexMap is {0,1,2} and pageNumberMap
            // is {1,2,3}.
            for (int i = 0; i < pageCount; i++)
            {
                pageIndexMap[i] = i;
                pageNumberMap[i] = i + 1;
            }
            printMask = 4;
            modifyMask = 8;
            MakePermissionObj();
            // Engine values other than 0, 1 and 2 leave visibleNavigationPane as it was.
            switch (Backend.GetPageMode(documentHandle))
            {
                case 1: visibleNavigationPane = NavigationPane.Bookmark; break;
                case 2: visibleNavigationPane = NavigationPane.PageThumbnail; break;
                case 0: visibleNavigationPane = NavigationPane.None; break;
            }
            // The file is read a second time because the layout hint comes from the raw bytes.
            ReadCatalogHints(System.IO.File.ReadAllBytes(filePath));
            enabled = true;
        }

        /// <summary>The path the document was opened from.</summary>
        public string FilePath
        {
            get { return filePath; }
        }

        /// <summary>The /PageLayout of an uncompressed catalog (the engine does not report it).</summary>
        private void ReadCatalogHints(byte[] bytes)
        {
            string text = Encoding.ASCII.GetString(bytes);
            // Only the first match counts; for example, "/PageLayout /TwoColumnLeft" gives
            // TwoUpContinuous.
            Match match = Regex.Match(text, @"/PageLayout\s*/(\w+)");
            if (!match.Success)
                return;
            // An unlisted name leaves pageMode unchanged.
            switch (match.Groups[1].Value)
            {
                case "SinglePage": pageMode = PageDisplayMode.SinglePage; break;
                case "OneColumn": pageMode = PageDisplayMode.SinglePageContinuous; break;
                case "TwoPageLeft": pageMode = PageDisplayMode.TwoUp; break;
                case "TwoColumnLeft": pageMode = PageDisplayMode.TwoUpContinuous; break;
                case "TwoPageRight": pageMode = PageDisplayMode.TwoUpWithCoverPage; break;
                case "TwoColumnRight": pageMode = PageDisplayMode.TwoUpContinuousWithCoverPage; break;
            }
        }

        /// <summary>Page size in points by zero-based index, without loading the page.</summary>
        internal unsafe SizeF GetPageSize(int index)
        {
            return Backend.GetPageSize(documentHandle, index);
        }

        /// <summary>
        /// Fills list depth-first: each entry's children are added before the loop moves to its
        /// next sibling, and a null start adds nothing.
        /// </summary>
        private unsafe void PopulateBookmarks(BookmarkList list, void* bookmark)
        {
            while (bookmark != null)
            {
                Bookmark item = new Bookmark();
                item.Handle = bookmark;
                // The first call, with no buffer, gives the size that is then allocated and filled
                // by the second call.
                uint len = NativeHelpers.GetBookmarkTitle(bookmark, null, 0);
                void* title = NativeHelpers.malloca(len);
                NativeHelpers.GetBookmarkTitle(bookmark, title, len);
                // A length of 0 or 1 gives an empty title; otherwise the buffer is read as a
                // null-terminated char string.
                item.Title = len > 1 ? new string((char*)title) : "";
                NativeHelpers.freea(title);
                // The zero-based index becomes one-based, so -1 turns into 0, the no-page value.
                item.PageNumber = GetPageIndex(bookmark) + 1;
                list.Add(item);
                void* child = Backend.GetFirstChildBookmark(documentHandle, bookmark);
                if (child != null)
                    PopulateBookmarks(item.ChildBookmarks, child);
                bookmark = Backend.GetNextBookmark(documentHandle, bookmark);
            }
        }
    }
}

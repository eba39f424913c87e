/*
 * Holds one page's visible region in a PdfViewer as a zero-based page index plus two independent
 * sets of edges, one in points and one in pixels. Code in this assembly fills it through the
 * internal setters and _Deleted, while outside callers can only read it. The copy constructor
 * gives a separate instance holding the same nine values.
 */
namespace ceTe.BelleTor.Viewer {
    /// <summary>
    /// PdfViewer コントロール上に現在表示されているページの一部分を示します。
    /// </summary>
    public class PageVisibleArea {
        /// <summary>
        /// Zero-based index; PageNumber reports it plus one, so index 4 reads as page 5.
        /// </summary>
        int pageIndex;
        float pointLeft;
        float pointTop;
        float pointRight;
        float pointBottom;
        float pixelLeft;
        float pixelTop;
        float pixelBottom;
        float pixelRight;
        
        /// <summary>
        /// ページ番号を取得します。
        /// </summary>
        public int PageNumber {
            get {
                return pageIndex + 1;
            }
        }

        /// <summary>
        /// 表示領域の左上のページの境界線から左端までの距離（ポイント）を取得します。
        /// </summary>
        public float Left {
            get {
                return pointLeft;
            }
            // Setters are internal, so only code in this assembly places the edges; nothing here
            // checks that Left stays below Right or Top below Bottom.
            internal set {
                pointLeft = value;
            }
        }

        /// <summary>
        /// 表示領域の左上のページの境界線から上端までの距離（ポイント）を取得します。
        /// </summary>
        public float Top {
            get {
                return pointTop;
            }
            internal set {
                pointTop = value;
            }
        }

        /// <summary>
        /// 表示領域の左上のページの境界線から右端までの距離（ポイント）を取得します。
        /// </summary>
        public float Right {
            get {
                return pointRight;
            }
            internal set {
                pointRight = value;
            }
        }

        /// <summary>
        /// 表示領域の左上のページの境界線から下端までの距離（ポイント）を取得します。
        /// </summary>
        public float Bottom {
            get {
                return pointBottom;
            }
            internal set {
                pointBottom = value;
            }
        }

        /// <summary>
        /// PdfViewer コントロールの左上から水平方向の重複領域までの距離（ピクセル）を取得します。
        /// </summary>
        public float PixelLeft {
            // Pixel edges are not derived from the point edges here, so whoever fills the object
            // must set both sets to keep them consistent.
            get {
                return pixelLeft;
            }
            internal set {
                pixelLeft = value;
            }
        }

        /// <summary>
        /// PdfViewer コントロールの左上から垂直方向の重複領域までの距離（ピクセル）を取得します。
        /// </summary>
        public float PixelTop {
            get {
                return pixelTop;
            }
            internal set {
                pixelTop = value;
            }
        }

        /// <summary>
        /// PdfViewer コントロールの左上から垂直方向の重複領域の下端までの距離（ピクセル）を取得します。
        /// </summary>
        public float PixelBottom {
            get {
                return pixelBottom;
            }
            internal set {
                pixelBottom = value;
            }
        }

        /// <summary>
        /// PdfViewer コントロールの左上から水平方向の重複領域の右端までの距離（ピクセル）を取得します。
        /// </summary>
        public float PixelRight {
            get {
                return pixelRight;
            }
            internal set {
                pixelRight = value;
            }
        }

        /// <summary>
        /// Copies every field, including the page index; all are value types, so the new instance
        /// shares no state with copy.
        /// </summary>
        internal PageVisibleArea(PageVisibleArea copy) {
            pageIndex = copy.pageIndex;
            pointLeft = copy.pointLeft;
            pointTop = copy.pointTop;
            pointRight = copy.pointRight;
            pointBottom = copy.pointBottom;
            pixelLeft = copy.pixelLeft;
            pixelTop = copy.pixelTop;
            pixelRight = copy.pixelRight;
            pixelBottom = copy.pixelBottom;
        }

        /// <summary>
        /// Every field starts at zero, so a fresh instance reports page 1 with all edges at 0 until
        /// set.
        /// </summary>
        internal PageVisibleArea() {
        }
        
        /// <summary>
        /// Raw access to the index behind PageNumber; setting it to 2 makes PageNumber return 3.
        /// </summary>
        internal int _Deleted {
            get {
                return pageIndex;
            }
            set {
                pageIndex = value;
            }
        }
    }
}

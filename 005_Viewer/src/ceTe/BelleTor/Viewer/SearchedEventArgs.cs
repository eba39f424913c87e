/*
 * Result data for a search: the hit count, the status, the one-based page number and the position
 * of the current hit, and the term and options. Handlers may clear ShowSearchCompleteDialog, which
 * SearchSession.Finish checks before showing its completion message box.
 */
using System;
using System.ComponentModel;

namespace ceTe.BelleTor.Viewer
{
    public class SearchedEventArgs : EventArgs
    {
        private bool completed;
        private int count;
        private bool showSearchCompleteDialog;
        private int searchResultPageNumber;
        private int searchResultPosition;
        private SearchStatus status;
        private string searchTerm;
        private MatchOptions matchOption;

        /// <summary>
        /// Hidden from designer property grids and marked obsolete; it is true exactly when Status
        /// is Completed.
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is obsolete. Use 'Status' instead.")]
        public bool Completed
        {
            get { return completed; }
        }

        public SearchStatus Status
        {
            get { return status; }
        }

        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// This is zero when there is no current hit, since SearchSession.Finish passes 0 then; the
        /// position is -1 in that case.
        /// </summary>
        public int SearchResultPageNumber
        {
            get { return searchResultPageNumber; }
        }

        public int SearchResultPosition
        {
            get { return searchResultPosition; }
        }

        public bool ShowSearchCompleteDialog
        {
            get { return showSearchCompleteDialog; }
            set { showSearchCompleteDialog = value; }
        }

        public string SearchTerm
        {
            get { return searchTerm; }
        }

        public MatchOptions MatchOption
        {
            get { return matchOption; }
        }

        internal SearchedEventArgs(int count, SearchStatus status, bool showSearchCompleteDialog, int searchResultPageNumber, int searchResultPosition, string searchTerm, int matchOption)
        {
            this.count = count;
            this.status = status;
            if (status == SearchStatus.Completed) this.completed = true;
            else this.completed = false;
            this.showSearchCompleteDialog = showSearchCompleteDialog;
            this.searchResultPageNumber = searchResultPageNumber;
            this.searchResultPosition = searchResultPosition;
            this.searchTerm = searchTerm;
            // This is a plain cast, unlike the mapping in SearchProgressingEventArgs, so an
            // integer outside the named values stays as that raw value.
            this.matchOption = (MatchOptions)matchOption;
        }
    }
}

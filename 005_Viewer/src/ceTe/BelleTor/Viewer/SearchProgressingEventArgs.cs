/*
 * Read-only search details plus a settable Cancel flag; SearchSession.Run creates one before
 * searching each page and stops the whole search when a handler sets Cancel.
 */
using System;

namespace ceTe.BelleTor.Viewer
{
    public class SearchProgressingEventArgs : EventArgs
    {
        private string searchTerm;
        private MatchOptions matchOption;
        private bool cancel;
        private int currentPageNumber;

        public string SearchTerm
        {
            get { return searchTerm; }
        }

        public MatchOptions MatchOption
        {
            get { return matchOption; }
        }

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        public int CurrentPageNumber
        {
            get { return currentPageNumber; }
        }

        /// <summary>
        /// The page number is one-based, since SearchSession.Run passes the page index + 1.
        /// </summary>
        internal SearchProgressingEventArgs(string searchTerm, int matchOption, int currentPageNumber)
        {
            this.searchTerm = searchTerm;
            this.currentPageNumber = currentPageNumber;
            // The integer becomes the enum by position: 0, 1 and 2 give None, CaseSensitive and
            // WholeWordOnly, and every other value, such as 3 or -1, gives All.
            switch (matchOption)
            {
                case 0:
                    this.matchOption = MatchOptions.None;
                    break;
                case 1:
                    this.matchOption = MatchOptions.CaseSensitive;
                    break;
                case 2:
                    this.matchOption = MatchOptions.WholeWordOnly;
                    break;
                default:
                    this.matchOption = MatchOptions.All;
                    break;
            }
        }
    }
}

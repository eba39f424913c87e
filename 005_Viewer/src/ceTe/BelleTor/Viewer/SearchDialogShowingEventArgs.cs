/*
 * Event data with a Cancel flag, set to false at construction, and a match option, both of which
 * handlers may change.
 */
using System;

namespace ceTe.BelleTor.Viewer
{
    public class SearchDialogShowingEventArgs : EventArgs
    {
        private bool cancel;
        private MatchOptions matchOption;

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        public MatchOptions MatchOption
        {
            get { return matchOption; }
            set { matchOption = value; }
        }

        internal SearchDialogShowingEventArgs()
        {
            this.cancel = false;
        }
    }
}

/*
 * Event data with a Cancel flag that handlers may set; only this assembly can create it.
 */
using System;

namespace ceTe.BelleTor.Viewer
{
    public class TextSelectingEventArgs : EventArgs
    {
        private bool cancel;

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        internal TextSelectingEventArgs() : base() { }
    }
}

/*
 * Event data for a clicked link: its Action, which only this assembly sets, and a Cancel flag that
 * handlers may set.
 */
using System;

namespace ceTe.BelleTor.Viewer
{
    public class LinkClickedEventArgs : EventArgs
    {
        private Action action;
        private bool cancel;

        public Action Action
        {
            get { return action; }
            internal set { action = value; }
        }

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        internal LinkClickedEventArgs() : base() { }
    }
}

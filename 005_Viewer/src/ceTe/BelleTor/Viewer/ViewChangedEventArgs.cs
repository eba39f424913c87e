/*
 * Carries the view before and after a change, plus a flag saying whether the change should go into
 * view history. The two views are stored as the references passed in. Only the flag can change
 * after construction: its setter is public, so a handler can overwrite it.
 */
using System;
using System.Runtime.InteropServices;

namespace ceTe.BelleTor.Viewer
{
    public class ViewChangedEventArgs : EventArgs
    {
        // Methods
        internal ViewChangedEventArgs(View previousView, View currentView, [MarshalAs(UnmanagedType.U1)] bool addViewToHistory)
        {
            this.previousView = previousView;
            this.currentView = currentView;
            this.addViewToHistory = addViewToHistory;
        }

        // Properties
        public View PreviousView
        {
            get
            {
                return this.previousView;
            }
        }

        public View CurrentView
        {
            get
            {
                return this.currentView;
            }
        }

        /// <summary>
        /// MarshalAs U1 marshals the flag as a one-byte value.
        /// </summary>
        public bool AddViewToHistory
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.addViewToHistory;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.addViewToHistory = value;
            }
        }

        // Fields
        private View previousView;
        private View currentView;
        private bool addViewToHistory;
    }
}

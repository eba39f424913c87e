/*
 * Carries the view before and after a view change, together with a flag saying whether the new
 * view should go into the history. Both views are read-only, but the flag has a public setter.
 */
using System;

using System.Runtime.InteropServices;

namespace ceTe.BelleTor.Viewer {
    public class ViewChangedEventArgs : System.EventArgs {
        private View previousView;
        private View currentView;
        private bool addViewToHistory;
        public View PreviousView {
            get {
                return this.previousView;
            }
        }
        public View CurrentView {
            get {
                return this.currentView;
            }
        }
        /// <summary>
        /// A handler can set this to change, after construction, the value given as addToHistory.
        /// </summary>
        public bool AddViewToHistory {
            [return: MarshalAs(UnmanagedType.U1)] get {
                return this.addViewToHistory;
            }
            [param: MarshalAs(UnmanagedType.U1)] set {
                this.addViewToHistory = value;
            }
        }
        internal ViewChangedEventArgs(View previous, View current, [MarshalAs(UnmanagedType.U1)] bool addToHistory) {
            this.previousView = previous;
            this.currentView = current;
            this.addViewToHistory = addToHistory;
        }
    }
}

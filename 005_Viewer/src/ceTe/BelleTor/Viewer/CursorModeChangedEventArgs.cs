using System;

namespace ceTe.BelleTor.Viewer
{
    /// <summary>
    /// Provides data for the CursorModeChanged event.
    /// </summary>
    public class CursorModeChangedEventArgs : EventArgs
    {
        private CursorMode cursorMode;

        /// <summary>
        /// Gets the current CursorMode.
        /// </summary>
        public CursorMode CursorMode { get { return cursorMode; } }
        internal CursorModeChangedEventArgs(CursorMode cursorMode) { this.cursorMode = cursorMode; }
    }
}

using System;

namespace ceTe.BelleTor.Viewer {
    /// <summary>
    /// Provides data for the TextSelected event.
    /// </summary>
    public class TextSelectedEventArgs : EventArgs {
        SelectionTracker selection;
        
        /// <summary>
        /// Gets the text that is selected.
        /// </summary>
        public string SelectedText {
            get {
                return selection.GetSelectedText();
            }
        }

        internal TextSelectedEventArgs(SelectionTracker selection) {
            this.selection = selection;
        }
    }
}

namespace ceTe.BelleTor.Viewer
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Represents a PDF Remote GoTo action. This class provides information about a PDF remote goto action.
    /// </summary>
    public class RemoteGoToAction : Action
    {
        private string filePath;
        private unsafe void* deletedPointer;
        private unsafe void* nativePointer;
        
        /// <summary>
        /// Gets the remote goto file path with which is defined by a Action represented object.
        /// </summary>
        /// <value>A <see cref="T:System.String"/> that represents path of the goto file.</value>
        public string FilePath
        {
            get
            {
                return this.filePath;
            }

            internal set
            {
                this.filePath = value;
            }
        }
        internal unsafe void* _Deleted
        {
            get
            {
                return (void*) this.deletedPointer;
            }

            set
            {
                this.deletedPointer = (void*) value;
            }
        }
    }
}

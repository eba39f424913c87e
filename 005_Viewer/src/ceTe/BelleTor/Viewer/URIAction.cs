namespace ceTe.BelleTor.Viewer
{
    using System;

    /// <summary>
    /// Represents a PDF URI action. This class provides information about a PDF URI action.
    /// </summary>
    public class URIAction : Action
    {
        private string uriPath;

        /// <summary>
        /// Gets URI action path with which is defined by a Action represented object.
        /// </summary>
        /// <value>A <see cref="T:System.String"/> that represents URI path.</value>
        public string URIpath
        {
            get
            {
                return this.uriPath;
            }
            internal set
            {
                this.uriPath = value;
            }
        }

    }
}

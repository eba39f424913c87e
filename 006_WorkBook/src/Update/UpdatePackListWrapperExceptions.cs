/*
 * Two exception types whose Message returns the text passed to the constructor.
 */
using System;

namespace WorkBook.Update
{
    public partial class UpdatePackListWrapper
    {
        /// <summary>
        /// Thrown when the pack list download returns false.
        /// </summary>
        public class UpdatePackLoadExecption : Exception
        {
            string _message;
            public UpdatePackLoadExecption(string message)
            { _message = message; }
            /// <summary>
            /// The base constructor gets no message, so this override supplies the text;
            /// InnerException is never set.
            /// </summary>
            public override string Message
            {
                get { return _message; }
            }
        }   

        /// <summary>
        /// Thrown when the pack list cannot be read, carrying only the original message.
        /// </summary>
        public class UpdatePackInvalidFileException: Exception
        {
            string _message;
            public UpdatePackInvalidFileException(string message)
            { _message = message; }
            public override string Message
            {
                get { return _message; }
            }
        }
    }
}

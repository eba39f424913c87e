using System;

namespace ceTe.BelleTor.Viewer {
    /// <summary>
    /// Provides data for the PasswordRequired event.
    /// </summary>
    public class PasswordRequiredEventArgs : EventArgs {
        string password;
        bool cancel;
        int maxAttempts;

        /// <summary>
        /// Gets or sets the password used to open a secure document.
        /// </summary>
        public string Password {
            get {
                return password;
            }
            set {
                password = value;
            }
        }

        /// <summary>
        /// Gets or sets a Boolean indicating whether to terminate the file open action.
        /// </summary>
        public bool Cancel {
            get {
                return cancel;
            }
            set {
                cancel = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of attempts.
        /// </summary>
        public int MaxAttempts {
            get {
                return maxAttempts;
            }
            set {
                maxAttempts = value;
            }
        }

        internal PasswordRequiredEventArgs() {
            maxAttempts = 3;
        }
    }
}

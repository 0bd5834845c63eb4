/*
 * Event data for a session timeout; the constructor keeps the given exception in a private field
 * through a set-only property.
 */
using System;

namespace Communication
{
    public class AppCoreSessionTimeoutEventArgs : EventArgs
    {
        private Exception lastException;

        public AppCoreSessionTimeoutEventArgs(Exception lastException)
        {
            this.LastException = lastException;
        }

        private Exception LastException { set { this.lastException = value; } }
    }
}

/*
 * Event data for a session whose first start failed; the constructor stores the given exception in
 * a private field.
 */
using System;

namespace Communication
{
    public class AppCoreSessionInitialStartFailedEventArgs : EventArgs
    {
        private Exception lastException;

        public AppCoreSessionInitialStartFailedEventArgs(Exception lastException)
        {
            this.LastException = lastException;
        }

        private Exception LastException { set { this.lastException = value; } }
    }
}

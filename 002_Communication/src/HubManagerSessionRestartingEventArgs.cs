/*
 * Event data for a session restart, carrying the exception behind it, such as a disconnect error
 * or a timeout.
 */
using System;

namespace Communication
{
    public class HubManagerSessionRestartingEventArgs : EventArgs
    {
        public HubManagerSessionRestartingEventArgs(Exception lastException)
        {
            LastException = lastException;
        }

        public Exception LastException { get; private set; }
    }
}

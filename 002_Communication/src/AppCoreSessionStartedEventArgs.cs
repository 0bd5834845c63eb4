/*
 * Event data for a started session, carrying the end point it was started against as a read-only
 * property.
 */
using System;

namespace Communication
{
    public class AppCoreSessionStartedEventArgs : EventArgs
    {
        public AppCoreSessionStartedEventArgs(Common.EndPoint endPoint)
        {
            this.EndPoint = endPoint;
        }

        public Common.EndPoint EndPoint { get; private set; }
    }
}

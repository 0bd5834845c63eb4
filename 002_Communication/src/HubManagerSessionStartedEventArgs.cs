/*
 * Event data raised once the hub finishes session init, carrying the end point of that session.
 */
using System;
using Common;

namespace Communication
{
    public class HubManagerSessionStartedEventArgs : EventArgs
    {
        public HubManagerSessionStartedEventArgs(EndPoint endPoint)
        {
            EndPoint = endPoint;
        }

        public EndPoint EndPoint { get; private set; }
    }
}

/*
 * Event data for a hub that finished session initialisation, carrying the end point used;
 * HubManager forwards it as SessionStarted.
 */
using System;
using Common;

namespace Communication
{
    public class HubSessionInitFinishedEventArgs : EventArgs
    {
        public HubSessionInitFinishedEventArgs(EndPoint endPoint)
        {
            EndPoint = endPoint;
        }
        public EndPoint EndPoint { get; private set; }
    }
}

/*
 * Event data raised at the end of HubManager.Start, carrying the end point, the new hub and the
 * business-logic objects built for it, each read-only after construction.
 */
using System;
using Common;

namespace Communication
{
    public class HubManagerSessionStartingEventArgs : EventArgs
    {
        public HubManagerSessionStartingEventArgs(EndPoint endPoint, IHub hub, BusinessLogicObjects blObjects)
        {
            EndPoint = endPoint;
            this.Hub = hub;
            BusinessLogicObjects = blObjects;
        }

        public EndPoint EndPoint { get; private set; }
        public IHub Hub { get; private set; }
        public BusinessLogicObjects BusinessLogicObjects { get; private set; }
    }
}

/*
 * Event data for a session that is starting: carries the business-logic objects and the end point,
 * both set once in the constructor and read-only afterwards.
 */
using System;

namespace Communication
{
    public class AppCoreSessionStartingEventArgs : EventArgs
    {
        public AppCoreSessionStartingEventArgs(BusinessLogicObjects blObjects, Common.EndPoint endPoint)
        {
            this.BusinessLogicObjects   = blObjects;
            this.EndPoint               = endPoint;
        }

        public BusinessLogicObjects BusinessLogicObjects { get; private set; }
        public Common.EndPoint      EndPoint { get; private set; }
    }
}

/*
 * Passes the app core's life-cycle events (the hub manager's start, started and restart commands,
 * and the expiry of the session timer and the session start timer) to the object held in state,
 * always inside thisLock. Because of this, events arriving from different threads are handled one
 * at a time, each by whatever state is current when it gets the lock.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using BusinessLogic;
using Common;
using Common.Exceptions;
using Communication.Events;
using Communication.Parsing;

namespace Communication
{
    public partial class AppCore : IStateMachine
    {
        #region Life cycle state machine methods

        #region Commands from HubManager

        public void OnStarting(EndPoint endPoint, IHub hub, BusinessLogicObjects blObjects)
        {
            // Reading state and making the call inside one lock means each event sees state as the
            // previous event left it.
            lock (this.thisLock)
            {
                state.OnStarting(this, endPoint, hub, blObjects);
            }
        }

        public void OnStarted(EndPoint endPoint)
        {
            lock (this.thisLock)
            {
                state.OnStarted(this, endPoint);
            }
        }

        public void OnRestarting(Exception lastException)
        {
            lock (this.thisLock)
            {
                state.OnRestarting(this, lastException);
            }
        }

        #endregion

        #region Commands from session timer

        public void OnSessionTimeout()
        {
            lock (this.thisLock)
            {
                state.OnSessionTimeout(this);
            }
        }

        #endregion

        #region Commands from session start timer

        public void OnSessionStartTimeout()
        {
            lock (this.thisLock)
            {
                state.OnSessionStartTimeout(this);
            }
        }

        #endregion

        #endregion
    }
}

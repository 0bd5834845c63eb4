/*
 * Holds the session state machine. Every public call, timer tick and hub manager event takes one
 * lock and is passed to the current AbstractState. That state decides the next state and calls
 * back into the methods here to start or stop the hub manager, switch timers and raise events.
 * Transitions go through SetState, which runs the old state's ExitState, swaps the state and then
 * runs the new state's EnterState. Session data (endpoint, hub, business logic objects and last
 * error) is kept here and read by event handlers, which are raised while the lock is held.
 */
using System;

namespace Communication
{
    public partial class AppCore : IStateMachine
    {
        /// <summary>
        /// Null until the first Start, and set back to null by StopHubManager.
        /// </summary>
        private IHubManager hubManager;
        private readonly IHubManagerFactory hubManagerFactory;
        private readonly ITimer sessionTimer;
        private readonly ITimer sessionStartTimer;
        private readonly IBusinessLogicObjectsFactory blFactory;
        private AbstractState state;
        /// <summary>
        /// Guards the state and all session properties. The Monitor lock is re-entrant, so states
        /// and event handlers calling back in on the same thread don't block.
        /// </summary>
        private readonly object thisLock = new object();
        private Exception lastException;

        public AppCore(IHubManagerFactory hubManagerFactory, ITimer sessionTimer, ITimer sessionStartTimer, IBusinessLogicObjectsFactory blFactory)
        {
            this.hubManagerFactory  = hubManagerFactory;
            this.sessionTimer       = sessionTimer;
            this.sessionStartTimer  = sessionStartTimer;
            this.blFactory          = blFactory;

            // Assigned directly, without EnterState, so construction doesn't call StopHubManager
            // on a manager that doesn't exist yet.
            this.state              = new StateSessionStopped();

            // Timers are only subscribed here; the states enable and disable them.
            sessionTimer.Elapsed        += sessionTimerElapsed;
            sessionStartTimer.Elapsed   += sessionStartTimerElapsed;
        }

        private void sessionStartTimerElapsed(object sender, EventArgs e)
        {
            lock (this.thisLock)
            {
                // A timer can fire after its state was left, for example when the tick waits on
                // the lock during a transition. States that don't handle the timeout throw
                // IllegalStateException, and dropping it makes such a tick have no effect.
                try
                {
                    this.state.OnSessionStartTimeout(this);
                }
                catch (Common.Exceptions.IllegalStateException ex)
                {
                    // Eat it
                }
            }
        }

        private void sessionTimerElapsed(object sender, EventArgs e)
        {
            lock (this.thisLock)
            {
                try
                {
                    this.state.OnSessionTimeout(this);
                }
                catch (Common.Exceptions.IllegalStateException ex)
                {
                    // Eat it
                }
            }
        }

        /// <summary>
        /// Unlike the timer handlers, the hub manager handlers don't catch IllegalStateException,
        /// so an event the current state rejects throws back into the hub manager that raised it.
        /// </summary>
        private void hubManagerSessionRestarting(object sender, HubManagerSessionRestartingEventArgs e)
        {
            lock (this.thisLock)
            {
                this.state.OnRestarting(this, e.LastException);
            }
        }

        private void hubManagerSessionStarted(object sender, HubManagerSessionStartedEventArgs e)
        {
            lock (this.thisLock)
            {
                this.state.OnStarted(this, e.EndPoint);
            }
        }

        /// <summary>
        /// Throws IllegalStateException unless the current state accepts Start; among the states
        /// defined with this class, only StateSessionStopped does.
        /// </summary>
        public void Start(Common.EndPoint endPoint, byte[] clientKey)
        {
            lock (this.thisLock)
            {
                this.state.Start(this, endPoint, clientKey);
            }
        }

        public void Stop()
        {
            lock (this.thisLock)
            {
                this.state.Stop(this);
            }
        }

        public void Pause()
        {
            lock (this.thisLock)
            {
                this.state.Pause(this);
            }
        }

        public void Resume()
        {
            lock (this.thisLock)
            {
                this.state.Resume(this);
            }
        }

        public void SetState(AbstractState newState)
        {
            // The new state is stored before EnterState runs, so a transition started from inside
            // EnterState sees it as current. Example: entering StateSessionStarting starts a demo
            // hub manager, which synchronously reports OnStarted and moves the core on to
            // StateSessionStarted before the first SetState returns.
            lock (this.thisLock)
            {
                this.state.ExitState(this);
                this.state = newState;
                this.state.EnterState(this);
            }
        }
        
        public void StartHubManager(Common.EndPoint endPoint, byte[] clientKey)
        {
            lock (this.thisLock)
            {
                this.EndPoint = endPoint;
                // A new manager is made on each call. Subscriptions are added before Start because
                // a manager may raise its events synchronously inside Start.
                this.hubManager = this.hubManagerFactory.Create(endPoint, clientKey);
                this.hubManager.SessionStarting += this.hubManagerSessionStarting;
                this.hubManager.SessionStarted += this.hubManagerSessionStarted;
                this.hubManager.SessionRestarting += this.hubManagerSessionRestarting;
                this.hubManager.Start();
            }
        }

        private void hubManagerSessionStarting(object sender, HubManagerSessionStartingEventArgs e)
        {
            lock (this.thisLock)
            {
                this.state.OnStarting(this, e.EndPoint, e.Hub, e.BusinessLogicObjects);
            }
        }

        public void PauseHubManager()
        {
            lock (this.thisLock)
            {
                this.hubManager.Pause();
            }
        }

        public void ResumeHubManager()
        {
            lock (this.thisLock)
            {
                this.hubManager.Resume();
            }
        }

        public void StopHubManager()
        {
            lock (this.thisLock)
            {
                // The started and restarting handlers are removed before Stop, so those events
                // from the stopped manager no longer drive the state machine.
                this.hubManager.SessionStarted -= this.hubManagerSessionStarted;
                this.hubManager.SessionRestarting -= this.hubManagerSessionRestarting;
                this.hubManager.Stop();
                this.hubManager = null;
            }
        }

        public void ClearProperties()
        {
            lock (this.thisLock)
            {
                // Called on entering the stopped state; afterwards, readers such as
                // AppBase.ConnectionType see a null EndPoint.
                this.EndPoint               = null;
                this.Hub                    = null;
                this.BusinessLogicObjects   = null;
            }
        }
        
        public void EnableSessionTimer()
        {
            lock (this.thisLock)
            {
                this.sessionTimer.Enabled = true;
            }
        }

        public void DisableSessionTimer()
        {
            lock (this.thisLock)
            {
                this.sessionTimer.Enabled = false;
            }
        }

        public event EventHandler<AppCoreSessionTimeoutEventArgs>           SessionTimeOut;

        public void RaiseSessionTimeOutEvent(Exception newException)
        {
            lock (this.thisLock)
            {
                // The error is stored before raising the event, so handlers can also read it from
                // LastException.
                this.LastException = newException;

                if (this.SessionTimeOut != null)
                {
                    this.SessionTimeOut(this, new AppCoreSessionTimeoutEventArgs(this.LastException));
                }
            }
        }

        public event EventHandler<AppCoreSessionInitialStartFailedEventArgs> SessionInitialStartFailed;

        public void RaiseSessionInitialStartFailedEvent(Exception newException)
        {
            lock (this.thisLock)
            {
                this.LastException = newException;

                if (this.SessionInitialStartFailed != null)
                {
                    this.SessionInitialStartFailed(this, new AppCoreSessionInitialStartFailedEventArgs(newException));
                }
            }
        }

        public event EventHandler<AppCoreSessionStartingEventArgs>          SessionStarting;

        public void RaiseSessionStartingEvent(Common.EndPoint endPoint, IHub hub, BusinessLogicObjects blObjects)
        {
            lock (this.thisLock)
            {
                // Equals here is the static object.Equals, so a null on either side compares
                // without throwing.
                if (!Equals(endPoint, this.EndPoint))
                {
                    this.EndPoint = endPoint;
                }

                // Hub and business logic objects are stored before the event, so handlers can read
                // Hub from the core even though the event args don't carry it.
                this.Hub                    = hub;
                this.BusinessLogicObjects   = blObjects;
                if (this.SessionStarting != null)
                {
                    this.SessionStarting(this, new AppCoreSessionStartingEventArgs(this.BusinessLogicObjects, this.EndPoint));
                }
            }
        }

        public event EventHandler<AppCoreSessionStartedEventArgs>           SessionStarted;

        public void RaiseSessionStartedEvent(Common.EndPoint endPoint)
        {
            lock (this.thisLock)
            {
                // A successful start clears the stored error.
                this.LastException = null;

                if (!Equals(endPoint, this.EndPoint))
                {
                    this.EndPoint      = endPoint;
                }

                if (this.SessionStarted != null)
                {
                    this.SessionStarted(this, new AppCoreSessionStartedEventArgs(this.EndPoint));
                }
            }
        }
        
        public void DisableSessionStartTimer()
        {
            lock (this.thisLock)
            {
                this.sessionStartTimer.Enabled = false;
            }
        }

        public void EnableSessionStartTimer()
        {
            lock (this.thisLock)
            {
                this.sessionStartTimer.Enabled = true;
            }
        }

        public event EventHandler<EventArgs>                                SessionStopped;

        /// <summary>
        /// Read under the lock so it never sees the state in the middle of a transition.
        /// </summary>
        public AppCoreState State
        {
            get
            {
                lock (this.thisLock)
                {
                    return this.state.State;
                }
            }

        }

        public IHub                 Hub                     { get; private set; }
        public Common.EndPoint      EndPoint                { get; private set; }
        public BusinessLogicObjects BusinessLogicObjects    { get; private set; }
        
        public Exception LastException
        {
            get
            {
                return this.lastException;
            }
            private set
            {
                this.lastException = value;
            }
        }
    }
}

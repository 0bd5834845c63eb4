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
    /// <summary>
    /// The order of the enum members is not used in the code shown here.
    /// </summary>
    public enum AppCoreState { SessionStarting, SessionRestartingInitially, SessionStopped, SessionStarted, SessionRestarting, SessionRestartingAfterTimeout, SessionPausedConnected, SessionPausedDisconnected }

    public class AppCore : IStateMachine
    {
        public AppCoreState State
        {
            get
            {
                return state.State;
            }
        }

        private AbstractState state;

        /// <summary>
        /// The new state is assigned before ExitState and EnterState run, so a transition made
        /// inside EnterState sees the correct current state. The previous state still exits first.
        /// </summary>
        public void SetState(AbstractState state)
        {
            var old = this.state;
            this.state = state;
            // No lock is taken, yet timer callbacks arrive on pool threads, so concurrent events
            // can interleave transitions.
            old.ExitState(this);
            state.EnterState(this);
        }

        #region Life cycle state machine methods

        #region Commands from user api

        public void Start(EndPoint endPoint, byte[] clientKey)
        {
            state.Start(this, endPoint, clientKey);
        }

        public void Stop()
        {
            state.Stop(this);
        }

        public void Pause()
        {
            state.Pause(this);
        }

        public void Resume()
        {
            state.Resume(this);
        }

        #endregion

        #region Commands from HubManager

        public void OnStarting(EndPoint endPoint, IHub hub, BusinessLogicObjects blObjects)
        {
            state.OnStarting(this, endPoint, hub, blObjects);
        }

        public void OnStarted(EndPoint endPoint)
        {
            state.OnStarted(this, endPoint);
        }

        public void OnRestarting(Exception lastException)
        {
            state.OnRestarting(this, lastException);
        }

        #endregion

        #region Commands from session timer

        public void OnSessionTimeout()
        {
            state.OnSessionTimeout(this);
        }

        #endregion

        #region Commands from session start timer

        public void OnSessionStartTimeout()
        {
            state.OnSessionStartTimeout(this);
        }

        #endregion

        #endregion

        #region Implementations of class IStateMachine interface

        public void ClearProperties()
        {
            EndPoint = null;
            BusinessLogicObjects = null;
        }

        public void EnableSessionTimer()
        {
            sessionTimer.Enabled = true;
        }

        public void DisableSessionTimer()
        {
            sessionTimer.Enabled = false;
        }

        public void EnableSessionStartTimer()
        {
            sessionStartTimer.Enabled = true;
        }

        public void DisableSessionStartTimer()
        {
            sessionStartTimer.Enabled = false;
        }

        /// <summary>
        /// The endpoint is stored before the manager starts, because Start may call back
        /// synchronously.
        /// </summary>
        public void StartHubManager(EndPoint endPoint, byte[] clientKey)
        {
            EndPoint = endPoint;
            hubManager = managerFactory.Create(endPoint, clientKey);
            // These handlers are never removed; StopHubManager releases the manager instead.
            hubManager.SessionStarting += (_, args) => { OnStarting(args.EndPoint, args.Hub, args.BLObjects); };
            hubManager.SessionStarted += (_, args) => { OnStarted(args.EndPoint); };
            hubManager.Start();
        }

        public void StopHubManager()
        {
            if(hubManager != null)
            {
                hubManager.Stop();
                hubManager = null;
            }
        }

        public void RaiseSessionStartedEvent(EndPoint endPoint)
        {
            var handler = SessionStarted;
            if (handler != null) handler(this, new AppCoreSessionStartedEventArgs() { Status = AppCoreStatus.SessionStarted, EndPoint = endPoint });
        }

        public void RaiseSessionInitialStartFailedEvent(Exception lastException)
        {
            var handler = SessionInitialStartFailed;
            if (handler != null)
                handler(this,
                        new AppCoreSessionInitialStartFailedEventArgs()
                        {
                            Status = AppCoreStatus.SessionInitialStartFailed, Error = lastException
                        });
        }

        public void RaiseSessionTimeOutEvent(Exception lastException)
        {
            var handler = SessionTimeOut;
            if (handler != null)
                handler(this,
                        new AppCoreSessionTimeoutEventArgs()
                        {
                            Status = AppCoreStatus.SessionTimeOut,
                            Exception = lastException
                        });
        }

        public void RaiseSessionStartingEvent(EndPoint endPoint, IHub hub, BusinessLogicObjects blObjects)
        {
            // The objects are stored before listeners run, because AppBase reads
            // Core.BusinessLogicObjects inside its handler.
            BusinessLogicObjects = blObjects;
            var handler = SessionStarting;
            if (handler != null) handler(this, new AppCoreSessionStartingEventArgs { Status = AppCoreStatus.SessionStarting, EndPoint = endPoint, Hub = hub, BusinessLogicObjects = blObjects  });
        }

        #endregion

        #region Private properties and utility methods

        public EndPoint EndPoint { get; private set; }

        public BusinessLogicObjects BusinessLogicObjects { get; private set; }

        private readonly AppBase appBase;
        private readonly IHubManagerFactory managerFactory;
        private IHubManager hubManager;
        private readonly ITimer sessionTimer;
        private readonly ITimer sessionStartTimer;

        public AppCore(AppBase appBase, ITimer sessionTimer, ITimer sessionStartTimer, IHubManagerFactory managerFactory)
        {
            this.appBase = appBase;
            this.sessionTimer = sessionTimer;
            this.sessionStartTimer = sessionStartTimer;
            this.managerFactory = managerFactory;

            // Initial state. The first SetState will call its ExitState, which does nothing.
            state = new StateSessionStopped();

            sessionTimer.Elapsed += sessionTimer_Elapsed;
            sessionStartTimer.Elapsed += sessionStartTimer_Elapsed;
        }

        void sessionTimer_Elapsed(object sender, EventArgs e)
        {
            OnSessionTimeout();
        }

        void sessionStartTimer_Elapsed(object sender, EventArgs e)
        {
            OnSessionStartTimeout();
        }

        #endregion

        public event EventHandler<AppCoreSessionTimeoutEventArgs> SessionTimeOut;
        public event EventHandler<AppCoreSessionInitialStartFailedEventArgs> SessionInitialStartFailed;
        public event EventHandler<AppCoreSessionStartedEventArgs> SessionStarted;
        public event EventHandler<AppCoreSessionStartingEventArgs> SessionStarting;
    }
}

/*
 * Defines the session states used by AppCore. The base class rejects every input with
 * IllegalStateException, and each state overrides only the inputs it accepts, moving on by calling
 * SetState with a new state object. The main path is Stopped, then Starting, then Started. A
 * failure after start goes to Restarting and, if the session timer runs out, on to
 * RestartingAfterTimeout, while a start not finished before the start timer fires goes to
 * RestartingInitially. Timers are enabled in EnterState and disabled in ExitState, so each runs
 * only in the state that owns it.
 */
using System;
using BusinessLogic;
using Common;
using Common.Exceptions;

namespace Communication
{
    public abstract class AbstractState
    {
        /// <summary>
        /// Every default throws, so accepting a new input in a state means overriding it there.
        /// AppCore drops these exceptions only in its two timer callbacks.
        /// </summary>
        public virtual void Start(IStateMachine app, EndPoint endPoint, byte[] clientKey)
        {
            throw new IllegalStateException();
        }

        public virtual void Stop(IStateMachine app)
        {
            throw new IllegalStateException();
        }

        public virtual void Pause(IStateMachine app)
        {
            throw new IllegalStateException();
        }

        public virtual void Resume(IStateMachine app)
        {
            throw new IllegalStateException();
        }

        public virtual void OnStarting(IStateMachine app, EndPoint endPoint, IHub hub, BusinessLogicObjects blObjects)
        {
            throw new IllegalStateException();
        }

        public virtual void OnStarted(IStateMachine app, EndPoint endPoint)
        {
            throw new IllegalStateException();
        }

        public virtual void OnRestarting(IStateMachine app, Exception lastException)
        {
            throw new IllegalStateException();
        }

        public virtual void OnSessionTimeout(IStateMachine app)
        {
            throw new IllegalStateException();
        }

        public virtual void OnSessionStartTimeout(IStateMachine app)
        {
            throw new IllegalStateException();
        }

        /// <summary>
        /// Entry and exit hooks do nothing by default.
        /// </summary>
        public virtual void EnterState(IStateMachine app)
        {
        }

        public virtual void ExitState(IStateMachine app)
        {
        }

        public abstract AppCoreState State { get; }
    }

    /// <summary>
    /// Any active state can be stopped or paused; Started overrides Pause to go to the connected
    /// pause state instead.
    /// </summary>
    public abstract class StateSessionActiveBase : AbstractState
    {
        public override void Stop(IStateMachine app)
        {
            app.SetState(new StateSessionStopped());
        }

        public override void Pause(IStateMachine app)
        {
            app.SetState(new StateSessionPausedDisconnected());
        }
    }

    public class StateSessionStopped : AbstractState
    {
        public override void Start(IStateMachine app, EndPoint endPoint, byte[] clientKey)
        {
            app.SetState(new StateSessionStarting(endPoint, clientKey));
        }

        /// <summary>
        /// Stops and discards the hub manager and clears the session data each time the stopped
        /// state is entered through SetState.
        /// </summary>
        public override void EnterState(IStateMachine app)
        {
            app.StopHubManager();
            app.ClearProperties();
        }

        /// <summary>
        /// Pausing or stopping while already stopped only logs and stays stopped, so callers can do
        /// either without checking the state first.
        /// </summary>
        public override void Pause(IStateMachine app)
        {
            Console.WriteLine("(Going to Paused status.)");
        }

        public override AppCoreState State
        {
            get { return AppCoreState.SessionStopped; }
        }

        public override void Stop(IStateMachine app)
        {
            Console.WriteLine("(Going from Stopped to Stopped status.)");
        }
    }

    public class StateSessionStarting : StateSessionActiveBase
    {
        private readonly EndPoint endPoint;
        private readonly byte[] clientKey;
        /// <summary>
        /// Null until the hub manager reports a failure during this start attempt.
        /// </summary>
        private Exception lastException = null;

        public StateSessionStarting(EndPoint endPoint, byte[] clientKey)
        {
            this.endPoint = endPoint;
            this.clientKey = clientKey;
        }

        public override void EnterState(IStateMachine app)
        {
            app.EnableSessionStartTimer();
            app.StartHubManager(endPoint, clientKey);
        }

        public override void ExitState(IStateMachine app)
        {
            // Disables the start timer on every exit, whether the next state is Started,
            // RestartingInitially, Stopped or a paused state.
            app.DisableSessionStartTimer();
        }

        public override void OnStarting(IStateMachine app, EndPoint newEndPoint, IHub hub, BusinessLogicObjects blObjects)
        {
            // Only Starting accepts OnStarting. It hands the new hub and business logic objects to
            // the core, which raises SessionStarting.
            app.RaiseSessionStartingEvent(newEndPoint, hub, blObjects);
        }

        /// <summary>
        /// Start failures are reported immediately but stay in Starting until the 30 s start timer
        /// fires. The last error is kept, so the timeout knows one was reported.
        /// </summary>
        public override void OnRestarting(IStateMachine app, Exception newException)
        {
            lastException = newException;
            app.RaiseSessionInitialStartFailedEvent(lastException);
        }

        public override void OnSessionStartTimeout(IStateMachine app)
        {
            // If no error was reported before the timeout, a TimeoutException is carried so that
            // listeners always get a non-null error; one already reported is not raised again.
            app.SetState(new StateSessionRestartingInitially(lastException == null ? new TimeoutException("Session init timeout") : null));
        }

        public override void OnStarted(IStateMachine app, EndPoint newEndPoint)
        {
            // Success before the timeout: ExitState turns off the start timer, and Started raises
            // SessionStarted with the reported endpoint.
            app.SetState(new StateSessionStarted(newEndPoint));
        }

        public override AppCoreState State
        {
            get { return AppCoreState.SessionStarting; }
        }
    }

    public class StateSessionRestartingInitially : StateSessionActiveBase
    {
        private Exception lastException;
        public StateSessionRestartingInitially(Exception lastException)
        {
            this.lastException = lastException;
        }

        /// <summary>
        /// Each further failure is reported at once. There is no timer in this state, so it lasts
        /// until OnStarted, Stop or Pause.
        /// </summary>
        public override void OnRestarting(IStateMachine app, Exception newException)
        {
            lastException = newException;
            app.RaiseSessionInitialStartFailedEvent(lastException);
        }

        public override void OnStarted(IStateMachine app, EndPoint endPoint)
        {
            app.SetState(new StateSessionStarted(endPoint));
        }

        public override void EnterState(IStateMachine app)
        {
            // Reports the carried error, if any, once on entry; each later failure is reported again.
            if (lastException != null)
                app.RaiseSessionInitialStartFailedEvent(lastException);
        }

        public override AppCoreState State
        {
            get { return AppCoreState.SessionRestartingInitially; }
        }
    }

    public class StateSessionStarted : StateSessionActiveBase
    {
        private readonly EndPoint endPoint;

        public StateSessionStarted(EndPoint endPoint)
        {
            this.endPoint = endPoint;
        }

        /// <summary>
        /// With no endpoint, EnterState raises no SessionStarted event.
        /// </summary>
        public StateSessionStarted():this(null)
        {
        }

        public override void OnRestarting(IStateMachine app, Exception lastException)
        {
            // A failure after a successful start is handled quietly at first: Restarting only
            // stores errors until its session timer runs out.
            app.SetState(new StateSessionRestarting(lastException));
        }

        public override void Pause(IStateMachine app)
        {
            app.SetState(new StateSessionPausedConnected());
        }

        public override void EnterState(IStateMachine app)
        {
            if(endPoint != null)
                app.RaiseSessionStartedEvent(endPoint);
        }

        public override AppCoreState State
        {
            get { return AppCoreState.SessionStarted; }
        }
    }

    public class StateSessionRestartingAfterTimeout : StateSessionActiveBase
    {
        private Exception lastException;

        public StateSessionRestartingAfterTimeout(Exception lastException)
        {
            this.lastException = lastException;
        }

        public override void EnterState(IStateMachine app)
        {
            app.RaiseSessionTimeOutEvent(lastException);
        }

        /// <summary>
        /// Every further failure raises SessionTimeOut again, with the newest error.
        /// </summary>
        public override void OnRestarting(IStateMachine app, Exception newException)
        {
            lastException = newException;
            app.RaiseSessionTimeOutEvent(lastException);
        }

        public override void OnStarted(IStateMachine app, EndPoint endPoint)
        {
            app.SetState(new StateSessionStarted(endPoint));
        }

        public override AppCoreState State
        {
            get { return AppCoreState.SessionRestartingAfterTimeout; }
        }
    }

    public class StateSessionRestarting : StateSessionActiveBase
    {
        private Exception lastException;

        public StateSessionRestarting(Exception lastException)
        {
            this.lastException = lastException;
        }

        public override void OnRestarting(IStateMachine app, Exception newException)
        {
            // Keeps the newest error without raising anything; it is passed on only if the timeout
            // occurs.
            lastException = newException;
        }

        public override void OnStarted(IStateMachine app, EndPoint endPoint)
        {
            app.SetState(new StateSessionStarted(endPoint));
        }

        public override void OnSessionTimeout(IStateMachine app)
        {
            // Example: the manager fails twice and doesn't recover before the timer fires. The
            // second error is handed on, and entering RestartingAfterTimeout raises SessionTimeOut
            // with it.
            app.SetState(new StateSessionRestartingAfterTimeout(lastException));
        }

        public override void EnterState(IStateMachine app)
        {
            // Enabled here and disabled on exit, so the countdown is cancelled if OnStarted, Stop
            // or Pause leaves this state first.
            app.EnableSessionTimer();
        }

        public override void ExitState(IStateMachine app)
        {
            app.DisableSessionTimer();
        }

        public override AppCoreState State
        {
            get { return AppCoreState.SessionRestarting; }
        }
    }
}

/*
 * Drives a loading screen until the app core has a running session, then hands over to the main
 * screen through the loader. Init decides up front whether to show the setup wizard or go straight
 * to main. Start hooks the core's session events and a one-shot timeout timer, starts the core if
 * needed, and returns false when main is already shown. While waiting, every SessionStopped
 * restarts the core with the loader's end point and client key, and the timer shows an error
 * dialog if init takes too long.
 */
using System;
using System.Timers;
using BusinessLogic;
using EndPoint = Common.EndPoint;

namespace Communication
{
    public class LoadingHelper 
    {
        #region Private fields
        private ILoader loader;
        private AppCore core;
        private Timer sessionInitTimer;
        #endregion

        #region Constructors
        public LoadingHelper(int sessionInitTimeoutMs, ILoader loader, AppCore core)
        {
            this.loader = loader;
            this.core = core;

            // One-shot: with AutoReset false the timeout fires at most once per
            // BeginWaitForSessionInit, and the timer stays off until that call.
            this.sessionInitTimer = new Timer()
            {
                AutoReset       = false,
                Enabled         = false,
                Interval        = sessionInitTimeoutMs
            };
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns true if loading should continue, false otherwise
        /// (true means that a new screen is being displayed).
        /// </summary>
        public bool Init()
        {
            // Without a saved end point there is nothing to connect to, so setup comes first.
            if (this.loader.GetEndPoint() == null)
            {
                this.loader.StartWizard();

                // Exit the loading scene
                return false;
            }

            if (this.core.State == AppCoreState.SessionStarted)
            {
                // Session is started, but the app was probably exited and
                // restarted, since the Unity app doesn't appear to restart
                // scenes when the app is restarted.
                this.loader.StartMain();

                // Exit loading screen
                return false;
            }

            // Go on loading
            return true;
        }

        public void BeginWaitForSessionInit()
        {
            // Stop followed by Start restarts the full countdown even if the timer was already
            // running; for example, with 10000 ms, a call after 7 s moves the deadline to 10 s
            // from now.
            this.sessionInitTimer.Stop();
            this.sessionInitTimer.Start();
        }

        /// <summary>
        /// Returns true if loading should continue, false if it should be ended
        /// </summary>
        public bool Start()
        {
            // Handlers and the timer are attached before the core is started, so events raised
            // while it starts are handled.
            this.core.SessionStarted += this.Core_SessionStarted;
            this.core.SessionStopped += this.Core_SessionStopped;

            this.sessionInitTimer.Elapsed += this.OnSessionInitTimeOut;

            this.BeginWaitForSessionInit();

            this.startIfNecessary();

            // The core may already be running, for example when this scene is entered again; main
            // is then opened directly instead of waiting for an event.
            if (this.core.State == AppCoreState.SessionStarted)
            {
                this.stopWaitingForSessionInit();
                this.loader.StartMain();

                // End loading
                return false;
            }

            // Go on loading
            return true;
        }

        public void Stop()
        {
            this.stopWaitingForSessionInit();
        }

        /// <summary>
        /// Stops waiting first, so that with the handlers gone a SessionStopped raised by core.Stop
        /// does not start the core again before the wizard opens.
        /// </summary>
        public void StartWizard()
        {
            this.stopWaitingForSessionInit();
            this.core.Stop();
            this.loader.StartWizard();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Undoes what Start attached; a second call has no further effect, since removing a
        /// handler that is not attached does nothing.
        /// </summary>
        private void stopWaitingForSessionInit()
        {
            this.sessionInitTimer.Elapsed -= this.OnSessionInitTimeOut;
            this.sessionInitTimer.Enabled = false;

            this.core.SessionStarted -= this.Core_SessionStarted;
            this.core.SessionStopped -= this.Core_SessionStopped;
        }

        private void startIfNecessary()
        {
            // A paused, disconnected core is stopped first; that state's Stop moves it to
            // SessionStopped, so the next check starts it fresh.
            if (this.core.State == AppCoreState.SessionPausedDisconnected)
            {
                this.core.Stop();
            }

            if (this.core.State == AppCoreState.SessionStopped)
            {
                try
                {
                    this.core.Start(this.loader.GetEndPoint(), this.loader.GetClientKey());
                }
                catch (Common.Exceptions.IllegalStateException)
                {
                    // Start throws IllegalStateException when the core is not stopped; the
                    // exception is logged and loading goes on.
                    Console.WriteLine("Warning: Tried to start AppCore when not in stopped state.");
                }
            }
        }
        #endregion

        #region Event handlers
        private void Core_SessionStarted(object sender, AppCoreSessionStartedEventArgs e)
        {
            this.stopWaitingForSessionInit();

            // Only a non-global end point is saved back to the loader.
            if ( ! e.EndPoint.Global)
            {
                this.loader.SetEndPoint(e.EndPoint);
            }

            this.loader.StartMain();
        }

        private void OnSessionInitTimeOut(object sender, ElapsedEventArgs elapsedEventArgs)
        {
			// Runs on a timer thread, and the dialog's code comes from the core's last exception.
			// Waiting is not cancelled, so a later session start still opens main.
			this.loader.ShowConnectionErrorDialog(BusinessLogicUtils.GetErrorCodeFromException(this.core.LastException));
        }

        private void Core_SessionStopped(object sender, EventArgs e)
        {
            // Restarts the core with the same stored end point and key whenever it stops while
            // this helper is waiting.
            this.core.Start(loader.GetEndPoint(), loader.GetClientKey());
        }
        #endregion
    }
}

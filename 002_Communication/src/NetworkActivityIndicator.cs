/*
 * Shows a network-activity indicator through two caller-supplied callbacks and keeps it visible
 * for at least a minimum time once shown. Show and Hide move a small state machine (Hidden,
 * Visible, VisibleLongEnough, HideWhenVisibleLongEnough), and its timer completes a delayed hide.
 * Start and Stop set a running flag, and the callbacks fire only while running, so the outside
 * indicator follows visible-and-running. Every state change happens under one lock, and callbacks
 * run after the lock is released.
 */
using System.Timers;

namespace Communication
{
    public class NetworkActivityIndicator
    {
        public bool IsNetworkIndicatorVisible
        {
            get
            {
                // Reports logical visibility, a pending hide included, whether or not the
                // indicator is running.
                lock (this.thisLock)
                {
                    return this.state == IndicatorState.Visible ||
                        this.state == IndicatorState.VisibleLongEnough ||
                        this.state == IndicatorState.HideWhenVisibleLongEnough;
                }
            }
        }

        #region Lifecycle
        public NetworkActivityIndicator(NetworkActivityIndicatorEnable enableFunc, NetworkActivityIndicatorDisable disableFunc, int minimumShowTimeMs)
        {
            this.enableFunc         = enableFunc;
            this.disableFunc        = disableFunc;

            // Created stopped; only Show starts it, and it fires once per start.
            this.minimumShowTimeTimer = new Timer(minimumShowTimeMs) { AutoReset = false };
            this.minimumShowTimeTimer.Elapsed += this.minimumShowTimeTimer_Elapsed;
        }
        #endregion
        
        #region Public methods
        /// <summary>
        /// Before the minimum time has passed, the hide is deferred to the timer; for example, with
        /// 500 ms, Show at 0 and Hide at 200 ms calls disableFunc at 500 ms. If the indicator is
        /// hidden or a hide is already pending, nothing happens.
        /// </summary>
        public void Hide()
        {
            var needToInvokeDisableFunc = false;

            lock (this.thisLock)
            {
                if (this.state == IndicatorState.VisibleLongEnough)
                {
                    this.state = IndicatorState.Hidden;
                    needToInvokeDisableFunc = this.running;
                }
                else if (this.state == IndicatorState.Visible)
                {
                    this.state = IndicatorState.HideWhenVisibleLongEnough;
                }
            }

            if (needToInvokeDisableFunc)
            {
                this.disableFunc();
            }
        }

        public void Show()
        {
            var needToInvokeEnableFunc = false;

            lock (this.thisLock)
            {
                // Only a change from Hidden to Visible calls enableFunc; showing again while
                // visible just restarts the minimum time, which also cancels a pending hide.
                if (this.state == IndicatorState.Hidden)
                {
                    needToInvokeEnableFunc = this.running;
                }

                this.minimumShowTimeTimer.Stop();
                this.minimumShowTimeTimer.Start();

                this.state = IndicatorState.Visible;
            }

            if (needToInvokeEnableFunc)
            {
                this.enableFunc();
            }
        }

        /// <summary>
        /// Turns the callbacks off; a logically visible indicator is disabled now, but its state is
        /// kept so that Start can restore it.
        /// </summary>
        public void Stop()
        {
            var needToInvokeDisableFunc = false;

            lock (this.thisLock)
            {
                if (this.state == IndicatorState.Visible || this.state == IndicatorState.VisibleLongEnough ||
                    this.state == IndicatorState.HideWhenVisibleLongEnough)
                {
                    needToInvokeDisableFunc = this.running;
                }

                this.running = false;
            }

            if (needToInvokeDisableFunc)
            {
                this.disableFunc();
            }
        }

        public void Start()
        {
            var needToInvokeEnableFunc = false;

            lock (this.thisLock)
            {
                if (this.state == IndicatorState.Visible || this.state == IndicatorState.VisibleLongEnough ||
                    this.state == IndicatorState.HideWhenVisibleLongEnough)
                {
                    // Enables only if the indicator was not already running, so a second Start
                    // does not enable it twice.
                    needToInvokeEnableFunc = !this.running;
                }

                this.running = true;
            }

            if (needToInvokeEnableFunc)
            {
                this.enableFunc();
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// At the timer's end, a plain Visible indicator becomes free to hide at once, and a
        /// pending hide is carried out now.
        /// </summary>
        private void minimumShowTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var needToInvokeDisableFunc = false;

            lock (this.thisLock)
            {
                if (this.state == IndicatorState.Visible)
                {
                    this.state = IndicatorState.VisibleLongEnough;
                }
                else if (this.state == IndicatorState.HideWhenVisibleLongEnough)
                {
                    this.state = IndicatorState.Hidden;
                    needToInvokeDisableFunc = this.running;
                }
            }
            
            if (needToInvokeDisableFunc)
            {
                this.disableFunc();
            }
        }
        #endregion

        #region Private fields
        private NetworkActivityIndicatorEnable enableFunc;
        private NetworkActivityIndicatorDisable disableFunc;
        private Timer minimumShowTimeTimer;
        /// <summary>
        /// False until Start; while it is false the state still changes but no callback is called.
        /// </summary>
        private bool running;
        private IndicatorState state = IndicatorState.Hidden;
        private object thisLock = new object();
        #endregion
    }
}

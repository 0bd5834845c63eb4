/*
 * Runs one hub session. Start builds the hub, its business-logic objects and a connection manager
 * for the stored end point and client key, wires their events, starts both and raises
 * SessionStarting. Connection drops and queue timeouts are reported as SessionRestarting, and a
 * finished session init as SessionStarted. Pause, Resume and Stop work on the objects Start
 * created, so Start must run first.
 */
using System;
using Common;
using Communication.Events;

namespace Communication
{
    public class HubManager : IHubManager
    {
        private readonly IHubConnectionManagerFactory connManagerFactory;
        private readonly IHubFactory hubFactory;
        private readonly EndPoint ep;
        private readonly byte[] clientKey;
        private IHubConnectionManager connManager;
        private IHub hub;
        private BusinessLogicObjects blObjects;

        public HubManager(IHubConnectionManagerFactory connManagerFactory, IHubFactory hubFactory, EndPoint ep, byte[] clientKey)
        {
            this.connManagerFactory = connManagerFactory;
            this.hubFactory = hubFactory;
            this.ep = ep;
            this.clientKey = clientKey;
        }
        
		public event EventHandler<HubManagerSessionStartingEventArgs>       SessionStarting;
        public void Start()
        {
            this.hub = this.hubFactory.Create();
            // A fresh data store and business-logic set is built on each Start and handed to
            // listeners through SessionStarting.
            this.blObjects = new BusinessLogicObjects(new DataStoreObjects(), this.hub);

            this.connManager = this.connManagerFactory.Create(this.hub, this.ep, this.clientKey);

            // Subscribe to events
            this.connManager.Disconnected += this.connManager_Disconnected;
            // Handlers are attached before either object is started, so events raised during
            // startup are not missed.
            this.hub.OnSessionInitFinished += this.hub_OnSessionInitFinished;
            this.hub.QueueTimedOut += this.hub_QueueTimedOut;

            // The connection manager is started before the hub.
            this.connManager.Start();
            this.hub.Start();

			if (this.SessionStarting != null)
				this.SessionStarting(this, new HubManagerSessionStartingEventArgs(this.ep, this.hub, this.blObjects));
        }

        /// <summary>
        /// Forwards the disconnect's exception to SessionRestarting listeners; it does not run
        /// while paused, because Pause detaches it.
        /// </summary>
        private void connManager_Disconnected(object sender, DisconnectEventArgs e)
        {
            if (this.SessionRestarting != null)
                this.SessionRestarting(this, new HubManagerSessionRestartingEventArgs(e.LastException));
        }
        
        public void Pause()
        {
            // Kinda a dirty hack, but the purpose is to at this point avoid the
            // SessionRestarting event from firing from the disconnect event.
            this.connManager.Disconnected -= this.connManager_Disconnected;

            // Pausing the connection comes before stopping the hub, the same order Stop uses.
            this.connManager.Pause();
            this.hub.Stop();
        }

        public void Resume()
        {
            // See the corresponding comment in the Pause() method
            this.connManager.Disconnected -= this.connManager_Disconnected;
            this.connManager.Disconnected += this.connManager_Disconnected;

            // The hub is started before the code chooses between resuming the connection and
            // starting it fresh.
            this.hub.Start();

            // A session the hub still treats as probably valid is resumed on the existing
            // connection; otherwise the connection manager starts over.
            if (this.hub != null && this.hub.IsSessionProbablyValid)
            {
                this.connManager.Resume();
            }
            else
            {
                this.connManager.Start();
            }
        }

        public void Stop()
        {
            this.connManager.Stop();
            this.hub.Stop();
        }

        private void hub_QueueTimedOut(object sender, QueueTimedOutEventArgs e)
        {
            // A timed-out queue is reported as a restart, with a new TimeoutException in place of
            // a captured error.
            if (this.SessionRestarting != null)
                this.SessionRestarting(this, new HubManagerSessionRestartingEventArgs(new TimeoutException()));
        }

        private void hub_OnSessionInitFinished(object sender, HubSessionInitFinishedEventArgs e)
        {
            // Passes on the end point from the hub's session-init event as SessionStarted.
            if (this.SessionStarted != null)
                this.SessionStarted(this, new HubManagerSessionStartedEventArgs(e.EndPoint));
        }

        public event EventHandler<HubManagerSessionStartedEventArgs>        SessionStarted;
        public event EventHandler<HubManagerSessionRestartingEventArgs>     SessionRestarting;
    }
}

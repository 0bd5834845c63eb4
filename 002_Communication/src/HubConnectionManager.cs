using System;
using System.Net.Sockets;
using Common;
using Communication.Events;
using Common.Exceptions;

namespace Communication
{
    /// <summary>
    /// Manages connection to hub which includes handling disconnect exceptions and reconnecting in the case that 
    /// connection is lost.
    /// </summary>
    /// <remarks>When connection is established and running starts IHub will send the data in the queue.</remarks>
    public class HubConnectionManager : IHubConnectionManager
    {
        private IHubConnector connector;
        private IHub hub;
        private IScheduler reconnectScheduler;
        private object thisLock = new object();
        private volatile bool running;

        /// <summary>
        /// Raised when the connection to the hub is lost or could not be made.
        /// </summary>
        public event EventHandler<DisconnectEventArgs> Disconnected;
        /// <summary>
        /// Raised when connected to hub.
        /// </summary>
        private event EventHandler<ConnectEventArgs> Connected;

        public HubConnectionManager(IHubConnector connector, IHub hub, IScheduler scheduler)
        {
            this.connector = connector;
            this.hub = hub;
            reconnectScheduler = scheduler;
            this.connector.ConnectFinished += 
                new EventHandler<ConnectFinishedEventArgs>(connector_ConnectFinished);

            this.hub.QueueTimedOut +=
                new EventHandler<QueueTimedOutEventArgs>(hub_QueueTimedOut);
        }

        protected virtual void preConnect() { }
        protected virtual void postConnect() { }

        /// <summary>
        /// Called by scheduler.
        /// </summary>
        private void connect()
        {
            // Snapshot running under the lock so the lock is not held through the blocking connect
            // below.
            bool run = false;
            lock (thisLock)
            {
                run = running;
            }

            if (run)
            {
                preConnect();
                
                // do the synchronous opening of connection
                try
                {
                    // Blocks the scheduler thread until the attempt ends; failures are reported
                    // through Disconnected here, and ConnectFinished handles any rescheduling.
                    connector.Connect(true, true).Wait();
                }
                catch (Exception e)
                {
                    if (Disconnected != null)
                        Disconnected(this, new DisconnectEventArgs(e));
                }

                postConnect();
            }
        }

        /// <summary>
        /// A queue timeout is treated as a lost connection and triggers a reconnect only while
        /// running.
        /// </summary>
        private void hub_QueueTimedOut(object sender, QueueTimedOutEventArgs e)
        {
            lock (thisLock)
            {
                if (running)
                {
                    if (Disconnected != null)
                        Disconnected(this, new DisconnectEventArgs(new TimeoutException("Queue timed out")));

                    // Schedule a reconnect.
                    reconnectScheduler.Schedule(new Schedulable(connect));
                }
            }
        }

        /// <summary>
        /// Handle HubConnector connect finished event.
        /// </summary>
        private void connector_ConnectFinished(object sender, ConnectFinishedEventArgs e)
        {
            IHubConnection hubConnection = connector.Connection;
            // The hub gets the connection even when it is null, so it stops using a stale one
            // after a failed attempt.
            hub.Connection = hubConnection;
            if (hubConnection == null)
            {
                // pass it on
                lock (thisLock)
                {
                    if (Disconnected != null)
                        Disconnected(this, new DisconnectEventArgs(e.LastException));

                    // After Stop no retry is scheduled, so the retry loop ends at the next
                    // failure.
                    if (running)
                    {
                        // still running, so reschedule the connect attempt.
                        reconnectScheduler.Schedule(new Schedulable(connect));
                    }
                }
            }
            else
            {
                if (Connected != null)
                    Connected(this, new ConnectEventArgs(hubConnection));
                
                // Subscribed per connection and removed in connection_Disconnected, so old
                // connections do not keep calling back.
                hubConnection.Disconnected += 
                    new EventHandler<DisconnectEventArgs>(connection_Disconnected);
            }
        }

        /// <summary>
        /// The connection disconnected. Deal with this.
        /// </summary>
        private void connection_Disconnected(object sender, DisconnectEventArgs e)
        {
            // Remember to unregister
            (sender as IHubConnection).Disconnected -= 
                new EventHandler<DisconnectEventArgs>(connection_Disconnected);
            // The hub lets go of the lost link, so it no longer reads as connected.
            if (sender == connector.Connection)
                hub.Connection = null;
			
            // Raise event for app
            lock (thisLock)
            {
                if (Disconnected != null)
                    Disconnected(this, new DisconnectEventArgs(e.LastException));

                if (running)
                {
                    // Try reconnecting through the scheduler
                    reconnectScheduler.Schedule(new Schedulable(connect));
                }
            }
        }
		
		/// <summary>
        /// Starts the connection manager up.
		/// </summary>
        public void Start()
		{
            lock (thisLock)
            {
                // Repeated Start calls while running do not queue extra connect attempts.
                if (!running)
                {
                    running = true;
                    reconnectScheduler.Schedule(new Schedulable(connect));
                }
            }
        }

        /// <summary>
        /// Pause.
        /// </summary>
        public void Pause()
        {
            Stop();
        }

        /// <summary>
        /// Resume.
        /// </summary>
        public void Resume()
        {
            // Unlike Start, this schedules a connect only when the hub has no link, as when it was
            // lost or not made while paused.
            lock (thisLock)
            {
                if (!running)
                {
                    running = true;
                    if (!hub.IsConnected)
                        reconnectScheduler.Schedule(new Schedulable(connect));
                }
            }
        }

        /// <summary>
        /// Stop.
        /// </summary>
        public void Stop()
        {
            lock (thisLock)
            {
                // Does not close the current connection; it only stops future reconnects and makes
                // pending connect calls do nothing.
                running = false;
            }
        }

    }
}

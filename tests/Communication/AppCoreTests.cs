/*
 * Runs AppCore through session start, loss, restart, time-out, pause and stop against real session
 * parts. The test class is itself the factories and the connector, so each Connect makes a
 * FakeConnection, reports it finished and queues it for the test. NextSession then plays the hub's
 * side of a start: it expects G00 as the first line and answers H05. Both timers are FakeTimers,
 * so time-outs happen only when a test calls Fire.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Communication;
using Communication.Events;
using Communication.Parsing;
using Xunit;
using Hub = Communication.Hub;
using IHub = Communication.IHub;
using IHubFactory = Communication.IHubFactory;
using ITimer = Communication.ITimer;

namespace CommunicationTests
{
    /// <summary>
    /// AppCore over the session parts as AppBase joins them (HubManager, HubConnectionManager with
    /// the Scheduler, Hub); only the connector and the connections are test doubles.
    /// </summary>
    public class AppCoreTests : IHubManagerFactory, IHubConnectionManagerFactory, IHubFactory, IHubConnector
    {
        /// <summary>
        /// Connections queue here so a test can wait up to three seconds for the next one.
        /// </summary>
        private readonly BlockingCollection<FakeConnection> connections = new BlockingCollection<FakeConnection>();

        public IHubManager Create(Common.EndPoint ep, byte[] clientKey) { return new HubManager(this, this, ep, clientKey); }
        public IHubConnectionManager Create(IHub hub, Common.EndPoint endPoint, byte[] clientKey) { return new HubConnectionManager(this, hub, new Scheduler()); }
        /// <summary>
        /// The Hub's id mapper is shared with its response parser.
        /// </summary>
        public IHub Create() { var ids = new IdMapper(); return new Hub(60000, 60000, 120000, 120, ids, new HubResponseParser(ids), null, _ => { }, _ => { }); }

        public IHubConnection Connection { get; private set; }
        public event EventHandler<ConnectFinishedEventArgs> ConnectFinished;
        public Task Connect(bool discover, bool internet)
        {
            var connection = new FakeConnection();
            // Connection is set before ConnectFinished is raised, so its handlers already see the
            // new connection.
            Connection = connection;
            ConnectFinished(this, new ConnectFinishedEventArgs(null));
            connections.Add(connection);
            return Task.CompletedTask;
        }

        private class FakeTimer : ITimer
        {
            public bool On;
            /// <summary>
            /// Only the Enabled value is kept, in On, so tests can check whether AppCore has armed
            /// the timer.
            /// </summary>
            public bool Enabled { set { On = value; } }
            public event EventHandler<EventArgs> Elapsed;
            /// <summary>
            /// Raises Elapsed on the calling thread, as if the time had run out.
            /// </summary>
            public void Fire() { Elapsed(this, EventArgs.Empty); }
        }

        private FakeConnection NextSession()
        {
            FakeConnection connection;
            // Fails the test if no connection comes within three seconds.
            Assert.True(connections.TryTake(out connection, 3000));
            Assert.Equal("G00\r", connection.Next());
            connection.Reply(HubSession.H05);
            return connection;
        }

        [Fact]
        public void SessionStartsOnTheHubManagersEventsAndRestartsAfterALostConnection()
        {
            var sessionTimer = new FakeTimer();
            var startTimer = new FakeTimer();
            var core = new AppCore(this, sessionTimer, startTimer, null);
            var started = new SemaphoreSlim(0);
            var timedOut = 0;
            core.SessionStarted += (s, e) => started.Release();
            core.SessionTimeOut += (s, e) => timedOut++;
            var endPoint = new Common.EndPoint(System.Net.IPAddress.Loopback, 27779, "102000000042");
            Assert.Equal(AppCoreState.SessionStopped, core.State);

            // Start arms the start timer and makes the Hub and the business logic objects before
            // any connection answers.
            core.Start(endPoint, new byte[16]);
            Assert.Equal(AppCoreState.SessionStarting, core.State);
            Assert.True(startTimer.On);
            Assert.NotNull(core.Hub);
            Assert.NotNull(core.BusinessLogicObjects);

            var connection = NextSession();
            Assert.True(started.Wait(3000));
            Assert.Equal(AppCoreState.SessionStarted, core.State);
            Assert.False(startTimer.On);
            Assert.Equal(endPoint, core.EndPoint);

            // A dropped connection arms the session timer and starts a new connect at once.
            connection.Drop();
            Assert.Equal(AppCoreState.SessionRestarting, core.State);
            Assert.True(sessionTimer.On);
            connection = NextSession();
            Assert.True(started.Wait(3000));
            Assert.Equal(AppCoreState.SessionStarted, core.State);
            Assert.False(sessionTimer.On);

            // A restart that outlasts the session timer is told to the app as a time-out.
            connection.Drop();
            // Firing the session timer before the restart completes turns it into a time-out,
            // raised once, and LastException keeps the error with message "lost".
            sessionTimer.Fire();
            Assert.Equal(AppCoreState.SessionRestartingAfterTimeout, core.State);
            Assert.Equal(1, timedOut);
            Assert.Equal("lost", core.LastException.Message);
            NextSession();
            Assert.True(started.Wait(3000));

            // Pausing keeps the connection, so resuming goes straight back to started.
            core.Pause();
            Assert.Equal(AppCoreState.SessionPausedConnected, core.State);
            core.Resume();
            Assert.Equal(AppCoreState.SessionStarted, core.State);
            core.Stop();
            Assert.Equal(AppCoreState.SessionStopped, core.State);
            // Stop drops the Hub.
            Assert.Null(core.Hub);
        }

        [Fact]
        public void LinkLostWhilePausedIsMadeAgainOnResume()
        {
            var core = new AppCore(this, new FakeTimer(), new FakeTimer(), null);
            var started = new SemaphoreSlim(0);
            core.SessionStarted += (s, e) => started.Release();
            core.Start(new Common.EndPoint(System.Net.IPAddress.Loopback, 27779, "102000000042"), new byte[16]);
            var connection = NextSession();
            Assert.True(started.Wait(3000));

            core.Pause();
            // The link dies while paused; Resume makes a new connection, which again opens with
            // G00.
            connection.Drop();
            core.Resume();
            Assert.True(connections.TryTake(out connection, 3000));
            Assert.Equal("G00\r", connection.Next());
            core.Stop();
        }

        [Fact]
        public void FirstStartThatTimesOutKeepsTrying()
        {
            var startTimer = new FakeTimer();
            var core = new AppCore(this, new FakeTimer(), startTimer, null);
            Exception failed = null;
            core.SessionInitialStartFailed += (s, e) => failed = core.LastException;
            core.Start(new Common.EndPoint(System.Net.IPAddress.Loopback, 27779, "102000000042"), new byte[16]);
            FakeConnection connection;
            Assert.True(connections.TryTake(out connection, 3000));

            // The start timer runs out before H05 arrives: the first-start failure is raised with
            // a TimeoutException, and AppCore keeps trying on the same connection.
            startTimer.Fire();
            Assert.Equal(AppCoreState.SessionRestartingInitially, core.State);
            Assert.IsType<TimeoutException>(core.LastException);
            Assert.Same(core.LastException, failed);
            Assert.Equal("G00\r", connection.Next());
            connection.Reply(HubSession.H05);
            // State is polled for up to three seconds rather than read once after the reply.
            Assert.True(SpinWait.SpinUntil(() => core.State == AppCoreState.SessionStarted, 3000));
            core.Stop();
        }
    }
}

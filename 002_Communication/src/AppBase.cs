/*
 * Builds the application's session core and supplies the factories it needs. The core is given
 * this object as both its hub manager factory and its business logic factory, together with a 120
 * s session timer and a 30 s start timer. When the core reports a session starting, the subclass
 * stores the endpoint, the core's business logic objects are registered in BusinessLogic.Globals,
 * and the hub logic's new client key event is hooked. A session timeout is passed on as
 * FrameworkBecameUnavailable. Hub managers are created per endpoint: a demo endpoint gets an
 * in-process manager whose hub replays a fixed set of objects, and any other endpoint gets a
 * HubManager that is handed this object for its first two arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using BusinessLogic;
using Common;
using Common.Exceptions;
using Communication.Events;
using Communication.Parsing;

namespace Communication
{
    /// <summary>
    /// Subclasses decide where the endpoint is kept and how hubs and connection managers are built;
    /// the rest of the session wiring is fixed here.
    /// </summary>
    public abstract class AppBase : IHubConnectionManagerFactory, IHubFactory, IBusinessLogicObjectsFactory, IHubManagerFactory
    {
        public readonly AppCore Core;

        public string HubCommandSetVersion
        {
            get { return Globals.HubCommandSetVersion; }
        }

        public string AppCommandSetVersion
        {
            get { return Globals.AppCommandSetVersion; }
        }

        public string ConnectionType
        {
            // Requires an endpoint on the core: AppCore clears EndPoint to null when it enters the
            // stopped state, and this getter reads Global from it without a check.
            get { return Core.EndPoint.Global ? "internet" : "local"; }
        }

        protected AppBase()
        {
            // The handler only writes the exception and its stack trace to the console.
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
            // Argument order matters: AppCore takes the hub manager factory, then the session
            // timer used while restarting (120 s), then the start timer used while starting (30
            // s), then the business logic factory.
            Core = new AppCore(this, new SessionTimer(120000), new SessionTimer(30000), this);
            // Subscribed after construction; the core begins in the stopped state and raises
            // nothing until Start is called on it.
            Core.SessionTimeOut += Core_SessionTimeOut;
            Core.SessionStarting += Core_SessionStarting;
        }

        private void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            var e = (Exception)args.ExceptionObject;
            Console.WriteLine("=== WelraRen === Unhandled exception caught:\n {0}\n{1}", e, e.StackTrace);
        }

        /// <summary>
        /// Runs inside AppCore's lock, because the core raises SessionStarting while holding it.
        /// The core has already stored the new business logic objects, so Core.BusinessLogicObjects
        /// and e.BusinessLogicObjects are the same instance here.
        /// </summary>
        private void Core_SessionStarting(object sender, AppCoreSessionStartingEventArgs e)
        {
            SetEndPoint(e.EndPoint);
            BusinessLogic.Globals.Init(
                Core.BusinessLogicObjects.CurrentHubLogic,
                Core.BusinessLogicObjects.CurrentZoneLogic,
                Core.BusinessLogicObjects.CurrentComponentLogic,
                Core.BusinessLogicObjects.CurrentOverrideLogic,
                Core.BusinessLogicObjects.CurrentWeekProfileLogic);

            // Subscribed on each session start to that session's hub logic object, so every
            // session's key events reach the subclass.
            e.BusinessLogicObjects.CurrentHubLogic.NewClientEncryptionKey += CurrentHubLogic_NewClientEncryptionKey;
        }

        public bool DemoMode
        {
            // True only when the subclass's current endpoint is a DemoModeEndPoint; a null
            // endpoint gives false.
            get { return GetEndPoint() is DemoModeEndPoint; }
        }

        public event EventHandler FrameworkBecameUnavailable;

        private void Core_SessionTimeOut(object sender, EventArgs e)
        {
            // The core raises a session timeout when restarting has not succeeded within the
            // session timer interval, and again on each later failure, so listeners may be
            // notified more than once.
            OnFrameworkBecameUnavailable();
        }

        private void OnFrameworkBecameUnavailable()
        {
            // Copied to a local so an unsubscribe on another thread between the check and the call
            // can't leave a null delegate to invoke.
            var handler = FrameworkBecameUnavailable;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected abstract void CurrentHubLogic_NewClientEncryptionKey(object sender, NewClientEncryptionKeyEventArgs e);

        protected abstract void SetEndPoint(EndPoint endPoint);

        protected abstract EndPoint GetEndPoint();

        public abstract IHubConnectionManager Create(IHub hub, EndPoint endPoint, byte[] clientKey);

        public abstract IHub Create();

        /// <summary>
        /// Builds the hub from stored state, replacing missing parts with empty ones; the two save
        /// callbacks are passed through to the Hub unchanged.
        /// </summary>
        protected IHub CreateHub(IIdMapper<EntityType> idMapping, ConcurrentQueue<HubCommand> initialMessageQueue, Action<IIdMapper<EntityType>> SaveIdMappingMethod, Action<ConcurrentQueue<HubCommand>> SaveMessageQueueMethod)
        {
            if (initialMessageQueue == null)
            {
                initialMessageQueue = new ConcurrentQueue<HubCommand>();
            }
            else
            {
                Console.Write("Read {0} messages from stored message queue: ", initialMessageQueue.Count);
                // A single null entry discards the whole stored queue, not just that entry.
                // Example: a stored queue of A, null, B logs A, then the error, and the Hub starts
                // with an empty queue, so none of the three are kept.
                foreach (HubCommand command in initialMessageQueue.ToArray())
                {
                    if (command == null)
                    {
                        Console.WriteLine("ERROR: message in stored queue was null. Resetting queue.");
                        initialMessageQueue = new ConcurrentQueue<HubCommand>();
                        break;
                    }

                    Console.Write(command.Operation + ", ");
                }

                Console.WriteLine();
            }

            if (idMapping == null)
            {
                // The same mapper instance goes to both the Hub and its response parser, so ids
                // mapped through one are visible to the other.
                idMapping = new IdMapper();
            }
            else
            {
                Console.WriteLine(idMapping);
            }

            return new Hub(5000, 10000, 120000, 120, idMapping, new HubResponseParser(idMapping), initialMessageQueue, SaveIdMappingMethod, SaveMessageQueueMethod);
        }

        public IHubManager Create(EndPoint ep, byte[] clientKey)
        {
            // Type test on the endpoint: only DemoModeEndPoint instances get the in-process
            // manager, and the client key is not passed to it.
            if (ep is DemoModeEndPoint)
            {
                return new DemoHubManager(ep);
            }
            else
            {
                return new HubManager(this, this, ep, clientKey);
            }
        }

        /// <summary>
        /// Session manager for demo mode, with no connection, timers or restarts; Start runs the
        /// whole session start synchronously on the caller's thread.
        /// </summary>
        private class DemoHubManager : IHubManager
        {
            private readonly EndPoint endPoint;
            private DemoHub hub;
            private BusinessLogicObjects blObjects;

            public DemoHubManager(EndPoint endPoint)
            {
                this.endPoint = endPoint;

                // Each manager builds its own hub and fresh empty stores, so every demo session
                // starts from the same fixed data.
                hub = new DemoHub();
                var data = new DataStoreObjects();
                blObjects = new BusinessLogicObjects(data, hub);
            }

            public void Start()
            {
                // Order is required here. SessionStarting is raised first so the core can take the
                // hub and business logic objects. The hub then replays its objects. Finally
                // SessionStarted lets the core leave the starting state, which turns off its 30 s
                // start timer.
                var startingHandler = SessionStarting;
                if (startingHandler != null)
                {
                    startingHandler(this, new HubManagerSessionStartingEventArgs(endPoint, hub, blObjects));
                }

                // The replay happens synchronously here, so MessageReceived handlers must be
                // attached before this call to see the objects, and all of them arrive before
                // SessionStarted.
                hub.Start();

                var startedHandler = SessionStarted;
                if (startedHandler != null)
                {
                    startedHandler(this, new HubManagerSessionStartedEventArgs(endPoint));
                }
            }

            /// <summary>
            /// Pause, Resume and Stop have nothing to release because the demo keeps no connection.
            /// </summary>
            public void Pause()
            {
            }

            public void Resume()
            {
            }

            public void Stop()
            {
            }

            public event EventHandler<HubManagerSessionStartingEventArgs> SessionStarting;
            public event EventHandler<HubManagerSessionStartedEventArgs> SessionStarted;
            public event EventHandler<HubManagerSessionRestartingEventArgs> SessionRestarting;

            /// <summary>
            /// Fake hub that always reports itself connected, with an empty queue and no network
            /// activity.
            /// </summary>
            private class DemoHub : IHub, IRemoteHub
            {
                public event EventHandler<HubResponseReceivedEventArgs> MessageReceived;

                /// <summary>
                /// Only commands whose Operation is X03 get an answer; every other command is
                /// dropped silently.
                /// </summary>
                public void Send(HubCommand command)
                {
                    if (command.Operation == "X03")
                    {
                        var im = new IdMapper();
                        // A fresh IdMapper is used for each command, so no mapping is kept between
                        // calls.
                        var commandStructure = command.Item.GetCommandStructure(im);
                        var pairingResult = CommandFactory.Component.Create(commandStructure, true);
                        var response = new HubResponse("Y03", pairingResult);
                        // The reply is delivered about 5 s later on a thread-pool thread, so
                        // MessageReceived handlers run off the caller's thread and after Send has
                        // returned.
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            Thread.Sleep(5000);
                            handleMessageReceived(response);
                        });
                    }
                }

                private void handleMessageReceived(HubResponse response)
                {
                    var handler = MessageReceived;
                    if (handler != null) handler(this, new HubResponseReceivedEventArgs(response));
                }

                /// <summary>
                /// Key generation and Stop throw NotSupportedException, so callers must not use
                /// them in demo mode.
                /// </summary>
                public byte[] GenerateEncryptionKey()
                {
                    throw new NotSupportedException();
                }

                public IHubConnection Connection
                {
                    set { }
                }

                public event EventHandler<QueueTimedOutEventArgs> QueueTimedOut;
                public event EventHandler<HubSessionInitFinishedEventArgs> OnSessionInitFinished;

                public bool IsConnected
                {
                    get { return true; }
                }

                public bool IsMessageQueueEmpty
                {
                    get { return true; }
                }

                public bool IsOnlyOverridesInMessageQueue
                {
                    get { return true; }
                }

                public bool CleanObsoleteMessagesFromQueue()
                {
                    return false;
                }

                /// <summary>
                /// Objects are built in dependency order: zones need the week profile's Id and
                /// components need zone Ids, so each must exist before the next one refers to it.
                /// </summary>
                private List<HubResponse> makeGetAllResponses()
                {
                    var result = new List<HubResponse>();
                    var im = new IdMapper();

                    // Create week profile 1
                    var parser = new WeekProfileParser(im);
                    var weekProfileResponse = parser.Parse("H03 0 Default 00000,06001,08000,15001,23000,00000,06001,08000,15001,23000,00000,06001,08000,15001,23000,00000,06001,08000,15001,23000,00000,06001,08000,15001,00000,07001,00000,07001,23000");
                    // The parsed item must be an IWeekProfile; the as-cast would otherwise give
                    // null and the zones' use of weekProfile1.Id would throw.
                    var weekProfile1 = weekProfileResponse.Item as IWeekProfile;

                    result.Add(new HubResponse("H03", weekProfile1));

                    // Create zone 1
                    var zone1 = CommandFactory.Zone.Create(weekProfile1.Id);
                    zone1.ActiveOverrideId = Guid.Empty;
                    zone1.AllowOverride = true;
                    zone1.ComfortTemperature = 22;
                    zone1.EcoTemperature = 15;
                    zone1.Name = "Kitchen";

                    // Zones are added in the order they are built, after the week profile they
                    // reference.
                    result.Add(new HubResponse("H01", zone1));

                    // Create zone 4
                    var zone4 = CommandFactory.Zone.Create(weekProfile1.Id);
                    zone4.ActiveOverrideId = Guid.Empty;
                    zone4.AllowOverride = false;
                    zone4.ComfortTemperature = 22;
                    zone4.EcoTemperature = 15;
                    zone4.Name = "Living room";

                    result.Add(new HubResponse("H01", zone4));

                    // Create zone 5
                    var zone5 = CommandFactory.Zone.Create(weekProfile1.Id);
                    zone5.ActiveOverrideId = Guid.Empty;
                    zone5.AllowOverride = false;
                    zone5.ComfortTemperature = 24;
                    zone5.EcoTemperature = 17;
                    zone5.Name = "Bathroom";

                    result.Add(new HubResponse("H01", zone5));

                    // Create component 1 in kitchen zone
                    var component = CommandFactory.Component.Create("168112121111");
                    component.ActiveOverrideId = Guid.Empty;
                    component.Name = "Kitchen heater 1";
                    component.ZoneId = zone1.Id;
                    component.Status = Status.Normal;
                    component.ReverseOnOff = false;

                    result.Add(new HubResponse("H02", component));

                    // Create component 2 in kitchen zone
                    component = CommandFactory.Component.Create("184112121123");
                    component.ActiveOverrideId = Guid.Empty;
                    component.Name = "Kitchen heater 2";
                    component.ZoneId = zone1.Id;
                    component.Status = Status.Normal;
                    component.ReverseOnOff = false;

                    result.Add(new HubResponse("H02", component));

                    // Create component 1 in living room zone
                    component = CommandFactory.Component.Create("168112121112");
                    component.ActiveOverrideId = Guid.Empty;
                    component.Name = "Living room heater 1";
                    component.ZoneId = zone4.Id;
                    component.Status = Status.Normal;
                    component.ReverseOnOff = false;

                    result.Add(new HubResponse("H02", component));

                    // Create component 2 in living room zone
                    component = CommandFactory.Component.Create("198112121123");
                    component.ActiveOverrideId = Guid.Empty;
                    component.Name = "Living room heater 2";
                    component.ZoneId = zone4.Id;
                    component.Status = Status.Normal;
                    component.ReverseOnOff = false;

                    result.Add(new HubResponse("H02", component));

                    // Create component 1 in bathroom zone
                    component = CommandFactory.Component.Create("200112121123");
                    component.ActiveOverrideId = Guid.Empty;
                    component.Name = "Floor heating";
                    component.ZoneId = zone5.Id;
                    component.Status = Status.Normal;
                    component.ReverseOnOff = false;

                    result.Add(new HubResponse("H02", component));

                    // Create switch
                    component = CommandFactory.Component.Create("234112121123");
                    component.ActiveOverrideId = Guid.Empty;
                    component.Name = "Pridato SWITCH";
                    // This component is tied to a zone only as its temperature source, through
                    // TemperatureSensorForZoneId, not through ZoneId.
                    component.TemperatureSensorForZoneId = zone4.Id;
                    component.Status = Status.Normal;
                    component.ReverseOnOff = false;
                    component.Temperature = "22";

                    result.Add(new HubResponse("H02", component));
                    // The same component object is sent twice, once under H02 and once under Y02.
                    result.Add(new HubResponse("Y02", component));

                    // Create hub
                    var hub = CommandFactory.Hub.Create();
                    hub.ActiveOverrideId = Guid.Empty;
                    hub.DefaultAwayOverrideLength = 300;
                    hub.Name = "Demo hub";
                    hub.Snr = "102000000000";
                    hub.HardwareVersion = "11123610";
                    hub.SoftwareVersion = "65";
                    hub.ProductionDate = new DateTime(2014, 10, 01);

                    // The hub comes last, so it is the final response replayed by Start.
                    result.Add(new HubResponse("H05", hub));

                    return result;
                }

                public void Start()
                {
                    // Responses are raised one by one, in list order, on the calling thread.
                    foreach (var response in makeGetAllResponses())
                    {
                        handleMessageReceived(response);
                    }
                }

                public void Stop()
                {
                    throw new NotSupportedException();
                }

                public bool IsSessionProbablyValid
                {
                    get { return true; }
                }

                public bool IsNetworkActivity
                {
                    get { return false; }
                }

                public event EventHandler OnNetworkActivityStarted;
                public event EventHandler OnNetworkActivityStopped;
            }
        }
    }
}

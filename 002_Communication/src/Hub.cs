/*
 * Keeps an ordered outgoing queue of hub commands and sends them one at a time over the current
 * connection. Each head command stays in the queue until a reply matching it arrives. A background
 * loop started by Start polls the queue, Send adds commands, and onMessageReceived matches replies
 * against the head, dequeues it and forwards other replies to subscribers. Queue, timer and
 * connection state share one lock, and changes to the queue and id mapping are handed to the
 * injected save callbacks. The receive handler and the reply-timeout path use timers that only
 * Start creates.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using BusinessLogic;
using Common;
using Common.Exceptions;
using Communication.Events;
using Timer = System.Timers.Timer;

namespace Communication
{
    public class Hub : IHub, IRemoteHub
    {
        /// <summary>
        /// Guards queue replacement, answerPending, the connection and the timers. Monitor locks
        /// are reentrant, so the connection setter and the cleaning methods can nest inside one
        /// another while holding it.
        /// </summary>
        private readonly object thisLock = new object();
        /// <summary>
        /// keepAliveInterval, queueTimeout and connectionUnavailableTimeout are used directly as
        /// System.Timers intervals, so they are in milliseconds. hubMessageAgeLimitMinutes is in
        /// minutes.
        /// </summary>
        private readonly int keepAliveInterval;
        private readonly int queueTimeout;
        private readonly int connectionUnavailableTimeout;
        private readonly int hubMessageAgeLimitMinutes;

        /// <summary>
        /// Wakes the ProcessQueue loop early. Send, the connection setter and Stop set it;
        /// otherwise the loop polls every 10 ms.
        /// </summary>
        private readonly AutoResetEvent maybeSendEvent = new AutoResetEvent(false);
        private IIdMapper<EntityType> idMapper;
        /// <summary>
        /// The cleaning methods replace this queue with a new instance instead of editing it. It is
        /// volatile so lock-free readers such as IsMessageQueueEmpty see the newest instance. The
        /// head stays queued until its reply is matched.
        /// </summary>
        private volatile ConcurrentQueue<HubCommand> outMessageQueue;
        private IHubConnection connection;
        private volatile bool running;
        /// <summary>
        /// True from the moment the head is sent until its reply is dequeued, the reply timer fires
        /// or the connection changes. While it is true ProcessQueue sends nothing else, so at most
        /// one command is in flight.
        /// </summary>
        private bool answerPending;
        private Timer keepAliveTimer;
        private Timer queueTimer;
        private Timer connectionUnavailableTimer;
        private IHubResponseParser parser;

        /// <summary>
        /// Invoked under thisLock with the live mapper and queue, so the owner can persist them;
        /// these are the same instances the hub keeps using.
        /// </summary>
        private Action<IIdMapper<EntityType>> SaveIdMappingMethod;
        private Action<ConcurrentQueue<HubCommand>> SaveMessageQueueMethod;

        #region events
        public event EventHandler<HubResponseReceivedEventArgs> MessageReceived;
        public event EventHandler<HubSessionInitFinishedEventArgs> OnSessionInitFinished;
        private EventHandler<ConnectionUnavailableEventArgs> ConnectionUnavailable;
        public event EventHandler<QueueTimedOutEventArgs> QueueTimedOut;
        #endregion

        public bool IsConnected
        {
            get 
            {
                return connection != null;
            }
        }

        private bool isConnectionUnavailable;
        private bool IsConnectionUnavailable
        {
            set
            {
                isConnectionUnavailable = value;
            }
        }

        #region QueueChecks

        /// <summary>
        /// Protocol messages such as keepalives count as nothing, so a queue holding only those
        /// reports empty. The All check alone would already return true for a truly empty queue.
        /// </summary>
        public bool IsMessageQueueEmpty
        {
            get { 
                bool res = false;
                if (outMessageQueue.Count == 0)
                {
                    res = true;
                }
                if (outMessageQueue.All(hubCommand => hubCommand.IsOperationAProtocolMessage()))
                {
                    res = true;
                }
                return res;
            }
        }

        /// <summary>
        /// All returns true on an empty sequence, so an empty queue also reports true here.
        /// </summary>
        public bool IsOnlyOverridesInMessageQueue
        {
            get {
                bool res = false;
                if (outMessageQueue.All(hubCommand => (hubCommand.IsOperationAboutOverride() || hubCommand.IsOperationAProtocolMessage())))
                {
                    res = true;
                }
                return res;
            }
        }

        private bool isAnyOverrideMessagesInQueue
        {
            get
            {
                bool res = false;
                if (outMessageQueue.Any(hubCommand => hubCommand.IsOperationAboutOverride()))
                {
                    res = true;
                }
                return res;
            }
        }

        #endregion

        #region queue cleaning

        /// <summary>
        /// Removes all overrides
        /// </summary>
        /// <returns>True if overrides where removed from queue</returns>
        public bool CleanObsoleteMessagesFromQueue()
        {
            Console.WriteLine("Clean Obsolete Messages");

            bool removedOverrides;

            lock (thisLock)
            {
                removedOverrides = isAnyOverrideMessagesInQueue;
                // A removed head no longer waits for its reply, so the next command may go.
                HubCommand head;
                if (answerPending && outMessageQueue.TryPeek(out head) && (head.IsOperationAboutOverride() || head.IsOperationAProtocolMessage()))
                {
                    queueTimer.Stop();
                    answerPending = false;
                }
                outMessageQueue = new ConcurrentQueue<HubCommand>(outMessageQueue.Where(hubCommand => !hubCommand.IsOperationAboutOverride() && ! hubCommand.IsOperationAProtocolMessage()));
                SaveIdMappingAndMessageQueue();
            }

            return removedOverrides;
        }
        
        /// <summary>
        /// Keeps non-override commands in their order, then appends only the newest hub override
        /// and the newest zone override for each TargetId. Example: [A, zone1 x, B, zone1 y, zone2
        /// z] becomes [A, B, zone1 y, zone2 z]. Zone override items must implement IOverride for
        /// the cast. This runs on every ProcessQueue pass that can send, so the save callbacks fire
        /// on each such pass.
        /// </summary>
        private void cleanExcessiveOverrideMessagesFromQueue()
        {
            lock (thisLock)
            {
                var tmpQueue = new ConcurrentQueue<HubCommand>(outMessageQueue.Where(hubCommand => !hubCommand.IsOperationAboutOverride()));
                HubCommand lastHubOverride = outMessageQueue.LastOrDefault(hubCommand => hubCommand.IsOperationAboutHubOverride());
                if (lastHubOverride != null)
                {
                    tmpQueue.Enqueue(lastHubOverride);
                }
                var zoneOverrides = outMessageQueue.Where(hubCommand => hubCommand.IsOperationAboutZoneOverride()).GroupBy(hubCommand => ((IOverride)hubCommand.Item).TargetId).ToArray();
                foreach (var zoneOverride in zoneOverrides)
                {
                    HubCommand lastZoneOverride = zoneOverride.LastOrDefault();
                    if (lastZoneOverride != null)
                    {
                        tmpQueue.Enqueue(lastZoneOverride);
                    }
                }
                outMessageQueue = tmpQueue;
                SaveIdMappingAndMessageQueue();

                
            }
        }

        private void cleanProtocolMessagesFromQueue()
        {
            Console.WriteLine("Clean Prootcol Messages");
            lock (thisLock)
            {
                outMessageQueue = new ConcurrentQueue<HubCommand>(outMessageQueue.Where(hubCommand => !hubCommand.IsOperationAProtocolMessage()));
                SaveIdMappingAndMessageQueue();
            }
        }

        private void cleanBlockingMessagesFromQueue()
        {
            Console.WriteLine("Clean Blocking Messages");
            lock (thisLock)
            {
                outMessageQueue = new ConcurrentQueue<HubCommand>(outMessageQueue.Where(hubCommand => !hubCommand.IsOperationABlockingMessage()));
                SaveIdMappingAndMessageQueue();
            }
        }

        /// <summary>
        /// IsMessageTooOld judges each command against ageLimitMinutes. The connection setter
        /// passes hubMessageAgeLimitMinutes.
        /// </summary>
        private void cleanTooOldMessagesFromQueue(int ageLimitMinutes)
        {
            Console.WriteLine("Clean too old messages");
            lock (thisLock)
            {
                outMessageQueue = new ConcurrentQueue<HubCommand>(outMessageQueue.Where(hubCommand => !hubCommand.IsMessageTooOld(ageLimitMinutes)));
                SaveIdMappingAndMessageQueue();
            }
        }
        #endregion

        /// <summary>
        /// Tears down the old connection first: it stops the reply timer, unsubscribes and clears
        /// answerPending, so a late reply on the old link cannot dequeue anything. A non-null value
        /// then drops protocol, too-old and blocking commands before G00 is prepended. Setting null
        /// is how the reply timeout disconnects. Everything runs under thisLock, so ProcessQueue
        /// cannot send before G00 is at the head.
        /// </summary>
        public IHubConnection Connection 
        { 
            set 
            {
                lock (thisLock)
                {
                    if (connection != null)
                    {
                        queueTimer.Stop();
                        connection.MessageReceived -= onMessageReceived;
                        connection = null;
                        answerPending = false;
                    }
                    connection = value;
                    if (connection != null)
                    {
                        cleanProtocolMessagesFromQueue();
                        cleanTooOldMessagesFromQueue(hubMessageAgeLimitMinutes);
                        cleanBlockingMessagesFromQueue();

                        connection.MessageReceived += onMessageReceived;
                        maybeSendEvent.Set();

                        // Every new session begins with G00, ahead of the commands kept from
                        // before; its H05 reply is what raises OnSessionInitFinished.
                        outMessageQueue = new ConcurrentQueue<HubCommand>(new[] { new HubCommand("G00", CommandDefinition.HubCommands.H05) }.Concat(outMessageQueue));
                    }                    
                }
            } 
        }

        private DateTime lastMessageReceivedFromHubTimestamp = new DateTime(0);
        /// <summary>
        /// Example: the last line arrived 30 s ago. That is invalid for a non-global endpoint
        /// (limit 25 s) but still valid for a global one (limit 115 s). Before any line arrives,
        /// the timestamp is tick zero, so a connected hub reports invalid.
        /// </summary>
        public bool IsSessionProbablyValid
        {
            get
            {
                bool isSessionProbablyValid = true;

                if(!IsConnected)
                {
                    isSessionProbablyValid = false;
                }
                else if(!connection.EndPoint.Global && (DateTime.Now > lastMessageReceivedFromHubTimestamp.AddSeconds(25)))
                {
                    isSessionProbablyValid = false;
                }
                else if(connection.EndPoint.Global && (DateTime.Now > lastMessageReceivedFromHubTimestamp.AddSeconds(115)))
                {
                    isSessionProbablyValid = false;
                }
                 
                return isSessionProbablyValid;
            }
        }

        /// <summary>
        /// True while any non-protocol command is queued, including a head still awaiting its
        /// reply.
        /// </summary>
        public bool IsNetworkActivity
        {
            get { return !IsMessageQueueEmpty; }
        }

        #region events
        public event EventHandler OnNetworkActivityStarted;
        public event EventHandler OnNetworkActivityStopped;
        #endregion

        /// <summary>
        /// Both callers raise these after leaving thisLock, so handlers run without the lock held.
        /// </summary>
        private void callNetworkActivityStarted()
        {
            Console.WriteLine("callNetworkActivityStarted");
            EventHandler handler = OnNetworkActivityStarted;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void callNetworkActivityStopped()
        {
            Console.WriteLine("callNetworkActivityStopped");
            EventHandler handler = OnNetworkActivityStopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// A null queue or id mapper is replaced with an empty one. No timers exist until Start.
        /// The connection starts out marked unavailable until an H05 reply arrives.
        /// </summary>
        public Hub(int keepAliveInterval, int queueTimeout, int connectionUnavailableTimeout, int hubMessageAgeLimitMinutes, IIdMapper<EntityType> initialIdMapper, IHubResponseParser parser, ConcurrentQueue<HubCommand> initialMessageQueue, Action<IIdMapper<EntityType>> SaveIdMappingMethod, Action<ConcurrentQueue<HubCommand>> SaveMessageQueueMethod)
        {
            if (initialMessageQueue == null)
            {
                initialMessageQueue = new ConcurrentQueue<HubCommand>();
            }

            if (initialIdMapper == null)
            {
                initialIdMapper = new IdMapper();
            }
            lastMessageReceivedFromHubTimestamp = new DateTime(0);
            this.keepAliveInterval = keepAliveInterval;
            this.queueTimeout = queueTimeout;
            this.connectionUnavailableTimeout = connectionUnavailableTimeout;
            this.hubMessageAgeLimitMinutes = hubMessageAgeLimitMinutes;
            this.idMapper = initialIdMapper;
            this.outMessageQueue = initialMessageQueue;
            this.parser = parser;
            this.SaveIdMappingMethod = SaveIdMappingMethod;
            this.SaveMessageQueueMethod = SaveMessageQueueMethod;
            IsConnectionUnavailable = true;
        }

        //No response was returned to a message in the queue within the given time.
        private void disconnectedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (thisLock)
            {
                // Going through the setter stops the timer, unsubscribes the handler and clears
                // answerPending. The unanswered head stays queued unless the next connection's
                // cleaning drops it.
                Connection = null;

                if (QueueTimedOut != null)
                {
                    QueueTimedOut(this, new QueueTimedOutEventArgs());
                }
            }
        }

        /// <summary>
        /// The timer is one-shot and is restarted on every received line. A keepalive therefore
        /// goes out only after keepAliveInterval of silence, and only when no reply is pending.
        /// Keepalives are protocol messages, so Send neither persists them nor raises network
        /// activity.
        /// </summary>
        private void keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (thisLock)
            {
                if (!answerPending && connection != null)
                {
                    Send( new HubCommand(CommandDefinition.ProtocolOperations.KEEPALIVE, CommandDefinition.HubProtocolCommands.OK));
                }
            }
        }

        /// <summary>
        /// Does nothing while already running. Creates three one-shot timers: the keepalive and
        /// unavailability timers start now, while the reply timer is armed only when a command is
        /// sent. ProcessQueue runs on a pool task until Stop clears running.
        /// </summary>
        public void Start()
        {
            lock (thisLock)
            {
                if (!running)
                {
                    running = true;
                    this.keepAliveTimer = new Timer
                    {
                        AutoReset = false,
                        Interval = keepAliveInterval,
                    };
                    this.keepAliveTimer.Elapsed += keepAliveTimer_Elapsed;
                    this.keepAliveTimer.Start();

                    queueTimer = new Timer
                    {
                        AutoReset = false,
                        Interval = queueTimeout,
                    };
                    queueTimer.Elapsed += disconnectedTimer_Elapsed;

                    connectionUnavailableTimer = new Timer
                    {
                        AutoReset = false,
                        Interval = connectionUnavailableTimeout,
                    };
                    connectionUnavailableTimer.Elapsed += connectionUnavailableTimer_Elapsed;
                    connectionUnavailableTimer.Start();
                    Task.Factory.StartNew(ProcessQueue);
                }
            }
        }

        /// <summary>
        /// Fires when connectionUnavailableTimeout passes without any incoming line, because
        /// onMessageReceived restarts this timer on each one.
        /// </summary>
        private void connectionUnavailableTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            IsConnectionUnavailable = true;
            if(ConnectionUnavailable != null)
            {
                ConnectionUnavailable(this, new ConnectionUnavailableEventArgs());
            }
        }


        /// <summary>
        /// Timers are stopped and unhooked, but the connection is left as set. Setting
        /// maybeSendEvent wakes the loop so it sees running as false and exits.
        /// </summary>
        public void Stop()
        {
            lock (thisLock)
            {
                if (running)
                {
                    running = false;
                    Console.WriteLine("Stopping Hub's keepalive timer and disconnected timer");
                    keepAliveTimer.Elapsed -= keepAliveTimer_Elapsed;
                    keepAliveTimer.Stop();
                    queueTimer.Stop();
                    queueTimer.Elapsed -= disconnectedTimer_Elapsed;

                    connectionUnavailableTimer.Stop();
                    connectionUnavailableTimer.Elapsed -= connectionUnavailableTimer_Elapsed;

                    maybeSendEvent.Set();
                }
            }
        }

        /// <summary>
        /// Stop-and-wait sender. On each pass with no reply pending and a connection set, it trims
        /// overrides, then serializes the head: its operation plus its item mapped through
        /// idMapper. It sends the head without dequeuing it; only dequeuePending removes it.
        /// Sending and arming the timer happen under thisLock, so a reply cannot be processed
        /// before answerPending is set.
        /// </summary>
        private void ProcessQueue()
        {
            do
            {
                HubCommand message = null;
                lock (thisLock)
                {
                    if (!answerPending && connection != null)
                    {
                        cleanExcessiveOverrideMessagesFromQueue();

                        if (outMessageQueue.TryPeek(out message))
                        {
                            using (CommandBuilder builder = new CommandBuilder())
                            {
                                builder.Add(message.Operation);
                                if (message.Item != null)
                                {
                                    builder.Add(message.Item.GetCommandStructure(idMapper));
                                }

                                ICommandContainer container = CommandContainerFactory.Create(builder.ToString(), Globals.CurrentEncoding);

                                connection.SendMessage(container.Bytes);

                                answerPending = true;
                                queueTimer.Stop();
                                // Blocking commands get a fixed 40 s reply window; all others use
                                // queueTimeout.
                                if(message.IsOperationABlockingMessage())
                                {
                                    queueTimer.Interval = 40 * 1000;
                                }
                                else
                                {
                                    queueTimer.Interval = queueTimeout;
                                }
                                queueTimer.Start();
                            }
                        }
                    }
                }
                // Waits at most 10 ms. The running check comes after each pass, so one pass always
                // runs.
                maybeSendEvent.WaitOne(10);
            }
            while (running);
        }

        /// <summary>
        /// Enqueues at the tail and persists, except for protocol messages.
        /// OnNetworkActivityStarted is raised on every non-protocol Send, not only when the queue
        /// was empty.
        /// </summary>
        public void Send(HubCommand command)
        {
            var tellQueueHasGainedPendingMessages = false;
            lock (thisLock)
            {
                outMessageQueue.Enqueue(command);
                SaveIdMappingAndMessageQueue(command);
                if (!command.IsOperationAProtocolMessage())
                {
                    tellQueueHasGainedPendingMessages = true;
                }
            }
            maybeSendEvent.Set();
            if(tellQueueHasGainedPendingMessages)
            {
                callNetworkActivityStarted();
            }
        }

        /// <summary>
        /// A protocol command's own enqueue or dequeue triggers no save. The queue passed on later
        /// saves can still contain such commands.
        /// </summary>
        private void SaveIdMappingAndMessageQueue(HubCommand command = null)
        {
            if (command != null && command.IsOperationAProtocolMessage())
            {
                return;
            }

            SaveIdMappingMethod.Invoke(idMapper);
            SaveMessageQueueMethod.Invoke(outMessageQueue);
        }

        /// <summary>
        /// Delegates to Encryption.GenerateKey and keeps nothing.
        /// </summary>
        public byte[] GenerateEncryptionKey()
        {
            return Encryption.GenerateKey();
        }

        /// <summary>
        /// Error and Match both dequeue the pending head; NonMatch leaves it waiting.
        /// </summary>
        enum ResponseType
        {
            Error,
            Match,
            NonMatch,
        }

        /// <summary>
        /// Any reply starting with E is an Error for whatever head is pending. Otherwise the
        /// response code must equal the one the command expects. When both sides carry items, the
        /// reply item must also derive from the command's item; the extra flag is true for S00, S01
        /// and S02. Missing items, or an exception during the comparison, count as Match.
        /// </summary>
        ResponseType tryMatch(HubCommand cmd, HubResponse resp)
        {
            if (resp.Response.StartsWith("E"))
            {
                return ResponseType.Error;
            }

            if (cmd.Response != resp.Response)
            {
                return ResponseType.NonMatch;
            }


            try
            {
                if (cmd.Item != null && resp.Item != null)
                {
                    if (resp.Response == CommandDefinition.HubCommands.S00 || 
                        resp.Response == CommandDefinition.HubCommands.S01 ||
                        resp.Response == CommandDefinition.HubCommands.S02)
                    {
                        return resp.Item.IsCreatedFromEntity(idMapper, cmd.Item, true) ? ResponseType.Match : ResponseType.NonMatch;
                    }
                    return resp.Item.IsCreatedFromEntity(idMapper, cmd.Item, false) ? ResponseType.Match : ResponseType.NonMatch;
                }
            }
            catch { }

            return ResponseType.Match;
        }

        /// <summary>
        /// Any failure while remapping becomes SellazaUnexpectedException. dequeuePending catches
        /// and ignores it, so the reply keeps its parsed item.
        /// </summary>
        private bool reMapSameEntity(ISellazaSerializable cmdEntity, ISellazaSerializable responseEntity)
        {
            try
            {
                if (cmdEntity != null && responseEntity != null)
                {
                    return cmdEntity.RemapToMatch(idMapper, responseEntity);
                }
                return false;
            }
            catch (Exception)
            {
                throw new SellazaUnexpectedException();
            }
        }

        /// <summary>
        /// Acts only while answerPending is set; a reply arriving when nothing was sent returns
        /// NonMatch and changes nothing. An Error reply also consumes the head, so the command is
        /// not retried.
        /// </summary>
        private ResponseType dequeuePending(HubResponse message)
        {
            var needToTellQueueHasZeroPendingMessages = false;
            ResponseType res = ResponseType.NonMatch;

            lock (thisLock)
            {
                HubCommand pending;

                if (outMessageQueue.TryPeek(out pending) && answerPending)
                {
                    res = tryMatch(pending, message);
                    if (res != ResponseType.NonMatch)
                    {

                        if (outMessageQueue.TryDequeue(out pending))
                        {
                            SaveIdMappingAndMessageQueue(pending);
                            
                            try
                            {
                                if (reMapSameEntity(pending.Item, message.Item))
                                {
                                    // After a successful remap, subscribers receive the command's
                                    // own item instance instead of the parsed copy.
                                    message.Item = pending.Item;
                                }
                            }
                            catch (SellazaUnexpectedException) { }

                            answerPending = false;

                            // Protocol-only leftovers count as empty, so OnNetworkActivityStopped
                            // can fire while a keepalive is still queued.
                            if(IsMessageQueueEmpty)
                            {
                                needToTellQueueHasZeroPendingMessages = true;
                            }
                        }
                    }
                }
            }
            if(needToTellQueueHasZeroPendingMessages)
            {
                callNetworkActivityStopped();
            }
            return res;
        }

        private void onMessageReceived(object sender, MessageReceiveEventArgs e)
        {            
            HubResponse response;

            // Set before classification, so even lines the parser drops keep
            // IsSessionProbablyValid true.
            lastMessageReceivedFromHubTimestamp = DateTime.Now;

            if (e.Message.StartsWith(CommandDefinition.HubProtocolCommands.OK))
            {
                response = new HubResponse(CommandDefinition.HubProtocolCommands.OK);
            }
            else if (e.Message.StartsWith("E"))
            {
                // Every error line becomes the same Exx response, which tryMatch classifies as
                // Error.
                response = new HubResponse("Exx");
            }
            else
            {
                response = parser.Parse(e.Message);
                // A line that no parser takes comes back as null (the parser logs it) and is
                // dropped here.
                if (response == null)
                {
                    return;
                }
            }

            var responseType = dequeuePending(response);
            lock (thisLock)
            {
                keepAliveTimer.Stop();
                keepAliveTimer.Start();

                connectionUnavailableTimer.Stop();
                connectionUnavailableTimer.Start();

                HubCommand pending;
                if(!outMessageQueue.TryPeek(out pending))
                {
                    pending = null;
                }
                // A blocking head keeps its 40 s window. Otherwise any incoming line, even one
                // that matched nothing, restarts the reply timeout at queueTimeout.
                if(pending == null || !pending.IsOperationABlockingMessage())
                {
                    queueTimer.Stop();
                    queueTimer.Interval = queueTimeout;
                    queueTimer.Start();                    
                }                
            }
            
            // OK and error replies stay inside the hub. Everything else reaches MessageReceived on
            // a pool thread, including replies that matched no pending command, so subscribers run
            // outside this handler in no guaranteed order.
            if (
                ((response.Response != CommandDefinition.HubProtocolCommands.OK) && (responseType != ResponseType.Error))
            )
            {
                EventHandler<HubResponseReceivedEventArgs> handler = MessageReceived;
                if (handler != null)
                {
                    ThreadPool.QueueUserWorkItem(x => handler(this, new HubResponseReceivedEventArgs(response)));
                }
            }

            // Checked on the raw line, so an H05 line finishes session init whether or not it
            // matched the pending command.
            if(messageIndicateSessionInitIsFinished(e.Message))
            {
                sessionInitFinished();
            }

            return;
        }

        private bool messageIndicateSessionInitIsFinished(string message)
        {
            return message.StartsWith(CommandDefinition.HubCommands.H05);
        }

        /// <summary>
        /// Reads connection.EndPoint, so a connection must still be set when H05 arrives.
        /// </summary>
        private void sessionInitFinished()
        {
            Console.WriteLine("Hub Session Init Finished");
            IsConnectionUnavailable = false;

            EventHandler<HubSessionInitFinishedEventArgs> handler = OnSessionInitFinished;
            if (handler != null)
            {
                handler(this, new HubSessionInitFinishedEventArgs(connection.EndPoint));
            }
        }

        
    }
}

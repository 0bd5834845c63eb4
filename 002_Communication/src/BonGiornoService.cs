/*
 * Finds hubs on the local network by listening for UDP announcements, with one background loop on
 * a broadcast port and one on a multicast group, both feeding a shared results list. Start clears
 * earlier results and calls Resume, which creates a fresh cancellation source and launches both
 * loops; Stop cancels them and waits for both to finish. Each loop parses an incoming datagram
 * into a result, adds it to Results under resultsLock unless an equal result is already present,
 * and then raises HubFound on its own worker thread. One shared instance is exposed through
 * Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Common;

namespace Communication
{
    public class BonGiornoService
    {
        /// <summary>
        /// Created once when the type is first used; with the constructor private, Instance is the
        /// only way to reach the service.
        /// </summary>
        private static readonly BonGiornoService _instance = new BonGiornoService();

        private BonGiornoService()
        {
            this.Results = new List<BonGiornoDiscoverResult>();
            this.equalityComparer = new BonGiornoResultEqualityComparer();
        }

        public bool IsRunning
        {
            get
            {
                // True from Resume until Stop clears both task references, even if a loop has
                // already ended after a setup failure.
                return this.discoverBroadcastTask != null || this.discoverMulticastTask != null;
            }
        }

        public static BonGiornoService Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Discovered hubs, appended by both worker threads while they hold resultsLock; Start
        /// clears it before a new run.
        /// </summary>
        public readonly IList<BonGiornoDiscoverResult> Results;

        private readonly BonGiornoResultEqualityComparer equalityComparer;
        private CancellationToken cancellationToken;
        private CancellationTokenSource cancellationTokenSource;
        private Task discoverBroadcastTask;
        private Task discoverMulticastTask;
        /// <summary>
        /// Held by both loops around the duplicate check and the add, so one hub announced on both
        /// paths cannot slip in twice between them.
        /// </summary>
        internal readonly object resultsLock = new object();

        /// <summary>
        /// The whole text must match: the fixed prefix, then exactly nine digits in three groups,
        /// each between 000 and 255. For example a suffix of 102200255 passes and becomes the
        /// serial number, while 102300255 fails because 300 exceeds 255; trailing bytes or
        /// whitespace also fail.
        /// </summary>
        private static readonly Regex m_resultMatchRegex = new Regex(@"^(?<prefix>__NOBOHUB__)(?<snr>([0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]){3})$");

        public class BonGiornoResultEventArgs : EventArgs
        {
            public BonGiornoResultEventArgs(BonGiornoDiscoverResult result)
            {
                Result = result;
            }

            /// <summary>
            /// The hub found, for HubFound handlers.
            /// </summary>
            public BonGiornoDiscoverResult Result { private set; get; }
        }

        public event EventHandler<BonGiornoResultEventArgs> HubFound;
        protected virtual void OnHubDiscovered(BonGiornoResultEventArgs e)
        {
            // The delegate is copied to a local before the null check, so an unsubscribe on
            // another thread between the check and the call cannot leave a null delegate to
            // invoke.
            EventHandler<BonGiornoResultEventArgs> handler = HubFound;
            if (handler != null) handler(this, e);
        }

        public void Start()
        {
            // A call while running is ignored and keeps the current list; old results are cleared
            // only when discovery is idle.
            if (this.IsRunning)
            {
                return;
            }

            Console.WriteLine("BGS - starting discover");
            this.Results.Clear();
            this.Resume();
        }

        /// <summary>
        /// Continues discovery without clearing Results, so hubs found earlier stay in the list and
        /// are not reported again.
        /// </summary>
        public void Resume()
        {
            if (this.IsRunning)
            {
                return;
            }

            // A new source is needed for each run because a cancelled source cannot be reset; both
            // loops poll the copied token.
            this.cancellationTokenSource    = new CancellationTokenSource();
            this.cancellationToken          = this.cancellationTokenSource.Token;

            // Passing the token to StartNew only matters before a task begins; once a loop is
            // running it stops by polling IsCancellationRequested.
            this.discoverBroadcastTask  = Task.Factory.StartNew(this.discoverBroadcast, cancellationToken);
            this.discoverMulticastTask  = Task.Factory.StartNew(this.discoverMulticast, cancellationToken);
        }

        public async Task Stop()
        {
            if (!this.IsRunning)
            {
                return;
            }

            Console.WriteLine("BGS - stopping discover");

            try
            {
                // A loop can stay blocked in Receive for up to one receive timeout (1000 ms)
                // before it sees the cancellation, so the awaits may take about that long.
                this.cancellationTokenSource.Cancel();

                await this.discoverBroadcastTask;
                await this.discoverMulticastTask;
            }
            catch (Exception ex)
            {
                // A task cancelled before it began makes await throw; the error is logged and the
                // references are still cleared below.
                Console.WriteLine(ex);
            }

            // Clearing both references is what makes IsRunning false and lets Start or Resume
            // launch new loops.
            this.discoverBroadcastTask = null;
            this.discoverMulticastTask = null;
        }

        /// <summary>
        /// Listens on port 10001 for datagrams sent to the multicast group until cancellation is
        /// requested.
        /// </summary>
        private void discoverMulticast()
        {
            Console.WriteLine("BGS(m) - discoverMulticast()");

            try 
            {
                // Create a socket for listening to UDP packages
                var udpClient = new UdpClient()
                {
                    Client = { ReceiveTimeout = 1000, SendTimeout = 1000 },
                    EnableBroadcast = true
                };

                Console.WriteLine("BGS(m) - discoverMulticast 2");

                // Bind socket to the any IP on port 10001
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 10001));

                // Set up multicast endpoint. This endpoint is just for receiving.
                IPAddress multicastAddress = IPAddress.Parse("239.0.1.187");
                // Receive overwrites this by ref with the sender's endpoint, so each result
                // carries the hub's own IP rather than the group address.
                var      multicastEndPoint = new IPEndPoint(multicastAddress, 10001);    

                Console.WriteLine("BGS(m) - discoverMulticast 2");

                // Join multicast group
                udpClient.JoinMulticastGroup(multicastAddress);

                Console.WriteLine("BGS(m) - discoverMulticast 3");

                // With ReceiveTimeout at 1000 ms, Receive throws a SocketException when no data
                // arrives, so this check runs roughly once a second even when the network is idle.
                while (!this.cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Receive UDP packets
                        var data = udpClient.Receive(ref multicastEndPoint);

                        if (data == null || multicastEndPoint == null || multicastEndPoint.Address == null)
                        {
                            continue;
                        }

                        // Parse data into discovery result
                        var result = processDiscoverData(multicastEndPoint.Address, data);

                        // processDiscoverData throws rather than returning null for bad data; that
                        // exception lands in the general catch below, which logs it and keeps
                        // listening.
                        if(result == null)
                        {
                            continue;
                        }

                        Console.WriteLine("BGS(m) - Got result: [IP: {0}, snr: {1}]", result.IpAddress, result.Hub.Snr);

                        // The lock covers both the duplicate check and the add; continue inside it
                        // releases the lock and skips the event for a hub already known, meaning
                        // the same serial and IP.
                        lock (this.resultsLock)
                        {
                            if (this.Results.Contains(result, this.equalityComparer))
                            {
                                // Result is already present
                                continue;
                            }

                            // Add new result
                            this.Results.Add(result);
                        }

                        // Raised outside the lock on this worker thread, so a slow handler does
                        // not hold resultsLock against the other loop.
                        this.OnHubDiscovered(new BonGiornoResultEventArgs(result));
                    }
                    catch (SocketException ex)
                    {
                        // Socket errors with code 10060 are passed over without logging, and any
                        // other code is logged; either way the loop continues.
                        if (ex.ErrorCode != 10060)
                        {
                            Console.WriteLine("BGS(m) - Exception: {0}", ex);
                        }

                        continue;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("BGS(m) - Exception: {0}", ex);
                        continue;
                    }
                }
                
                Console.WriteLine("BGS(m) - cancellation was requested.");

                // Reached only after cancellation; the group is left before the socket is closed.
                udpClient.DropMulticastGroup(multicastAddress);
                udpClient.Close();
            }
            catch (Exception ex)
            {
                // A setup failure, such as Bind throwing, ends this loop for the rest of the run,
                // while IsRunning keeps reporting true until Stop.
                Console.WriteLine("BGS failed with: " + ex.Message);
                Console.WriteLine(ex.InnerException);
            }
        }

        /// <summary>
        /// Listens for datagrams on UDP port 10000 until cancellation, with the same parsing,
        /// de-duplication and error handling as the multicast loop.
        /// </summary>
        private void discoverBroadcast()
        {
            Console.WriteLine("BGS(b) - discoverBroadcast()");

            try
            { 
                // Create a socket for listening to UDP packages
                var udpClient = new UdpClient(10000) { Client = { ReceiveTimeout = 1000 } };

                // Bind the socket to any IP on port 10000
                var receiveEndpoint = new IPEndPoint(IPAddress.Any, 10000);

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Receive UDP packages
                        var data = udpClient.Receive(ref receiveEndpoint);

                        if (data == null || receiveEndpoint == null || receiveEndpoint.Address == null)
                        {
                            continue;
                        }

                        // Parse data into discovery result
                        var result = processDiscoverData(receiveEndpoint.Address, data);

                        if (result == null)
                        {
                            continue;
                        }

                        Console.WriteLine("BGS(b) - Got result [IP: {0}, snr: {1}]", result.IpAddress, result.Hub.Snr);

                        // Same lock and comparer as the multicast loop, so a hub heard on both
                        // ports with the same IP is added and reported once.
                        lock (this.resultsLock)
                        {
                            if (this.Results.Contains(result, this.equalityComparer))
                            {
                                // Result is already present
                                continue;
                            }

                            // Add new result
                            this.Results.Add(result);
                        }

                        this.OnHubDiscovered(new BonGiornoResultEventArgs(result));
                    }
                    catch (SocketException ex)
                    {
                        if (ex.ErrorCode != 10060)
                        {
                            Console.WriteLine("BGS(b) - Exception: {0}", ex);
                        }

                        continue;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("BGS(b) - Exception: {0}", ex);
                        continue;
                    }
                }

                Console.WriteLine("BGS(b) - cancellation was requested.");
                udpClient.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("BGS failed with: " + ex.Message);
                Console.WriteLine(ex.InnerException);
            }
        }

        /// <summary>
        /// Turns one datagram into a result or throws: null data and any text that does not fully
        /// match the pattern raise exceptions instead of returning null.
        /// </summary>
        private static BonGiornoDiscoverResult processDiscoverData(IPAddress ip, byte[] data)
        {
            if (data == null)
            {
                throw new Exception("Received data was null");
            }

            // Get data from discovery result
            string result = Encoding.ASCII.GetString(data, 0, data.Length);

            // Validate format of discovery result
            if (!m_resultMatchRegex.IsMatch(result))
            {
                throw new Exception("BGS - invalid result");
            }

            // Extract SNR from discovery result
            Match match = m_resultMatchRegex.Match(result);
            // A new hub object from the factory, with only its serial number filled from the snr
            // group; the IP travels separately in the result.
            Common.IHub hub = CommandFactory.Hub.Create();
            hub.Snr = match.Groups["snr"].Value;

            return new BonGiornoDiscoverResult(ip, hub);
        }
    }
}

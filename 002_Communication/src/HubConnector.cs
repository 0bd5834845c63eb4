/*
 * Opens a hub connection by trying three routes in order and stopping at the first success: a
 * direct connect to the configured endpoint, LAN discovery for a short window, and a proxy found
 * through DNS. One IConnection from the factory serves every attempt; on success it is wrapped in
 * a HubConnection exposed as Connection. Failed attempts return null instead of throwing. Every
 * outcome that gets past the initial checks ends in ConnectFinished, which carries an exception
 * only on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BusinessLogic;
using Common;
using Common.Exceptions;
using Communication.Events;
using Communication.Internet;
using EndPoint = Common.EndPoint;

namespace Communication
{
    public class HubConnector : IHubConnector
    {
        public HubConnectorState State { get; private set; }
        public EndPoint EndPoint { get; private set; }
        private IConnection connection;
        private Func<IConnection> connectionFactory;
        private Func<EndPoint> endPointFactory;

        public IHubConnection Connection { get; private set; }
        public event EventHandler<ConnectFinishedEventArgs> ConnectFinished;
        
        private Exception lastException;

        public HubConnector(Func<EndPoint> endPointFactory, Func<IConnection> connectionFactory)
        {
            State = HubConnectorState.Initial;
            this.connectionFactory = connectionFactory;
            this.endPointFactory = endPointFactory;
            State = HubConnectorState.Disconnected;
        }

        /// <summary>
        /// Throws only for a null endpoint, an invalid serial number or an overlapping call while
        /// Connecting. Discovery and internet routes run only when their flags are set.
        /// </summary>
        public async Task Connect(bool discover, bool internet)
        {
            lastException = null;

            EndPoint endPoint = endPointFactory.Invoke();
            if (endPoint == null)
            {
                throw new ArgumentNullException("endPoint");
            }
            if (!endPoint.HubSn.IsValidSerialNumber())
            {
                throw new ArgumentException("Invalid serial number");
            }
            EndPoint = endPoint;

            if(State == HubConnectorState.Connecting)
            {
                throw new IllegalStateException();
            }
            State = HubConnectorState.Connecting;

            Console.WriteLine("{0} - Connecting to hub {1}, discover: {2}, internet: {3}", DateTime.Now, EndPoint.HubSn, discover, internet);

            // Records why the link dropped during any attempt. It is removed in finally, so later
            // disconnects no longer overwrite lastException.
            EventHandler<ClientDisconnectedEventArgs> unavailableHandler = (s, e) =>
                                                        {
                                                            lastException = e.Exception;
                                                        };

            this.connection = connectionFactory.Invoke();
            connection.Disconnected += unavailableHandler;

            try
            {
                if (discover)
                {
                    BonGiornoWrapper.Instance.StartSearch();
                }

                // The discovery deadline counts from here, so time spent on the direct attempt
                // eats into the 2.2 s window.
                DateTime bonGiornoEndTime = DateTime.Now.AddSeconds(2.2);
                
                Console.WriteLine("Try to connect directly");
                if(await ConnectToHubAsync(EndPoint) != null)
                {
                    Connection = new HubConnection(connection);
                    State = HubConnectorState.Connected;
                    Console.WriteLine("Connected");
                    onConnectFinished();

                    return;
                }

                Console.WriteLine("Failed to connect directly");

                if (discover)
                {
                    Console.WriteLine("Try to connect discover and connect");
                    if(await DiscoverAndConnect(EndPoint, bonGiornoEndTime) != null)
                    {
                        Connection = new HubConnection(connection);
                        State = HubConnectorState.Connected;
                        Console.WriteLine("Connected");
                        onConnectFinished();

                        return;
                    }

                    Console.WriteLine("Failed to connect with discovery");
                }

                if(internet)
                {
                    Console.WriteLine("Try to connect through internet");
                    if(await ConnectThroughInternet(EndPoint) != null)
                    {
                        Connection = new HubConnection(connection);
                        State = HubConnectorState.Connected;
                        Console.WriteLine("Connected");
                        onConnectFinished();

                        return;
                    }

                    Console.WriteLine("Failed to connect via proxy");
                }

                
                // Every enabled route returned null. lastException holds the DNS error or a
                // recorded disconnect, or null if neither occurred.
                Connection = null;
                State = HubConnectorState.ConnectFailed;
                onConnectFinished();
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try ends as ConnectFailed and is reported
                // through ConnectFinished instead of reaching the caller.
                lastException = ex;
                State = HubConnectorState.ConnectFailed;
                onConnectFinished();
            }
            finally
            {
                connection.Disconnected -= unavailableHandler;
                // Runs even when discover was false, so StopSearch must tolerate a search that
                // never started.
                BonGiornoWrapper.Instance.StopSearch();
            }
        }

        /// <summary>
        /// Polls the discovery results every 200 ms until the deadline. Because it is a do-while,
        /// the current results are tried once even if the direct attempt outlasted the 2.2 s
        /// window. Each matching hub is tried on port 27779 with the target's full serial number.
        /// </summary>
        private async Task<EndPoint> DiscoverAndConnect(EndPoint endPoint, DateTime bonGiornoEndTime)
        {
            do
            {
                List<BonGiornoDiscoverResult> results;
                // The listener tasks add to Results under this lock while the search runs.
                lock (BonGiornoWrapper.Instance.ResultsLock)
                    results = BonGiornoWrapper.Instance.Results.ToList();
                // A found hub matches when its serial is a prefix of the target serial.
                foreach(var result in results.Where(result => endPoint.HubSn.StartsWith(result.Hub.Snr, StringComparison.Ordinal)))
                {
                    var hubEndPoint = await ConnectToHubAsync(new EndPoint(result.IpAddress, 27779, endPoint.HubSn));
                    if(hubEndPoint != null)
                    {
                        return hubEndPoint;
                    }
                }
                await Task.Delay(TimeSpan.FromMilliseconds(200));
            } while (DateTime.Now < bonGiornoEndTime);

            return null;
        }

        /// <summary>
        /// Resolves a fixed proxy host name with a 15 s timeout and tries only the first address,
        /// on port 27778. Each failure kind is stored in lastException for ConnectFinished.
        /// </summary>
        private async Task<EndPoint> ConnectThroughInternet(EndPoint endPoint)
        {
            try
            {
                var addresses = await Dns.GetHostAddressesAsync("proxyserver.hub.example").WithTimeout(15000);
                if(addresses.Any())
                {
                    var address = addresses.First();
                    return await ConnectToHubAsync(new EndPoint(address, 27778, endPoint.HubSn));
                }
                lastException = new DnsLookupFailedException("DNS lookup failed");
                return null;
            }
            catch(TimeoutException)
            {
                lastException = new DnsTimeoutException();
                return null;
            }
            catch(Exception e)
            {
                lastException = e;
                return null;
            }
        }

        /// <summary>
        /// Returns the endpoint on success, and null on a false result or any exception. Exceptions
        /// here are not recorded; only disconnects seen by the handler reach lastException.
        /// </summary>
        private async Task<EndPoint> ConnectToHubAsync(EndPoint endPoint)
        {
            try
            {
                if(await connection.ConnectAsync(endPoint))
                {
                    return endPoint;
                }
                return null;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads State, so callers set it first. Success reports a null exception even when earlier
        /// attempts recorded one.
        /// </summary>
        private void onConnectFinished()
        {
            var handler = ConnectFinished;
            if(handler != null)
            {
                handler(this, new ConnectFinishedEventArgs(State == HubConnectorState.ConnectFailed ? lastException : null));
            }
        }
    }
}

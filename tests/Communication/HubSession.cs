/*
 * Builds a Hub over a scripted connection so tests can drive the hub protocol line by line.
 * FakeConnection queues every line the Hub sends, and it raises MessageReceived or Disconnected
 * when a test calls Reply or Drop. HubSession wires a Hub to it and collects each HubResponse the
 * Hub raises into Pushed. The Hub is started before its Connection is set. Started consumes the
 * opening G00 and answers it with H05 before a test sends its own commands.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;
using BusinessLogic;
using Common;
using Communication;
using Communication.Events;
using Communication.Parsing;
using Hub = Communication.Hub;

namespace CommunicationTests
{
    /// <summary>Test double for the hub's connection: records what is sent, replies on demand.</summary>
    public sealed class FakeConnection : IHubConnection
    {
        /// <summary>
        /// Blocking, so Next can wait for lines the Hub sends from its own threads.
        /// </summary>
        private readonly BlockingCollection<string> sent = new BlockingCollection<string>();
        public event EventHandler<MessageReceiveEventArgs> MessageReceived;
        public event EventHandler<DisconnectEventArgs> Disconnected;
        public Common.EndPoint EndPoint { get; } = new Common.EndPoint(IPAddress.Loopback, 27779, "102000000042");

        /// <summary>
        /// Decoded as UTF-8 so tests compare whole lines as strings, trailing carriage return
        /// included.
        /// </summary>
        public void SendMessage(byte[] message) { sent.Add(Encoding.UTF8.GetString(message)); }
        public void Disconnect() { }

        /// <summary>The next line the hub sent, or null after the wait.</summary>
        public string Next(int waitMs = 3000) { string s; return sent.TryTake(out s, waitMs) ? s : null; }
        /// <summary>
        /// Raises the event on the calling test thread; with no subscriber the null delegate throws
        /// NullReferenceException.
        /// </summary>
        public void Reply(string line) { MessageReceived(this, new MessageReceiveEventArgs(line)); }
        public void Drop() { Disconnected(this, new DisconnectEventArgs(new Exception("lost"))); }
    }

    /// <summary>A Hub as AppBase.CreateHub makes it, over a FakeConnection.</summary>
    public sealed class HubSession : IDisposable
    {
        public const string H05 = "H05 102000000042 My\u00A0hub 300 -1 1.0.0 2188-00-00 20130604";
        public readonly IdMapper Ids = new IdMapper();
        public readonly FakeConnection Conn = new FakeConnection();
        public readonly Hub Hub;
        public readonly BlockingCollection<HubResponse> Pushed = new BlockingCollection<HubResponse>();

        public HubSession(int keepAliveMs = 60000, int queueTimeoutMs = 60000, ConcurrentQueue<HubCommand> queue = null)
        {
            // The optional queue lets a test hand the Hub commands before the session opens.
            Hub = new Hub(keepAliveMs, queueTimeoutMs, 120000, 120, Ids, new HubResponseParser(Ids), queue, _ => { }, _ => { });
            Hub.MessageReceived += (s, e) => Pushed.Add(e.HubResponse);
            Hub.Start();
            Hub.Connection = Conn;
        }

        /// <summary>Answers the G00 that opens each session.</summary>
        public HubSession Started()
        {
            // Waits up to Next's default of three seconds for the first line.
            if (Conn.Next() != "G00\r") throw new InvalidOperationException("no G00");
            Conn.Reply(H05);
            // Takes the H05 push off Pushed so it only holds what the test itself causes.
            NextPush();
            return this;
        }

        /// <summary>
        /// Gives null after three seconds, so a missing push fails an assert instead of hanging the
        /// test.
        /// </summary>
        public HubResponse NextPush() { HubResponse r; return Pushed.TryTake(out r, 3000) ? r : null; }

        public void Dispose() { Hub.Stop(); }
    }
}

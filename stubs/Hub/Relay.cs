// Stand-in for the relay server of the internet route, which is not on these machines: the
// server that the app reaches under the relay host name in HubConnector when the hub is not on
// its network. It is not that server: it runs in the hub stand-in's process, listens on
// 127.0.0.1:27778, and relays only to this hub. It speaks Gdn frames as the app's code defines
// them (GdnHelper.cs, MessageType, Communication.Internet.GdnMessageHandling): a ClientConnect
// for the hub's serial is answered ConnectionRelayedToHub when the hub has internet access on,
// else HubNotFound (another serial too); each MessageFromClientToHub is opened with the key the
// hub holds (AES-128, CBC, zero IV, no padding) and its lines go to the hub's handling, whose
// answers go back in MessageFromHubToClient frames. A message the hub's key does not open gets
// an Error frame and ends the connection. KeepAliveFromHub is answered KeepAliveFromServer.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Common;

namespace HubStandIn
{
    public static class Relay
    {
        public static void Listen(HubState hub, int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Relay stand-in listening on 127.0.0.1:{0}", port);
            while (true)
            {
                var client = new RelayClient(listener.AcceptTcpClient(), hub);
                new Thread(() => hub.Serve(client)) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One app connected through the relay: its lines come out of Gdn frames and go back in them.
    /// </summary>
    public class RelayClient : Client
    {
        private readonly HubState m_hub;
        private readonly Aes m_aes = Aes.Create();
        private Gdn m_connect;

        public RelayClient(TcpClient tcp, HubState hub) : base(tcp)
        {
            m_hub = hub;
        }

        protected override IEnumerable<byte[]> Chunks()
        {
            m_connect = ReadFrame();
            byte[] key = m_connect.MessageType == MessageType.ClientConnect ? m_hub.RelayKey(m_connect.HubSerialNumber) : null;
            Console.WriteLine("#{0} relay: {1} for {2} from client {3}: {4}", Number, m_connect.MessageType,
                m_connect.HubSerialNumber, m_connect.ClientId, key == null ? "hub not found" : "relayed");
            if (key == null)
            {
                WriteFrame(MessageType.HubNotFound, null);
                yield break;
            }
            m_aes.Key = key;
            WriteFrame(MessageType.ConnectionRelayedToHub, null);
            while (true)
            {
                var frame = ReadFrame();
                if (frame.MessageType == MessageType.KeepAliveFromHub)
                {
                    WriteFrame(MessageType.KeepAliveFromServer, null);
                    continue;
                }
                if (frame.MessageType != MessageType.MessageFromClientToHub)
                {
                    throw new InvalidOperationException("relay: unexpected " + frame.MessageType);
                }
                byte[] layout = m_aes.DecryptCbc(frame.Message, new byte[16], PaddingMode.None);
                if (Encoding.UTF8.GetString(layout, 16, 3) != "GDN")
                {
                    Console.WriteLine("#{0} relay: the hub's key does not open the message", Number);
                    WriteFrame(MessageType.Error, Encoding.UTF8.GetBytes("The hub's key does not open the message"));
                    yield break;
                }
                // After the salt and the padded header; the first zero byte starts the padding.
                yield return layout.Skip(48).TakeWhile(b => b != 0).ToArray();
            }
        }

        protected override void Write(byte[] bytes)
        {
            byte[] layout = new Gdn(MessageType.MessageFromHubToClient, m_connect.HubSerialNumber, m_connect.ClientId, bytes).ToBytes(true);
            WriteFrame(MessageType.MessageFromHubToClient, m_aes.EncryptCbc(layout, new byte[16], PaddingMode.None));
        }

        private void WriteFrame(MessageType type, byte[] message)
        {
            byte[] frame = new Gdn(type, m_connect.HubSerialNumber, m_connect.ClientId, message).ToBytes();
            lock (m_stream)
            {
                m_stream.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>
        /// The header's type says whether a client id and a length with its payload follow.
        /// </summary>
        private Gdn ReadFrame()
        {
            byte[] header = Read(8);
            var type = (MessageType)header[3];
            if (Encoding.UTF8.GetString(header, 0, 3) != "GDN")
            {
                throw new InvalidOperationException("not a Gdn frame");
            }
            var clientId = type >= MessageType.Confirmation ? new Guid(Read(16)) : Guid.Empty;
            byte[] message = null;
            if (type >= MessageType.GetAll)
            {
                byte[] length = Read(4);
                message = Read(length[0] << 24 | length[1] << 16 | length[2] << 8 | length[3]);
            }
            return new Gdn(type, header.Skip(4).Take(4).ToSerialNumber(), clientId, message);
        }

        private byte[] Read(int count)
        {
            var bytes = new byte[count];
            m_stream.ReadExactly(bytes);
            return bytes;
        }
    }
}

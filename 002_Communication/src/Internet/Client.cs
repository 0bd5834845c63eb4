using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Exceptions;
using Communication.Events;

namespace Communication.Internet
{
    /// <summary>
    /// The app's link to one hub: connects (through the relay for a global endpoint), runs the
    /// handshake, then hands on each complete message and reports the link closing once, with the
    /// exception that closed it. HubConnector tries its routes one after another on the same client.
    /// </summary>
    public class Client : ClientBase, IConnection
    {
        private readonly Guid m_clientId;
        private readonly byte[] m_clientKey;
        private readonly ITcpSocketHelper m_socketHelper = new TcpSocketHelper();
        private readonly IMessageHandlerHelper m_messageHandlerHelper = new MessageHandlerHelper();
        private readonly byte[] m_buffer = new byte[4096];
        private readonly Queue<string> m_handshakeLines = new Queue<string>();
        private IMessageHandling m_messageHandling;
        private int m_disconnected;

        public event EventHandler<MessageReceiveEventArgs> MessageReceived;
        public event EventHandler<ClientDisconnectedEventArgs> Disconnected;
        public EndPoint EndPoint { get; private set; }

        public Client(Guid clientId, byte[] clientKey)
        {
            m_clientId = clientId;
            m_clientKey = clientKey;
        }

        /// <summary>
        /// True once the handshake has passed; a failure closes the link, raises Disconnected
        /// with its exception and returns false.
        /// </summary>
        public Task<bool> ConnectAsync(EndPoint endPoint)
        {
            return Task.Run(() =>
            {
                EndPoint = endPoint;
                m_disconnected = 0;
                m_handshakeLines.Clear();
                try
                {
                    Console.WriteLine("{0} - Client connecting to {1}", DateTime.Now, endPoint);
                    if (endPoint.Global)
                    {
                        connectThroughRelay(endPoint);
                    }
                    else
                    {
                        Socket = m_socketHelper.ConnectToServer(endPoint);
                        m_messageHandling = m_messageHandlerHelper.Init(endPoint, m_clientId, m_clientKey);
                    }

                    Send(m_messageHandling.CreateMessage(Globals.HelloMessage(endPoint.HubSn)));
                    string reply = receiveHandshakeLine();
                    HandshakeHelper.CheckForReject(reply);
                    HandshakeHelper.CheckCommandSet(reply, this);
                    reply = receiveHandshakeLine();
                    HandshakeHelper.CheckForReject(reply);
                    HandshakeHelper.VerifyFinalReply(reply);

                    Socket.BeginReceive(m_buffer, 0, m_buffer.Length, SocketFlags.None, readCallback, Socket);
                    return true;
                }
                catch (Exception ex)
                {
                    Disconnect(ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// The internet route opens with a ClientConnect for the hub's serial and waits for the
        /// relay's answer, which comes in one piece; its refusals throw from the Gdn handling. A
        /// relay that cannot be reached, or does not answer in time, raises the proxy exceptions.
        /// </summary>
        private void connectThroughRelay(EndPoint endPoint)
        {
            try
            {
                Socket = m_socketHelper.ConnectToServer(endPoint);
            }
            catch (TimeoutException ex)
            {
                throw new ProxyConnectTimeoutException(ex.Message);
            }
            catch (SocketException ex)
            {
                throw new ProxyConnectException("Connecting to the relay failed", ex);
            }
            m_messageHandling = m_messageHandlerHelper.Init(endPoint, m_clientId, m_clientKey);
            Send(new Gdn(MessageType.ClientConnect, endPoint.HubSn, m_clientId).ToBytes());
            try
            {
                receive();
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
            {
                throw new ProxyConnectPollTimeoutException("The relay did not answer");
            }
        }

        /// <summary>
        /// The handshake helpers take each line with its closing carriage return.
        /// </summary>
        private string receiveHandshakeLine()
        {
            while (m_handshakeLines.Count == 0)
            {
                receive();
            }
            return m_handshakeLines.Dequeue() + "\r";
        }

        private void receive()
        {
            int count = Socket.Receive(m_buffer, m_buffer.Length, SocketFlags.None);
            if (count == 0)
            {
                throw new SocketException((int)SocketError.ConnectionReset);
            }
            foreach (string line in m_messageHandling.CreateMessages(m_buffer.AsSpan(0, count).ToArray()))
            {
                m_handshakeLines.Enqueue(line);
            }
        }

        private void readCallback(IAsyncResult ar)
        {
            var socket = (ISocket)ar.AsyncState;
            try
            {
                int count = socket.EndReceive(ar);
                if (count == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                foreach (string message in m_messageHandling.CreateMessages(m_buffer.AsSpan(0, count).ToArray()))
                {
                    var handler = MessageReceived;
                    if (handler != null) handler(this, new MessageReceiveEventArgs(message));
                }
                socket.BeginReceive(m_buffer, 0, m_buffer.Length, SocketFlags.None, readCallback, socket);
            }
            catch (Exception ex)
            {
                Disconnect(ex);
            }
        }

        public void SendMessage(byte[] message)
        {
            try
            {
                byte[] bytes = m_messageHandling.CreateMessage(message);
                Socket.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, sendCallback, Socket);
            }
            catch (Exception ex)
            {
                Disconnect(ex);
            }
        }

        private void sendCallback(IAsyncResult ar)
        {
            try
            {
                ((ISocket)ar.AsyncState).EndSend(ar);
            }
            catch (Exception ex)
            {
                Disconnect(ex);
            }
        }

        /// <summary>
        /// Only the first call of a connection closes it and raises Disconnected.
        /// </summary>
        public void Disconnect(Exception ex)
        {
            if (Interlocked.Exchange(ref m_disconnected, 1) == 1)
            {
                return;
            }
            Console.WriteLine("{0} - Client disconnected from {1}: {2}", DateTime.Now, EndPoint, ex == null ? "" : ex.Message);
            if (Socket != null)
            {
                Socket.Close();
            }
            var handler = Disconnected;
            if (handler != null) handler(this, new ClientDisconnectedEventArgs(ex));
        }
    }
}

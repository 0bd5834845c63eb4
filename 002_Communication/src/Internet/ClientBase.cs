using System.Net.Sockets;

namespace Communication.Internet
{
    /// <summary>
    /// Base of the clients that talk to a hub over a socket. Send writes raw bytes with no framing,
    /// as the handshake needs (HandshakeHelper replies REJECT this way).
    /// </summary>
    public abstract class ClientBase
    {
        /// <summary>
        /// The connected socket, set by the client once it has connected.
        /// </summary>
        protected ISocket Socket { get; set; }

        public void Send(byte[] bytes)
        {
            Socket.Send(bytes, 0, bytes.Length, SocketFlags.None);
        }
    }
}

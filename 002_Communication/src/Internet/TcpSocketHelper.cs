/*
 * Opens a TCP connection and wraps it in TcpSocket, which passes every ISocket call unchanged to
 * the underlying Socket. Callers can therefore mix the blocking Send and Receive with the
 * Begin/End pairs on one connection. ConnectToServer blocks its caller until the connect succeeds,
 * fails or runs out of time.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common;

namespace Communication.Internet
{
    /// <summary>
    /// Connects over TCP. A connect that takes longer than 2 s fails with a TimeoutException, and
    /// a blocking Receive (the handshake) waits at most 10 s.
    /// </summary>
    public class TcpSocketHelper : ITcpSocketHelper
    {
        public ISocket ConnectToServer(EndPoint endPoint)
        {
            // NoDelay turns off Nagle's algorithm, so small writes go out at once instead of
            // waiting to be merged with later ones.
            var socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000, NoDelay = true };
            Task connecting = socket.ConnectAsync(endPoint);
            // Result blocks until one of the two tasks finishes. WhenAny never faults, so a
            // connect that fails before the delay ends is not thrown here; it is thrown on the
            // GetResult line below.
            if (Task.WhenAny(connecting, Task.Delay(2000)).Result != connecting)
            {
                socket.Close();
                throw new TimeoutException("Connecting to " + endPoint + " timed out");
            }
            // On a failed connect, GetResult rethrows its exception as is, not wrapped in an
            // AggregateException as Wait or Result would wrap it. On success it returns at once.
            connecting.GetAwaiter().GetResult();
            return new TcpSocket(socket);
        }
    }

    public class TcpSocket : ISocket
    {
        private readonly Socket m_socket;

        public TcpSocket(Socket socket)
        {
            m_socket = socket;
        }

        public void BeginReceive(byte[] buffer, int offset, int length, SocketFlags flag, AsyncCallback readCallback, object state)
        {
            m_socket.BeginReceive(buffer, offset, length, flag, readCallback, state);
        }

        public int EndReceive(IAsyncResult ar) { return m_socket.EndReceive(ar); }

        public bool Connected { get { return m_socket.Connected; } }

        public void Close() { m_socket.Close(); }

        public void Dispose() { m_socket.Dispose(); }

        public void BeginSend(byte[] buffer, int offset, int length, SocketFlags flag, AsyncCallback sendCallback, object state)
        {
            m_socket.BeginSend(buffer, offset, length, flag, sendCallback, state);
        }

        public int EndSend(IAsyncResult ar) { return m_socket.EndSend(ar); }

        public int Receive(byte[] bytes, int size, SocketFlags flag) { return m_socket.Receive(bytes, size, flag); }

        public void Send(byte[] buffer, int offset, int length, SocketFlags flag) { m_socket.Send(buffer, offset, length, flag); }
    }
}

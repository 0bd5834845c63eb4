/*
 * Wraps the socket operations the connection code needs, in both the Begin/End asynchronous
 * pattern and blocking Receive and Send.
 */
using System;
using System.Net.Sockets;

namespace Communication.Internet
{
    public interface ISocket
    {
        /// <summary>
        /// As with Socket, pass the IAsyncResult from each Begin call to the matching End call,
        /// which returns the byte count.
        /// </summary>
        void BeginReceive(byte[] buffer, int offset, int length, SocketFlags flag, AsyncCallback readCallback, object state);
        int EndReceive(IAsyncResult ar);
        bool Connected { get; }
        void Close();
        void Dispose();
        void BeginSend(byte[] buffer, int offset, int length, SocketFlags flag, AsyncCallback sendCallback, object state);
        int EndSend(IAsyncResult ar);
        int Receive(byte[] bytes, int size, SocketFlags flag);
        void Send(byte[] buffer, int offset, int length, SocketFlags flag);
    }
}

/*
 * Declares a connection contract: asynchronous connect to an endpoint, sending raw bytes, and
 * events for received messages and for disconnection.
 */
using System;
using System.Threading.Tasks;
using Common;

namespace Communication.Internet
{
    public interface IConnection
    {
        Task<bool> ConnectAsync(EndPoint endPoint);

        void Disconnect(Exception ex);

        event EventHandler<MessageReceiveEventArgs> MessageReceived;

        event EventHandler<Events.ClientDisconnectedEventArgs> Disconnected;

        void SendMessage(byte[] message);

        EndPoint EndPoint { get; }
    }
}

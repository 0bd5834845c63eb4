/*
 * Wraps one IConnection for the hub. The constructor subscribes to the connection's receive and
 * disconnect events, and this class re-raises them as its own. The disconnect exception is carried
 * in DisconnectEventArgs. SendMessage and Disconnect pass straight through to the wrapped
 * connection.
 */
using System;
using Common;
using Communication.Events;
using Communication.Internet;

namespace Communication
{
    public class HubConnection : IHubConnection
    {
        private readonly IConnection connection;
        private HubConnectionState state;
        public event EventHandler<MessageReceiveEventArgs> MessageReceived;
        public event EventHandler<DisconnectEventArgs> Disconnected;
        public EndPoint EndPoint
        {
            get { return connection.EndPoint; }
        }

        /// <summary>
        /// Subscribes at once and marks itself Connected. HubConnector builds one only after
        /// ConnectAsync has succeeded.
        /// </summary>
        public HubConnection(IConnection connection)
        {
            state = HubConnectionState.Initial;
            this.connection = connection;
            this.connection.MessageReceived += connection_MessageReceived;
            this.connection.Disconnected += connection_Disconnected;
            state = HubConnectionState.Connected;
        }

        private void connection_Disconnected(object sender, ClientDisconnectedEventArgs e)
        {
            state = HubConnectionState.Disconnected;
            if(Disconnected != null)
            {
                Disconnected(this, new DisconnectEventArgs(e.Exception));
            }
        }

        private void connection_MessageReceived(object sender, MessageReceiveEventArgs e)
        {
            if(MessageReceived != null)
            {
                MessageReceived(this, e);
            }
        }

        public void Disconnect()
        {
            state = HubConnectionState.Disconnected;

            connection.Disconnect(new Exception("Disconnect triggered by component"));
        }

        public void SendMessage(byte[] message)
        {
            connection.SendMessage(message);
        }
    }
}

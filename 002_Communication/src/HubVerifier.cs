/*
 * Checks whether an IP address and serial number reach a working hub by connecting once and then
 * disconnecting. VerifyConnection returns the outcome and leaves the details on the instance:
 * EndPoint after a success, LastKnownException after a failure. Both are reset at the start of
 * every call, so concurrent calls on one instance overwrite each other's values.
 */
using Common;
using Communication.Internet;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Communication
{
    public class HubVerifier
    {
        public Exception LastKnownException { get; private set; }
        public Common.EndPoint EndPoint { get; private set; }
        public HubVerifier()
        {
            this.EndPoint = null;
            this.LastKnownException  = null;
        }

        /// <summary>
        /// Records the exception the connector reports when its connect attempt finishes; it is
        /// subscribed only for the span of one Connect.
        /// </summary>
        private void storeReasonForBeingDisconnected(object sender, Communication.Events.ConnectFinishedEventArgs e)
        {
            this.LastKnownException = e.LastException;
        }

        public async Task<bool> VerifyConnection(IPAddress ip, string snr, byte[] encKey = null)
        {
            HubConnector connector  = null;
            var connected           = false;

            // A null ip becomes IPAddress.None instead of failing here.
            ip = ip ?? IPAddress.None;

            try
            {
                // Encryption is used only for a key of exactly 16 bytes. For example, an 8-byte
                // key gives encrypt false, yet that key is still passed to the Client below.
                bool encrypt = ((encKey != null) && (encKey.Length == 16));
                // The factories fix the hub port at 27779 and give each connection a new GUID.
                connector = new HubConnector(
                    endPointFactory: () => new Common.EndPoint(ip, 27779, snr),
                    connectionFactory: () => new Client(Guid.NewGuid(), encKey ?? new byte[16]));

                this.LastKnownException = null;
                this.EndPoint = null;

                connector.ConnectFinished += this.storeReasonForBeingDisconnected;

                // Initate validation by connecting and disconnecting
                await connector.Connect(discover: true, internet: encrypt);

                // Not reached if Connect throws; in that case the catch block detaches the handler
                // instead.
                connector.ConnectFinished -= this.storeReasonForBeingDisconnected;

                if (connector.State == HubConnectorState.Connected)
                {
                    this.EndPoint = connector.EndPoint;

                    // IP and Snr combination was validated as a valid hub connection.
                    connector.Connection.Disconnect();
                    connected = true;
                }
                else
                {
                    // A failed connect with no reported exception gets a generic unexpected-error
                    // exception, so a false result always comes with a cause.
                    if (this.LastKnownException == null)
                    {
                        this.LastKnownException = new SellazaUnexpectedException();
                    }
                }
            }
            catch (Exception exc)
            {
                if (connector != null) connector.ConnectFinished -= this.storeReasonForBeingDisconnected;
                this.LastKnownException = exc;
                connected = false;
            }

            return connected;
        }
    }
}

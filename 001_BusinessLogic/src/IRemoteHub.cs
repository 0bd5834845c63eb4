using System;

namespace BusinessLogic
{
    /// <summary>
    /// Definition of a remote Sellaza Hub. 
    /// </summary>
    public interface IRemoteHub
    {
        /// <summary>
        /// Event raised when a message is received from the Sellaza Hub.
        /// </summary>
        event EventHandler<HubResponseReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Sends a command to the Sellaza Hub.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        void Send(HubCommand command);

        /// <summary>
        /// Returns a new key as raw bytes. The key length and format depend on the implementation.
        /// </summary>
        byte[] GenerateEncryptionKey();
    }
}

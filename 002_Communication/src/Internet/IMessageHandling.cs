/*
 * Turns received bytes into zero or more string messages, and an outgoing payload into bytes.
 */
using System.Collections.Generic;

namespace Communication.Internet
{
    public interface IMessageHandling
    {
        IEnumerable<string> CreateMessages(byte[] receivedBytes);
        byte[] CreateMessage(byte[] message);
    }
}

using System;
using System.Collections.Generic;
using Common;

namespace Communication.Internet
{
    /// <summary>
    /// Picks the framing for an endpoint. The local route (port 27779) speaks plain text lines;
    /// the internet route Gdn frames through the relay, encrypted with the client key.
    /// </summary>
    public class MessageHandlerHelper : IMessageHandlerHelper
    {
        public IMessageHandling Init(EndPoint endPoint, Guid clientId, byte[] clientKey)
        {
            if (endPoint.Global)
            {
                return new GdnMessageHandling(endPoint, clientId, clientKey);
            }
            return new LineMessageHandling();
        }
    }

    /// <summary>
    /// UTF-8 text lines, each ended by a carriage return; a line cut between two reads is kept
    /// until its end arrives. Messages are handed on without the carriage return, and outgoing
    /// commands already carry theirs (CommandBuilder).
    /// </summary>
    public class LineMessageHandling : IMessageHandling
    {
        private readonly List<byte> m_partial = new List<byte>();

        public IEnumerable<string> CreateMessages(byte[] receivedBytes)
        {
            var messages = new List<string>();
            foreach (byte b in receivedBytes)
            {
                if (b != '\r')
                {
                    m_partial.Add(b);
                    continue;
                }
                if (m_partial.Count > 0)
                {
                    messages.Add(Globals.CurrentEncoding.GetString(m_partial.ToArray()));
                }
                m_partial.Clear();
            }
            return messages;
        }

        public byte[] CreateMessage(byte[] message)
        {
            return message;
        }
    }
}

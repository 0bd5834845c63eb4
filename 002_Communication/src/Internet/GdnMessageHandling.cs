using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Common;
using Common.Exceptions;

namespace Communication.Internet
{
    /// <summary>
    /// The internet route's framing: Gdn frames through the relay. Each line goes in a
    /// MessageFromClientToHub frame and comes back in MessageFromHubToClient frames, whose payload
    /// is the same frame in its encrypted layout (Gdn.ToBytes(true)) encrypted with the client key.
    /// The relay's own frames (its answer to ClientConnect, keepalives, errors) are not encrypted.
    ///
    /// AES-128 in CBC mode with a zero IV and no padding: the encrypted layout already pads to
    /// 16-byte blocks, and its random first block does the IV's work, since in CBC it makes every
    /// later block differ even when the same line is sent again.
    /// </summary>
    public class GdnMessageHandling : IMessageHandling
    {
        // The encrypted layout's salt and padded header come before the payload.
        private const int EncryptedHeaderLength = 48;
        private readonly EndPoint m_endPoint;
        private readonly Guid m_clientId;
        private readonly Aes m_aes = Aes.Create();
        private readonly List<byte> m_received = new List<byte>();
        private readonly LineMessageHandling m_lines = new LineMessageHandling();

        public GdnMessageHandling(EndPoint endPoint, Guid clientId, byte[] clientKey)
        {
            m_endPoint = endPoint;
            m_clientId = clientId;
            m_aes.Key = clientKey;
        }

        public byte[] CreateMessage(byte[] message)
        {
            byte[] layout = new Gdn(MessageType.MessageFromClientToHub, m_endPoint.HubSn, m_clientId, message).ToBytes(true);
            byte[] encrypted = m_aes.EncryptCbc(layout, new byte[16], PaddingMode.None);
            return new Gdn(MessageType.MessageFromClientToHub, m_endPoint.HubSn, m_clientId, encrypted).ToBytes();
        }

        /// <summary>
        /// A frame cut between two reads is kept until its end arrives. The relay's refusals throw.
        /// </summary>
        public IEnumerable<string> CreateMessages(byte[] receivedBytes)
        {
            m_received.AddRange(receivedBytes);
            var messages = new List<string>();
            int length;
            while ((length = frameLength()) > 0 && m_received.Count >= length)
            {
                byte[] frame = m_received.GetRange(0, length).ToArray();
                m_received.RemoveRange(0, length);
                messages.AddRange(read(frame));
            }
            return messages;
        }

        /// <summary>
        /// The length of the first frame, as far as its type and length field are in; 0 if unknown yet.
        /// </summary>
        private int frameLength()
        {
            if (m_received.Count < 8)
            {
                return 0;
            }
            var type = (MessageType)m_received[3];
            if (type < MessageType.Confirmation)
            {
                return 8;
            }
            if (type < MessageType.GetAll)
            {
                return 24;
            }
            if (m_received.Count < 28)
            {
                return 0;
            }
            return 28 + (m_received[24] << 24 | m_received[25] << 16 | m_received[26] << 8 | m_received[27]);
        }

        private IEnumerable<string> read(byte[] frame)
        {
            if (Globals.CurrentEncoding.GetString(frame, 0, 3) != "GDN")
            {
                throw new InternetHandshakeAnswerException("The relay sent no Gdn frame");
            }
            byte[] payload = frame.Skip(28).ToArray();
            switch ((MessageType)frame[3])
            {
                case MessageType.MessageFromHubToClient:
                    byte[] layout = m_aes.DecryptCbc(payload, new byte[16], PaddingMode.None);
                    if (Globals.CurrentEncoding.GetString(layout, 16, 3) != "GDN")
                    {
                        throw new InternetHandshakeAnswerException("The hub's message does not open with the client key");
                    }
                    // The text holds no zero byte, so the first one starts the padding.
                    return m_lines.CreateMessages(layout.Skip(EncryptedHeaderLength).TakeWhile(b => b != 0).ToArray());
                case MessageType.HubNotFound:
                    throw new HubNotFoundException();
                case MessageType.HubLocatedOnOtherNode:
                    throw new HubOnOtherNodeException(m_endPoint.Port);
                case MessageType.Error:
                    throw new InternetHandshakeAnswerException(Globals.CurrentEncoding.GetString(payload));
                default:
                    // The relay's acceptance and its keepalives carry no message.
                    return new string[0];
            }
        }
    }
}

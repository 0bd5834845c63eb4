/*
 * Represents a SellazaException that carries a HandshakeExceptionSource along with its message.
 * Unlike HandshakeRejectionException, it stores the source through a write-only private property
 * into a private field, so callers cannot read it.
 */
namespace Common
{
    using System;

    [Serializable]
    public class HandshakeGarbageReplyException : SellazaException
    {
        private HandshakeExceptionSource m_garbageReplySource;

        public HandshakeGarbageReplyException(HandshakeExceptionSource source, string message)
            : base(message)
        {
            this.GarbageReplySource = source;
        }

        private HandshakeExceptionSource GarbageReplySource
        {
            set
            {
                this.m_garbageReplySource = value;
            }
        }
    }
}

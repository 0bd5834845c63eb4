/*
 * Represents a SellazaException for a handshake rejection. The HandshakeExceptionSource is
 * readable through RejectionSource, but only the constructor can set it.
 */
using System;

namespace Common
{
    [Serializable]
    public class HandshakeRejectionException : SellazaException
    {
        public HandshakeRejectionException(HandshakeExceptionSource source, string message)
            : base(message)
        {
            this.RejectionSource = source;
        }

        public HandshakeExceptionSource RejectionSource { get; private set; }
    }
}

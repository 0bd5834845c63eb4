namespace Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Error raised by the communication channel; not derived from SellazaException.
    /// </summary>
    [Serializable]
    public class SellazaCommunicationChannelException : Exception
    {
        public SellazaCommunicationChannelException()
            : base()
        {
        }

        public SellazaCommunicationChannelException(string message)
            : base(message)
        {
        }

        public SellazaCommunicationChannelException(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
        }
    }
}

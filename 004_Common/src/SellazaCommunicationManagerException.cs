/*
 * Derives directly from Exception, so catching SellazaException does not catch it. It has only a
 * parameterless constructor, a message-plus-inner-exception constructor and a serialization
 * constructor, with no message-only form.
 */
namespace Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class SellazaCommunicationManagerException : Exception
    {
        public SellazaCommunicationManagerException()
            : base()
        {
        }

        public SellazaCommunicationManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SellazaCommunicationManagerException(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
        }
    }
}

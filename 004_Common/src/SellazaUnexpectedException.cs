/*
 * A concrete SellazaException that adds nothing of its own; all four constructors, including the
 * serialization constructor used during deserialization, forward unchanged to the base.
 */
namespace Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class SellazaUnexpectedException : SellazaException
    {
        public SellazaUnexpectedException()
            : base()
        {
        }

        public SellazaUnexpectedException(string message)
            : base(message)
        {
        }

        public SellazaUnexpectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SellazaUnexpectedException(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
        }
    }
}

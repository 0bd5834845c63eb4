/*
 * Abstract root of the Sellaza exception types; subclasses pass their messages, inner exceptions
 * and serialization data straight through these four constructors.
 */
namespace Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public abstract class SellazaException : Exception
    {
        public SellazaException()
            : base()
        {
        }

        public SellazaException(string message)
            : base(message)
        {
        }

        public SellazaException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, used when a [Serializable] subclass is rebuilt from
        /// serialized data.
        /// </summary>
        public SellazaException(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
        }
    }
}

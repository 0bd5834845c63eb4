/*
 * A concrete SellazaException, so callers can catch it along with its siblings through the
 * abstract base; each constructor forwards its arguments to the matching base constructor.
 */
namespace Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class SellazaBusinessLogicException : SellazaException
    {
        public SellazaBusinessLogicException()
            : base()
        {
        }

        public SellazaBusinessLogicException(string message)
            : base(message)
        {
        }

        public SellazaBusinessLogicException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SellazaBusinessLogicException(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
        }
    }
}

/*
 * Plain Exception subclass whose single constructor requires a message and passes it to the base.
 */
namespace Common.Exceptions
{
    using System;

    public class ProxyConnectPollTimeoutException : Exception
    {
        public ProxyConnectPollTimeoutException(string message)
            : base(message)
        {
        }
    }
}

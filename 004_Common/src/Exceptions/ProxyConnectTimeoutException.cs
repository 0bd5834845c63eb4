/*
 * Exception subclass that requires a message and adds nothing beyond what Exception provides.
 */
namespace Common.Exceptions
{
    using System;

    public class ProxyConnectTimeoutException : Exception
    {
        public ProxyConnectTimeoutException(string message)
            : base(message)
        {
        }
    }
}

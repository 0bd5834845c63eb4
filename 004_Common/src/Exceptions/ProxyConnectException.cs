/*
 * Exception for a proxy connection that keeps the underlying cause as InnerException.
 */
using System;

namespace Common.Exceptions
{
    public class ProxyConnectException : Exception
    {
        public ProxyConnectException(string message, Exception innerException)
            : base(message, innerException)
            {}
    }
}

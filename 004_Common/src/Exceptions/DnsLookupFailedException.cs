/*
 * Plain Exception subclass whose only constructor requires a message and passes it to the base.
 */
namespace Common.Exceptions
{
    using System;

    public class DnsLookupFailedException : Exception
    {
        public DnsLookupFailedException(string message)
            : base(message)
        {
        }
    }
}

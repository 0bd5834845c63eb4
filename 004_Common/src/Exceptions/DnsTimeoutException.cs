/*
 * Plain Exception subclass with only a parameterless constructor, so it carries the default
 * message.
 */
namespace Common.Exceptions
{
    using System;

    public class DnsTimeoutException : Exception
    {
        public DnsTimeoutException()
        {
        }
    }
}

/*
 * Exception subclass built only without arguments, so it carries no message or data of its own.
 */
namespace Common.Exceptions
{
    using System;

    public class IllegalStateException : Exception
    {
        public IllegalStateException()
        {
        }
    }
}

/*
 * Exception for an internet handshake answer, carrying only the given message.
 */
using System;

namespace Common.Exceptions
{
    public class InternetHandshakeAnswerException : Exception
    {
        public InternetHandshakeAnswerException(string message)
            : base(message)
        { }
    }
}

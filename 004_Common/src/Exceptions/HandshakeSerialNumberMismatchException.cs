/*
 * Exception for a handshake serial number mismatch; it carries no message or data.
 */
using System;

namespace Common.Exceptions
{
    public class HandshakeSerialNumberMismatchException : Exception
    {
        public HandshakeSerialNumberMismatchException()
        {    
        }
    }
}

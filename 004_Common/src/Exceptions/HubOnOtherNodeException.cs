/*
 * Exception that carries a port number in its read-only Port field, and no message.
 */
using System;

namespace Common.Exceptions
{
    public class HubOnOtherNodeException : Exception
    {
        public readonly int Port;

        public HubOnOtherNodeException(int port)
        {
            Port = port;
        }
    }
}

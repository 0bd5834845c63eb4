/*
 * Declares how to open a TCP connection to an endpoint as an ISocket.
 */
using Common;

namespace Communication.Internet
{
    public interface ITcpSocketHelper
    {
        ISocket ConnectToServer(EndPoint endPoint);
    }
}

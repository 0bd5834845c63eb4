/*
 * An IPEndPoint tagged with a hub serial number, where a port of zero or less falls back to 27779.
 */
using System.Net;

namespace Common
{
    public class EndPoint : IPEndPoint
    {
        public bool Global { get; private set; }
        public string HubSn { get; private set; }
       
        public EndPoint(IPAddress address, int port, string hubSn) : base(address, port > 0 ? port : 27779)
        {
            // Global uses the port as passed, so port 0 gives an endpoint on 27779 with Global
            // true.
            Global = 27779 != port;
            HubSn = hubSn;
        }
    }

    public class DemoModeEndPoint : EndPoint
    {
        public DemoModeEndPoint() : base(new IPAddress(0), 27779, "DEMOMODE")
        {}
    }
}

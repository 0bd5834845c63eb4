/*
 * Pairs a discovered hub with the IP address it was found at; both values are fixed at
 * construction.
 */
using System.Net;

namespace Common
{
    public class BonGiornoDiscoverResult : ISellazaObject
    {
        public IPAddress IpAddress { get; private set; }
        public IHub Hub { get; private set; }

        public BonGiornoDiscoverResult(IPAddress ipAddress, IHub hub)
        {
            IpAddress = ipAddress;
            Hub = hub;
        }
    }
}

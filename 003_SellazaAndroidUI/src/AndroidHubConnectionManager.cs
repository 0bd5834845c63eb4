/*
 * Wraps the base hub connection sequence with a Wi-Fi multicast lock: it is acquired before the
 * base pre-connect step and released only after the base post-connect step has finished.
 */
using Android.Net.Wifi;
using Communication;

namespace Sellaza.AndroidUI
{
	public class AndroidHubConnectionManager : HubConnectionManager
	{
		WifiManager.MulticastLock multicastLock;

		public AndroidHubConnectionManager(IHubConnector connector, IHub hub, IScheduler scheduler, WifiManager.MulticastLock multicastLock) : base(connector, hub, scheduler)
		{
			this.multicastLock = multicastLock;
		}

		protected override void preConnect()
		{
			multicastLock.Acquire();
			base.preConnect();
		}

		protected override void postConnect()
		{
			base.postConnect();
			multicastLock.Release();
		}
	}
}

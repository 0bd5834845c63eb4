using Android.Net.Wifi;
using Communication;

namespace Sellaza.AndroidUI
{
	public class AndroidHubConnectionManager : HubConnectionManager
	{
		WifiManager.MulticastLock mcl;

		public AndroidHubConnectionManager(IHubConnector connector, IHub hub, IScheduler scheduler, WifiManager.MulticastLock mcl) : base(connector, hub, scheduler)
		{
			this.mcl = mcl;
		}

		protected override void preConnect()
		{
			// The multicast lock is held only across the connect attempt, so hub discovery can
			// receive multicast packets; postConnect releases it.
			mcl.Acquire();
			base.preConnect();
		}

		protected override void postConnect()
		{
			base.postConnect();
			// Released after the base step so the lock stays held for the whole base postConnect
			// work.
			mcl.Release();
		}
	}
}

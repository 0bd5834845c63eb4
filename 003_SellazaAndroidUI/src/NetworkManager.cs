/*
 * Eagerly created, process-wide singleton reached only through Instance, which reports whether the
 * device's Wi-Fi radio is enabled.
 */
using Common;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.Util;

namespace Sellaza.AndroidUI
{
	public class NetworkManager
	{
		readonly static NetworkManager _instance = new NetworkManager();

		private const string TAG = "SellazaEnergy.NetworkManager";

		public static NetworkManager Instance
		{
			get { return _instance;  }
		}

		private NetworkManager()
		{
		}

        void Instance_CommunicationBreakdown(object sender, CommunicationChannelErrorEventArgs e)
		{
            Log.Info(TAG, "CommunicationBreakdown!");
		}

		#region Public methods

		public bool IsOnWifi(Context c)
		{
            var wifi = (WifiManager) c.GetSystemService(Context.WifiService);
			// Checks that Wi-Fi is switched on, not that a network is connected; Enabling,
			// Disabling and other states return false.
			return wifi.WifiState == WifiState.Enabled;
		}

		#endregion
	}
}

/*
 * Binder that holds a HubConnectionService instance and hands it back through Service to
 * in-process code holding the binder.
 */
using Android.App;
using Android.Net;
using Android.OS;
using Android.Util;
using Communication;

namespace Sellaza.AndroidUI
{
	public class HubConnectionServiceBinder : Binder
	{
		HubConnectionService service;

		public HubConnectionServiceBinder(HubConnectionService service)
		{
			this.service = service;
		}

		public HubConnectionService Service
		{
			get { return service; }
		}
	}
}

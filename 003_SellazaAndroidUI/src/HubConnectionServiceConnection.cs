/*
 * Receives the binding callbacks for HubConnectionService and keeps the service's binder when it
 * is a HubConnectionServiceBinder, so callers can reach the service through Binder. Disconnection
 * only logs and leaves the stored binder as it was.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Java.Lang;
using IDisposable = System.IDisposable;

namespace Sellaza.AndroidUI
{
    public class HubConnectionServiceConnection : Object, IServiceConnection
    {
        /// <summary>
        /// Stays null until a connection delivers a binder of the matching type.
        /// </summary>
        private HubConnectionServiceBinder binder;

        public HubConnectionServiceConnection ()
        {
        }

        public HubConnectionServiceBinder Binder
        {
            get { return binder; }
        }

        public void OnServiceConnected (ComponentName name, IBinder service)
        {
            Log.Info("HubConnectionServiceConnection", "HubConnectionServiceConnection.OnServiceConnected()");
            // A binder of another type yields null here and leaves any earlier binder in place.
            var serviceBinder = service as HubConnectionServiceBinder;
            if (serviceBinder != null) {
                this.binder = serviceBinder;
            }
        }

        public void OnServiceDisconnected (ComponentName name)
        {
            Log.Info("HubConnectionServiceConnection", "HubConnectionServiceConnection.OnServiceDisconnected()");
        }

    }
}

/*
 * Holds app-wide state on top of AppBase through one static App instance. It tracks whether an
 * activity is in the foreground and reaches the bound HubConnectionService through
 * HubConnectionServiceConnection. Its AppBase overrides store the end point and client key in
 * SettingsManager. They also build the hub and its AndroidHubConnectionManager, which gets a
 * HubConnector, a Scheduler and a multicast lock from the Wi-Fi service. The foreground flag is
 * kept locally and copied into the service whenever the service is reachable. Setting it to true
 * before binding starts a background wait that pushes the value once the service appears.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Communication;
using Globals = BusinessLogic.Globals;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using BusinessLogic;
using Android.Preferences;
using System.Linq;
using Common;
using Plugin.CurrentActivity;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using IHub = Communication.IHub;

namespace Sellaza.AndroidUI.Classes
{
    //https://developer.xamarin.com/guides/android/advanced_topics/services/

    public class App : AppBase
    {
        /// <summary>
        /// Last value given to ActivityIsInForeground; it is the only source while no service is
        /// bound.
        /// </summary>
        private bool m_activityIsInForeground;

        public bool ActivityIsInForeground
        {
            // When the service is reachable, its flag is first aligned with the local value and
            // then read back, so the result is the service's state; otherwise the local value is
            // returned.
            get
            {
                if (HubConnectionServiceReference != null)
                {
                    if (HubConnectionServiceReference.IsActivityInForeground != m_activityIsInForeground)
                        HubConnectionServiceReference.IsActivityInForeground = m_activityIsInForeground;

                    // This might not be the same, as the service could have been disconnected from this
                    // activity base instance, but connected to another
                    return HubConnectionServiceReference.IsActivityInForeground;
                }
                else
                    return m_activityIsInForeground;
            }
            set
            {
                m_activityIsInForeground = value;
                // A bound service gets the value at once; a false value set before binding is only
                // stored locally.
                if (HubConnectionServiceReference != null)
                {
					HubConnectionServiceReference.IsActivityInForeground = value;
                }

                else if (value)
                {
                    // Before binding, the latest value is pushed once the service appears, polling
                    // every 50 ms. The loop never ends if the service is never bound.
                    Task.Run(() =>
                    {
                        while (HubConnectionServiceReference == null)
                        {
                            Thread.Sleep(50);
                        }

                        Console.WriteLine("Delayed setting IsActivityInForeground because service had to be connected");

                        HubConnectionServiceReference.IsActivityInForeground = m_activityIsInForeground;
                    });
                }
                m_activityIsInForeground = value;
            }
        }

        // Damn, just want a property
        public static App Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Created once when the type is initialised; every caller shares this instance through
        /// Instance.
        /// </summary>
        private static readonly App _instance = new App(); // Damn, i also just want a singleton

        public HubConnectionServiceConnection HubConnectionServiceConnection { get; set; }

        public Type LastStartedActivityType { get; set; }

        public HubConnectionService HubConnectionServiceReference
        {
            get
            {
                // Walks connection, binder and service and returns null if any link is missing, so
                // callers need only one null check.
                if (HubConnectionServiceConnection == null || HubConnectionServiceConnection.Binder == null || HubConnectionServiceConnection.Binder.Service == null)
                    return null;

                return HubConnectionServiceConnection.Binder.Service;
            }
        }

        public bool AppHasBeenInBackground { get; set; }

        #region AppBase overrides

        protected override void SetEndPoint(EndPoint endPoint)
        {
            SettingsManager.Instance.SetEndPoint(Android.App.Application.Context, endPoint);
        }

        protected override EndPoint GetEndPoint()
        {
            return SettingsManager.Instance.GetEndPoint(Android.App.Application.Context);
        }

        protected override void CurrentHubLogic_NewClientEncryptionKey(object sender, NewClientEncryptionKeyEventArgs e)
        {
            var ctx = Android.App.Application.Context;
            var keyArraysAreNotEqual = !SettingsManager.Instance.GetClientKey(ctx).SequenceEqual(e.Key);
            var isDefaultKey = e.Key.SequenceEqual(new byte[16]);

            // The incoming key is stored when it differs from the saved one or equals sixteen zero
            // bytes, and the notify flag is set true only when the key is not all zeros.
            if (keyArraysAreNotEqual || isDefaultKey)
            {
                SettingsManager.Instance.SetClientKey(ctx, e.Key);
                SettingsManager.Instance.SetNotifyEncryption(ctx, !new byte[16].SequenceEqual(e.Key));
            }
        }

        public override IHubConnectionManager Create(IHub hub, EndPoint endPoint, byte[] clientKey)
        {
            var ctx = Android.App.Application.Context;
            var wifi = (WifiManager)(ctx.GetSystemService(Context.WifiService));
            // Created but not acquired here; it is handed to AndroidHubConnectionManager.
            var multicastLock = wifi.CreateMulticastLock("multicastlock");

            // The end point lambda returns the value passed in, while the client lambda reads the
            // client key from settings each time it runs.
            return new AndroidHubConnectionManager(
                    new HubConnector(() => endPoint, () => new Communication.Internet.Client(Globals.ClientId, SettingsManager.Instance.GetClientKey(ctx))),
                    hub, new Scheduler(), multicastLock);
        }

        public override IHub Create()
        {
            // Builds the hub from the stored ID mapping and message queue and passes the matching
            // SettingsManager setters along as delegates.
            return CreateHub(SettingsManager.Instance.GetIdMapping(),
                             SettingsManager.Instance.GetMessageQueue(),
                             SettingsManager.Instance.SetIdMapping, 
                             SettingsManager.Instance.SetMessageQueue);
        }

        #endregion
    }
}

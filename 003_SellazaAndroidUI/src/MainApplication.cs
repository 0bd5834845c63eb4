/*
 * Sets up process-wide state when the Android application starts. OnCreate hooks both
 * unhandled-exception events, initializes the settings singleton, starts the hub core if a stored
 * endpoint exists, and launches and binds the hub connection service. It then picks the user guide
 * language from the device locale and starts App Center analytics and crash reporting. The bound
 * service connection is handed to App.Instance so other code can reach it. Dispose detaches the
 * two exception handlers that OnCreate attached.
 */
using System;
using Android.App;
using Android.Runtime;
using Communication;
using Sellaza.AndroidUI.Classes;
using System.Globalization;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using SharedUtils;
using Android.Content;
using Common;
using Sellaza.AndroidUI.Activities;
using Android.OS;
using BusinessLogic;

namespace Sellaza.AndroidUI
{
    [global::Android.App.Application(Debuggable = false, Icon = "@drawable/launch_icon_sellaza_energy", Label = "Nobø Energy", Logo = "@drawable/top_bar_icon", Theme = "@style/SellazaTheme")]
    public class MainApplication : Application
    {
        private const string TAG = "SellazaEnergy.MainApplication";

        private HubConnectionServiceConnection hubConnectionServiceConnection;
        private static readonly int hubKeepAliveInterval = 5000;
        private static readonly int hubDisconnectedTimeout = 10000;
        private static readonly int hubConnectionUnavailableTimeout = 120000;
        private static readonly int hubMessageAgeLimitMinutes = 120;

        public MainApplication()
        {
        }

        /// <summary>
        /// Constructor the Xamarin.Android runtime uses when it creates a managed wrapper for an
        /// existing Java object; it has to exist even with an empty body.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Attached first, so the handlers are in place before the setup below runs; Dispose
            // removes these same two delegates.
            AndroidEnvironment.UnhandledExceptionRaiser += this.MyApp_UnhandledExceptionHandler;
            AppDomain.CurrentDomain.UnhandledException += this.UnhandledExceptionHandler;

            //INITIALIZE SETTINGS MANAGER
            SettingsManager.Instance.Init(this);

            //CONNECT TO HUB
            EndPoint endpoint = SettingsManager.Instance.GetEndPoint(this);
            // GetEndPoint returns null when no usable hub address and serial number are stored, so
            // on a first run the core is not started here.
            if (endpoint != null)
            {
                // The stored client key is read together with the endpoint and passed to
                // Core.Start.
                App.Instance.Core.Start(endpoint, SettingsManager.Instance.GetClientKey(this));
            }

            var serviceIntent = new Intent(this, typeof(HubConnectionService));
            // From Android 8.0 (API 26) a background app must use StartForegroundService, which
            // obliges the service to call StartForeground soon after starting; older versions use
            // StartService.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StartForegroundService(serviceIntent);
            }
            else
            {
                StartService(serviceIntent);
            }

            hubConnectionServiceConnection = new HubConnectionServiceConnection();
            // Binding as well as starting gives a connection object for calls into the service;
            // Bind.AboveClient tells the system this client ranks the service as more important
            // than itself.
            BindService(serviceIntent, hubConnectionServiceConnection, Bind.AboveClient);

            // Stored on App.Instance so other code reaches the bound service through this same
            // connection object.
            App.Instance.HubConnectionServiceConnection = hubConnectionServiceConnection;

            //SET HELP TEXT LANGUAGE

            var language = Resources.Configuration.Locale.Language.ToLower(CultureInfo.InvariantCulture);
            // Locale language codes are lowercased two-letter codes. Norwegian can appear as nb,
            // nn or no, so all three map to one guide language, and any language without a case
            // falls back to English. Example: a device set to nn-NO yields "nn" and the Norwegian
            // guide.
            switch (language)
            {
                case "ru":
                    UserGuideUrls.CurrentLanguage = UserGuideUrls.LanguageCode.Russian;
                    break;

                case "nb":
                case "nn":
                case "no":
                    UserGuideUrls.CurrentLanguage = UserGuideUrls.LanguageCode.Norwegian;
                    break;

                case "sv":
                    UserGuideUrls.CurrentLanguage = UserGuideUrls.LanguageCode.Swedish;
                    break;

                case "fi":
                    UserGuideUrls.CurrentLanguage = UserGuideUrls.LanguageCode.Finnish;
                    break;

                case "da":
                    UserGuideUrls.CurrentLanguage = UserGuideUrls.LanguageCode.Danish;
                    break;

                default:
                    UserGuideUrls.CurrentLanguage = UserGuideUrls.LanguageCode.English;
                    break;
            }

            //START APP CENTER

            AppCenter.Start("APP_CENTER_APP_SECRET_PLACEHOLDER", typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// Writes each number from 0 to 19 that is above the device's API level, then a fixed list
        /// of marker strings, to the console; it changes no state. Example: on API 16 it prints 17,
        /// 18 and 19.
        /// </summary>
        private void testCompilerDirectives()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.HoneycombMr1) //SDK 12
            {
                Console.WriteLine("Android Sdk level >= 12");
            }

            for (int i = 0; i < 20; i++)
            {
                if (Build.VERSION.SdkInt < (BuildVersionCodes)i)
                    Console.WriteLine("Android SdkInt {0}", i);
            }

            Console.WriteLine("__ANDROID_1__");
            Console.WriteLine("__ANDROID_2__");
            Console.WriteLine("__ANDROID_3__");
            Console.WriteLine("__ANDROID_4__");
            Console.WriteLine("__ANDROID_5__");
            Console.WriteLine("__ANDROID_6__");
            Console.WriteLine("__ANDROID_7__");
            Console.WriteLine("__ANDROID_8__");
            Console.WriteLine("__ANDROID_9__");
            Console.WriteLine("__ANDROID_10__");
            Console.WriteLine("__ANDROID_11__");
            Console.WriteLine("__ANDROID_12__");
            Console.WriteLine("__ANDROID_13__");
            Console.WriteLine("__ANDROID_14__");
            Console.WriteLine("__ANDROID_15__");
            Console.WriteLine("__ANDROID_16__");
            Console.WriteLine("__ANDROID_17__");
            Console.WriteLine("__ANDROID_18__");
        }

        /// <summary>
        /// Removes the handlers added in OnCreate before the base disposes the Java peer, so the
        /// static events no longer hold a reference to this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= this.MyApp_UnhandledExceptionHandler;
            AppDomain.CurrentDomain.UnhandledException -= this.UnhandledExceptionHandler;
            base.Dispose(disposing);
        }

        protected void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
        }

        private void MyApp_UnhandledExceptionHandler(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
        }
    }
}

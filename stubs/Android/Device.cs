// Stand-in for the Android system around the app: the activity stack, started and bound services,
// shown dialogs and toasts, the Wi-Fi and NFC hardware, and the app's data folder. The host runner
// starts the app through this class and reads the screen from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.StandIn
{
    public static class Device
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly List<(Intent Intent, IServiceConnection Connection)> bindings = new List<(Intent, IServiceConnection)>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static int startId;

        public static Assembly AppAssembly { get; private set; }
        public static Application Application { get; private set; }
        public static string PackageName { get; set; } = "app";
        /// <summary>Folder of the app's files (shared preferences); ANDROID_DATA or ./data.</summary>
        public static string DataDir { get; set; } = Environment.GetEnvironmentVariable("ANDROID_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
        /// <summary>Whether the device has NFC; ANDROID_NFC=1 says it has.</summary>
        public static bool HasNfc { get; set; } = Environment.GetEnvironmentVariable("ANDROID_NFC") == "1";
        public static Android.Net.Wifi.WifiManager Wifi { get; } = new Android.Net.Wifi.WifiManager();
        public static NotificationManager Notifications { get; } = new NotificationManager();
        public static List<string> Toasts { get; } = new List<string>();
        /// <summary>Where the device's messages (toasts, notifications, outside intents) go.</summary>
        public static Action<string> Print = Console.WriteLine;

        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }
        public static Activity Current { get { lock (stack) return stack.LastOrDefault(a => !a.IsFinishing); } }
        public static IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }

        /// <summary>Starts the app as the launcher does: the [Application] class, then the main activity. Call on the UI thread.</summary>
        public static void Launch(Assembly app)
        {
            AppAssembly = app;
            PackageName = app.GetName().Name.ToLowerInvariant();
            ResourceStore.Load(app);
            var appType = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            Application = appType != null ? (Application)Activator.CreateInstance(appType) : new Application();
            Application.OnCreate();
            var main = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)]");
            StartActivity(new Intent(Application, main), null, -1);
        }

        static ActivityAttribute Info(Type t) => t.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();

        public static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            if (intent.Target == null)
            {
                // Nothing on this device handles outside intents (browser, viewer): say so.
                Print($"[intent] {intent.Action} {intent.Data} {intent.Type}");
                return;
            }
            UiLoop.Post(() => Open(intent, caller, requestCode), 0);
        }

        static void Open(Intent intent, Activity caller, int requestCode)
        {
            var info = Info(intent.Target);
            List<Activity> live;
            lock (stack) live = stack.Where(a => !a.IsFinishing).ToList();
            var existing = live.LastOrDefault(a => a.GetType() == intent.Target);
            var top = live.LastOrDefault();
            bool clearTask = intent.Flags.HasFlag(ActivityFlags.ClearTask) && intent.Flags.HasFlag(ActivityFlags.NewTask);
            bool clearTop = intent.Flags.HasFlag(ActivityFlags.ClearTop) || info.LaunchMode == LaunchMode.SingleTask || info.LaunchMode == LaunchMode.SingleInstance;
            bool reuse = intent.Flags.HasFlag(ActivityFlags.SingleTop) || info.LaunchMode != LaunchMode.Multiple;

            if (clearTask)
                foreach (var a in live) Remove(a, false);
            else if (existing != null && clearTop)
            {
                foreach (var a in live.Skip(live.IndexOf(existing) + 1).Reverse()) Remove(a, false);
                if (reuse) { Bring(existing, intent); return; }
                Remove(existing, false);
            }
            else if (existing != null && existing == top && reuse) { Bring(existing, intent); return; }

            lock (stack) top = stack.LastOrDefault(a => !a.IsFinishing);
            var activity = (Activity)Activator.CreateInstance(intent.Target);
            activity.Intent = intent;
            activity.Caller = requestCode >= 0 ? caller : null;
            activity.RequestCode = requestCode;
            // A finishing activity still in front pauses before the new one resumes, as on a device.
            List<Activity> finishing;
            lock (stack) finishing = stack.Where(a => a.IsFinishing).ToList();
            foreach (var a in finishing) a.PerformPause();
            top?.PerformPause();
            lock (stack) stack.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing) { Destroy(activity); top?.PerformResume(); return; }
            activity.PerformStart();
            activity.PerformPostCreate();
            activity.PerformResume();
            if (top != null)
            {
                top.PerformStop();
                if (Info(top.GetType()).NoHistory) Remove(top, false);
            }
        }

        static void Bring(Activity existing, Intent intent)
        {
            existing.PerformNewIntent(intent);
            existing.PerformStart();
            existing.PerformResume();
        }

        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing || activity.IsDestroyed) return;
            activity.IsFinishing = true;
            UiLoop.Post(() => Remove(activity, true), 0);
        }

        public static void FinishAll()
        {
            foreach (var a in Activities) Finish(a);
        }

        /// <summary>Takes an activity off the stack: paused, stopped, destroyed; the one below comes back with its result.</summary>
        static void Remove(Activity activity, bool resumeBelow)
        {
            activity.IsFinishing = true;
            if (activity.IsDestroyed) return;
            Activity below;
            lock (stack) below = stack.TakeWhile(a => a != activity).LastOrDefault(a => !a.IsFinishing);
            bool wasTop;
            lock (stack) wasTop = stack.SkipWhile(a => a != activity).Skip(1).All(a => a.IsFinishing);
            activity.PerformPause();
            if (activity.Caller != null && !activity.Caller.IsDestroyed)
                activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (resumeBelow && wasTop && below != null && !below.Started)
            {
                below.PerformRestart();
                below.PerformStart();
                below.PerformResume();
            }
            else if (resumeBelow && wasTop && below != null) below.PerformResume();
            Destroy(activity);
            if (Current == null) Print("[no activity left: the app has closed]");
        }

        static void Destroy(Activity activity)
        {
            activity.PerformStop();
            activity.PerformDestroy();
            lock (stack) stack.Remove(activity);
        }

        /// <summary>The back key: closes the open dialog, else goes to the current activity.</summary>
        public static void Back()
        {
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null) { if (dialog.Cancelable) dialog.Cancel(); return; }
            Current?.OnBackPressed();
        }

        static readonly List<Android.Widget.PopupWindow> popups = new List<Android.Widget.PopupWindow>();
        public static IReadOnlyList<Android.Widget.PopupWindow> Popups { get { lock (popups) return popups.ToList(); } }
        internal static void ShowPopup(Android.Widget.PopupWindow p) { lock (popups) popups.Add(p); }
        internal static void HidePopup(Android.Widget.PopupWindow p) { lock (popups) popups.Remove(p); }

        // What the host runner does with the screen.

        /// <summary>A finger on the view at (x, y): touch down and up, then the click.</summary>
        public static bool Tap(Android.Views.View v, float x, float y) => v.Tap(x, y);

        /// <summary>The menu shown: the action mode's if one is open, else the options menu.</summary>
        public static Android.Views.IMenu Menu(Activity a) => (a as Android.Support.V7.App.AppCompatActivity)?.CurrentActionMode?.Menu ?? a.CurrentMenu;

        /// <summary>Chooses a menu item (Android.Resource.Id.Home is the up button).</summary>
        public static void ChooseMenuItem(Activity a, Android.Views.IMenuItem item)
        {
            var mode = (a as Android.Support.V7.App.AppCompatActivity)?.CurrentActionMode;
            if (mode != null && item.ItemId != Android.Resource.Id.Home) mode.Click(item);
            else a.SelectMenuItem(item);
        }

        public static IEnumerable<(DialogButtonType Which, string Text)> Buttons(AlertDialog d) => d.Buttons.Select(b => (b.Key, b.Value.Text));

        internal static void ShowDialog(Dialog d) { lock (dialogs) dialogs.Add(d); }
        internal static void HideDialog(Dialog d) { lock (dialogs) dialogs.Remove(d); }

        internal static void DismissDialogsOf(Activity a)
        {
            foreach (var d in Dialogs.Where(d => d.Context == a)) d.Dismiss();
        }

        internal static void Toast(string text)
        {
            lock (Toasts) Toasts.Add(text);
            Print("[toast] " + text);
        }

        static Service Ensure(Type type)
        {
            if (!services.TryGetValue(type, out var s))
            {
                services[type] = s = (Service)Activator.CreateInstance(type);
                s.OnCreate();
            }
            return s;
        }

        internal static ComponentName StartService(Intent intent)
        {
            UiLoop.Post(() => Ensure(intent.Target).OnStartCommand(intent, 0, ++startId), 0);
            return new ComponentName(PackageName, intent.Target.FullName);
        }

        internal static bool BindService(Intent intent, IServiceConnection conn)
        {
            UiLoop.Post(() =>
            {
                var binder = Ensure(intent.Target).OnBind(intent);
                bindings.Add((intent, conn));
                conn.OnServiceConnected(new ComponentName(PackageName, intent.Target.FullName), binder);
            }, 0);
            return true;
        }

        internal static void UnbindService(IServiceConnection conn) => bindings.RemoveAll(b => b.Connection == conn);

        internal static bool StopService(Type type)
        {
            if (type == null || !services.TryGetValue(type, out var s)) return false;
            services.Remove(type);
            s.OnDestroy();
            return true;
        }
    }
}

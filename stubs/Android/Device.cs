// Stand-in for the Android system around the app: the activity stack, started and bound services,
// shown dialogs and toasts, one phone-sized screen, the Wi-Fi and NFC hardware, and the app's data
// folder. The host runner starts the app through this class and reads the screen from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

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
        public static Android.Nfc.NfcAdapter Nfc { get; } = new Android.Nfc.NfcAdapter();
        const string NdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";

        /// <summary>
        /// Another phone's NDEF message comes near: one MIME record of the type the app's NDEF_DISCOVERED
        /// filter names, with the payload, goes to the activity that filter belongs to.
        /// </summary>
        public static void NfcDiscovered(string payload)
        {
            if (!HasNfc) throw new InvalidOperationException("the device has no NFC (ANDROID_NFC=1 gives it)");
            var type = AppAssembly.GetTypes().SelectMany(t => t.GetCustomAttributes<IntentFilterAttribute>()).FirstOrDefault(f => f.Actions.Contains(NdefDiscovered))?.DataMimeType
                ?? throw new InvalidOperationException("the app takes no NDEF_DISCOVERED intent");
            var record = new Android.Nfc.NdefRecord(Android.Nfc.NdefRecord.TnfMimeMedia, System.Text.Encoding.ASCII.GetBytes(type), new byte[0], System.Text.Encoding.UTF8.GetBytes(payload));
            var intent = new Intent(NdefDiscovered) { Type = type };
            intent.ExtrasBundle.Map[Android.Nfc.NfcAdapter.ExtraNdefMessages] = new IParcelable[] { new Android.Nfc.NdefMessage(new[] { record }) };
            StartActivity(intent, null, -1);
        }

        /// <summary>
        /// This phone is held to another: the registered push callback is asked for the message to
        /// share (on a thread of its own, as a binder thread asks it), then the push-complete
        /// callback hears that it was sent. Null where there is nothing to share.
        /// </summary>
        public static Android.Nfc.NdefMessage Beam()
        {
            if (!HasNfc) throw new InvalidOperationException("the device has no NFC (ANDROID_NFC=1 gives it)");
            var message = Nfc.PushCallback?.CreateNdefMessage(new Android.Nfc.NfcEvent());
            if (message != null) Nfc.PushCompleteCallback?.OnNdefPushComplete(new Android.Nfc.NfcEvent());
            return message;
        }
        public static NotificationManager Notifications { get; } = new NotificationManager();
        public static List<string> Toasts { get; } = new List<string>();
        /// <summary>Where the device's messages (toasts, notifications, outside intents) go.</summary>
        public static Action<string> Print = Console.WriteLine;

        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }
        public static Activity Current { get { lock (stack) return stack.LastOrDefault(a => !a.IsFinishing); } }
        public static IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }
        /// <summary>The dialogs shown over the current activity (the others' wait behind it).</summary>
        public static IReadOnlyList<Dialog> ShownDialogs { get { var a = Current; return Dialogs.Where(d => d.Context == a || !(d.Context is Activity)).ToList(); } }

        // The screen, in px (1 dp is 1 px): a dialog is as wide as DialogWidth.
        public const int ScreenWidth = 360, ScreenHeight = 640, DialogWidth = 320;
        /// <summary>Set when a view asks for layout; the UI thread lays the screen out after the message that set it.</summary>
        public static volatile bool LayoutRequested = true;

        /// <summary>Measures and places every activity's views on the screen, and the shown dialogs and popups, until no view asks again.</summary>
        internal static void LayoutScreen()
        {
            for (int pass = 0; pass < 8 && LayoutRequested; pass++)
            {
                LayoutRequested = false;
                foreach (var a in Activities)
                {
                    // An activity locked to landscape sees the screen turned.
                    bool turned = Info(a.GetType()).ScreenOrientation == ScreenOrientation.Landscape;
                    if (a.Decor != null) Lay(a.Decor, turned ? ScreenHeight : ScreenWidth, MeasureSpecMode.Exactly, turned ? ScreenWidth : ScreenHeight, MeasureSpecMode.Exactly);
                }
                foreach (var d in Dialogs) Lay(d.Frame, DialogWidth, MeasureSpecMode.Exactly, ScreenHeight, MeasureSpecMode.AtMost);
                foreach (var p in Popups) if (p.ContentView != null) Lay(p.ContentView, ScreenWidth, MeasureSpecMode.AtMost, ScreenHeight, MeasureSpecMode.AtMost);
            }
        }

        static void Lay(Android.Views.View root, int w, MeasureSpecMode wm, int h, MeasureSpecMode hm)
        {
            root.Measure(MeasureSpec.MakeMeasureSpec(w, wm), MeasureSpec.MakeMeasureSpec(h, hm));
            root.Layout(0, 0);
        }

        /// <summary>Starts the app as the launcher does, in a new process: the [Application] class, then the main activity. Call on the UI thread.</summary>
        public static void Launch(Assembly app)
        {
            lock (stack) stack.Clear();
            lock (dialogs) dialogs.Clear();
            lock (popups) popups.Clear();
            services.Clear();
            bindings.Clear();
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
            // An intent without a class goes to the app's activity whose [IntentFilter] takes its action and type.
            intent.Target = intent.Target ?? AppAssembly?.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Actions.Contains(intent.Action) && (f.DataMimeType == null || f.DataMimeType == intent.Type)));
            if (intent.Target == null)
            {
                // Nothing on this device handles outside intents (browser, viewer): say so.
                Print($"[intent] {intent.Action} {intent.Data} {intent.Type}");
                return;
            }
            UiLoop.Post(() => Open(intent, caller, requestCode), 0);
        }

        /// <summary>
        /// Starts the last intent's activity over the others; those are created only when Back
        /// comes to them, as on a device.
        /// </summary>
        public static void StartActivities(Intent[] intents, Activity caller)
        {
            UiLoop.Post(() =>
            {
                Open(intents[intents.Length - 1], caller, -1);
                foreach (var intent in intents.Take(intents.Length - 1))
                {
                    var below = (Activity)Activator.CreateInstance(intent.Target);
                    below.Intent = intent;
                    lock (stack) stack.Insert(stack.Count - 1, below);
                }
            }, 0);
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
            // A finishing activity still in front pauses before another one resumes, as on a device
            // (one that finished in its OnResume was resumed after Finish).
            List<Activity> finishing;
            lock (stack) finishing = stack.Where(a => a.IsFinishing).ToList();
            foreach (var a in finishing) a.PerformPause();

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

        /// <summary>An activity already there takes the new intent: paused first, as on a device, then resumed.</summary>
        static void Bring(Activity existing, Intent intent)
        {
            existing.PerformPause();
            existing.PerformNewIntent(intent);
            existing.PerformStart();
            existing.PerformResume();
        }

        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing || activity.IsDestroyed) return;
            activity.IsFinishing = true;
            activity.PerformPause();
            UiLoop.Post(() => Remove(activity, true), 0);
        }

        public static void FinishAll()
        {
            foreach (var a in Activities) Finish(a);
        }

        /// <summary>
        /// Takes an activity off the stack: paused, and the one below comes back with its result; it
        /// is stopped and destroyed after the messages already queued, as a device does once the next screen shows.
        /// </summary>
        static void Remove(Activity activity, bool resumeBelow)
        {
            activity.IsFinishing = true;
            Activity below;
            bool wasTop;
            lock (stack)
            {
                if (!stack.Contains(activity)) return;
                below = stack.TakeWhile(a => a != activity).LastOrDefault(a => !a.IsFinishing);
                wasTop = stack.SkipWhile(a => a != activity).Skip(1).All(a => a.IsFinishing);
                stack.Remove(activity);
            }
            activity.PerformPause();
            if (activity.Caller != null && !activity.Caller.IsDestroyed)
                activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (resumeBelow && wasTop && below != null)
            {
                if (!below.Created)
                {
                    below.PerformCreate(null);
                    below.PerformStart();
                    below.PerformPostCreate();
                }
                else if (!below.Started)
                {
                    below.PerformRestart();
                    below.PerformStart();
                }
                below.PerformResume();
            }
            UiLoop.Post(() =>
            {
                Destroy(activity);
                if (Current == null) Print("[no activity left: the app has closed]");
            }, 0);
        }

        static void Destroy(Activity activity)
        {
            activity.PerformStop();
            activity.PerformDestroy();
            lock (stack) stack.Remove(activity);
        }

        /// <summary>The back key: closes the dialog open over the current activity, else its action mode, else goes to the activity.</summary>
        public static void Back()
        {
            var dialog = ShownDialogs.LastOrDefault();
            if (dialog != null) { if (dialog.Cancelable) dialog.Cancel(); return; }
            var mode = (Current as Android.Support.V7.App.AppCompatActivity)?.CurrentActionMode;
            if (mode != null) { mode.Finish(); return; }
            Current?.OnBackPressed();
        }

        static readonly List<Android.Widget.PopupWindow> popups = new List<Android.Widget.PopupWindow>();
        public static IReadOnlyList<Android.Widget.PopupWindow> Popups { get { lock (popups) return popups.ToList(); } }
        internal static void ShowPopup(Android.Widget.PopupWindow p) { lock (popups) popups.Add(p); }
        internal static void HidePopup(Android.Widget.PopupWindow p) { lock (popups) popups.Remove(p); }

        // What the host runner does with the screen.

        /// <summary>A finger on the view at (x, y): touch down and up, then the click.</summary>
        public static bool Tap(Android.Views.View v, float x, float y) => v.Tap(x, y);

        /// <summary>
        /// A finger put down at (x1, y1) of the view, moved in steps to (x2, y2) and lifted, each
        /// event a message of its own. The touch goes to the deepest view under the finger, then up
        /// through its parents until one takes it; that one gets the moves and the lift.
        /// </summary>
        public static bool Drag(Android.Views.View v, float x1, float y1, float x2, float y2, int steps = 4)
        {
            Android.Views.View taker = null;
            var at = new int[2];
            UiLoop.Invoke(() =>
            {
                v.GetLocationOnScreen(at);
                for (var t = v.HitTest(x1, y1); t != null && taker == null; t = t.Parent as Android.Views.View)
                    if (t.DispatchTouch(Event(t, MotionEventActions.Down, at[0] + x1, at[1] + y1))) taker = t;
            });
            if (taker == null) return false;
            for (int i = 1; i <= steps; i++)
            {
                float x = x1 + (x2 - x1) * i / steps, y = y1 + (y2 - y1) * i / steps;
                UiLoop.Invoke(() => taker.DispatchTouch(Event(taker, MotionEventActions.Move, at[0] + x, at[1] + y)));
            }
            UiLoop.Invoke(() => taker.DispatchTouch(Event(taker, MotionEventActions.Up, at[0] + x2, at[1] + y2)));
            return true;
        }

        static MotionEvent Event(Android.Views.View v, MotionEventActions action, float rawX, float rawY)
        {
            var at = new int[2];
            v.GetLocationOnScreen(at);
            return new MotionEvent(action, rawX - at[0], rawY - at[1], rawX, rawY);
        }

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

        /// <summary>What a user sees: the dialog over the current activity if one is open, else the activity and its popups.</summary>
        public static IEnumerable<Android.Views.View> ScreenRoots()
        {
            var dialog = ShownDialogs.LastOrDefault();
            if (dialog != null) return new Android.Views.View[] { dialog.Frame };
            var a = Current;
            return a == null ? new Android.Views.View[0] : new Android.Views.View[] { a.Content }.Concat(Popups.Where(p => p.ContentView != null).Select(p => p.ContentView)).ToList();
        }

        /// <summary>The children a user sees: a closed drawer shows only its content, a pager its current page.</summary>
        public static IEnumerable<Android.Views.View> ShownChildren(Android.Views.View v)
        {
            if (v is Android.Support.V4.Widget.DrawerLayout dl) return dl.IsOpen ? dl.Children.ToList().AsEnumerable().Reverse() : dl.Children.Take(1).ToList();
            if (v is Android.Support.V4.View.ViewPager vp) return vp.CurrentPageView is Android.Views.View cur ? new[] { cur } : new Android.Views.View[0];
            return v is ViewGroup g ? g.Children.ToList() : Enumerable.Empty<Android.Views.View>();
        }

        /// <summary>Every view a user sees on the screen, each before its children.</summary>
        public static IEnumerable<Android.Views.View> Shown() => ScreenRoots().SelectMany(WalkShown).ToList();

        static IEnumerable<Android.Views.View> WalkShown(Android.Views.View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            foreach (var c in ShownChildren(v)) foreach (var d in WalkShown(c)) yield return d;
        }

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

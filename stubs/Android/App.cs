// Stand-in for Android.App: Application, Activity (lifecycle, results, menus), Service, Dialog and
// AlertDialog, notifications (record nothing), the manifest attributes the app carries, and the
// names of the platform's own fragment types.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum NotificationImportance { Low = 2, Default = 3, High = 4 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public string Logo { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The application, as the static Application.Context gives it.</summary>
        public static new Context Context => Device.Application;
        public static System.Threading.SynchronizationContext SynchronizationContext => UiLoop.Context;

        public virtual void OnCreate() { }
        public virtual void OnLowMemory() { }
    }

    public class Service : ContextWrapper
    {
        public Service() { }
        public Service(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Application Application => Device.Application;

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual IBinder OnBind(Intent intent) => null;
        public virtual void OnDestroy() { }
        public virtual void OnLowMemory() { }
        /// <summary>
        /// Does nothing in this stub, unlike Android, which posts the notification and keeps the
        /// service running in the foreground.
        /// </summary>
        public void StartForeground(int id, Notification notification) { }
        public void StopForeground(bool removeNotification) { }
    }

    /// <summary>An activity: created from an Intent, taken through its lifecycle by the Device, drawn nowhere.</summary>
    public class Activity : ContextThemeWrapper
    {
        internal FrameLayout Decor;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal Menu OptionsMenu;
        internal bool Resumed, Started, Created;

        public Activity() { }
        public Activity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Intent Intent { get; set; }
        public Application Application => Device.Application;
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public virtual LayoutInflater LayoutInflater => new LayoutInflater(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public Window Window { get; } = new Window();
        public View CurrentFocus => Focus.Current(Content);
        public string Title { get; set; }
        internal FrameLayout Content => Decor ?? (Decor = new FrameLayout(this) { Id = Android.Resource.Id.Content });

        public void SetContentView(int layoutResID) { Content.RemoveAllViews(); Inflater.Inflate(this, layoutResID, Content, true); }
        public void SetContentView(View view) { Content.RemoveAllViews(); Content.AddView(view); }
        public View FindViewById(int id) => Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)Content.FindViewById(id);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void Finish() => Device.Finish(this);
        public void FinishAffinity() => Device.FinishAll();
        public void SetResult(Result resultCode) { ResultCode = resultCode; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(intent, this, requestCode);
        public void RunOnUiThread(Action action) => UiLoop.Run(action);
        public virtual void InvalidateOptionsMenu() => UiLoop.Post(() => { if (Resumed) BuildMenu(); }, 0);

        // Lifecycle as the Device drives it; the Dispatch hooks let fragment hosts follow.
        internal void PerformCreate(Bundle state) { OnCreate(state); Created = true; DispatchCreate(); }
        internal void PerformStart() { if (Started || IsFinishing) return; OnStart(); Started = true; DispatchStart(); }
        internal void PerformPostCreate() => OnPostCreate(null);
        internal void PerformResume()
        {
            if (Resumed || IsFinishing) return;
            OnResume(); Resumed = true; DispatchResume();
            BuildMenu();
        }
        internal void PerformPause() { if (!Resumed) return; DispatchPause(); OnPause(); Resumed = false; }
        internal void PerformStop() { if (!Started) return; DispatchStop(); OnStop(); Started = false; }
        internal void PerformRestart() => OnRestart();
        internal void PerformDestroy() { DispatchDestroy(); OnDestroy(); IsDestroyed = true; Device.DismissDialogsOf(this); }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal virtual void DispatchCreate() { }
        internal virtual void DispatchStart() { }
        internal virtual void DispatchResume() { }
        internal virtual void DispatchPause() { }
        internal virtual void DispatchStop() { }
        internal virtual void DispatchDestroy() { }

        internal void BuildMenu()
        {
            var menu = new Menu(this);
            if (OnCreateOptionsMenu(menu)) { AddFragmentMenus(menu); OnPrepareOptionsMenu(menu); OptionsMenu = menu; }
            else OptionsMenu = null;
        }

        internal virtual void AddFragmentMenus(Menu menu) { }

        /// <summary>Sends a chosen menu item to the activity, then to its fragments.</summary>
        internal virtual bool SelectMenuItem(IMenuItem item) => OnOptionsItemSelected(item);
        internal IMenu CurrentMenu => OptionsMenu;
    }

    // The platform's own fragments, beside the support library's that the app uses: a file that
    // imports both namespaces names the one it means.
    public class Fragment : Java.Lang.Object { }
    public class DialogFragment : Fragment { }
    public class ListFragment : Fragment { }
    public class FragmentManager : Java.Lang.Object { }
    public class FragmentTransaction : Java.Lang.Object { }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly FrameLayout Frame;

        public Dialog(Context context) : this(context, 0) { }
        /// <summary>
        /// themeResId is ignored in this stub, whereas Android builds the dialog with that theme.
        /// </summary>
        public Dialog(Context context, int themeResId) { Context = context; Frame = new FrameLayout(context) { Id = Android.Resource.Id.Content }; }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public string TitleText { get; private set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(Context);
        public Window Window { get; } = new Window();
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        internal Action<bool> Closed;

        public virtual void SetContentView(View view) { Frame.RemoveAllViews(); Frame.AddView(view); }
        public virtual void SetContentView(int layoutResID) { Frame.RemoveAllViews(); Inflater.Inflate(Context, layoutResID, Frame, true); }
        public View FindViewById(int id) => Frame.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)Frame.FindViewById(id);
        public virtual void SetTitle(string title) { TitleText = title; }
        public virtual void SetTitle(int titleId) { TitleText = Context.GetString(titleId); }
        public void SetCancelable(bool flag) { Cancelable = flag; }
        /// <summary>
        /// Ignored in this stub. In Android it sets whether a touch outside the dialog's window
        /// cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            Device.ShowDialog(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Device.HideDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
            Closed?.Invoke(false);
        }

        public virtual void Cancel()
        {
            if (!IsShowing) return;
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>
        /// In this stub, hiding is a full dismiss: IsShowing turns false and DismissEvent and
        /// Closed fire. In Android, Hide only makes the window invisible, raises no dismiss, and a
        /// later Show brings the same dialog back.
        /// </summary>
        public void Hide() => Dismiss();
    }

    /// <summary>A dialog with a title, a message, and up to three buttons.</summary>
    public class AlertDialog : Dialog
    {
        internal readonly Dictionary<DialogButtonType, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();
        readonly LinearLayout body;
        readonly TextView message;

        public AlertDialog(Context context) : base(context)
        {
            body = new LinearLayout(context) { Orientation = Orientation.Vertical };
            message = new TextView(context) { Visibility = ViewStates.Gone };
            body.AddView(message);
            SetContentView(body);
        }

        public void SetMessage(string text) { message.Text = text; message.Visibility = text == null ? ViewStates.Gone : ViewStates.Visible; }
        public void SetView(View view) => body.AddView(view);

        /// <summary>Presses one of the dialog's buttons: the handler runs and the dialog closes.</summary>
        public void Press(DialogButtonType which)
        {
            if (!Buttons.TryGetValue(which, out var b)) throw new InvalidOperationException("The dialog has no " + which + " button");
            b.Handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, message;
            View view;
            bool cancelable = true;
            readonly Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)> buttons = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { this.context = context; }
            /// <summary>
            /// themeResId is ignored in this stub, unlike Android, where the built dialog takes
            /// that theme.
            /// </summary>
            public Builder(Context context, int themeResId) { this.context = context; }

            public Builder SetTitle(string t) { title = t; return this; }
            public Builder SetTitle(int id) { title = context.GetString(id); return this; }
            public Builder SetMessage(string m) { message = m; return this; }
            public Builder SetMessage(int id) { message = context.GetString(id); return this; }
            public Builder SetView(View v) { view = v; return this; }
            public Builder SetView(int layoutResId) { view = Inflater.Inflate(context, layoutResId, null, false); return this; }
            public Builder SetCancelable(bool c) { cancelable = c; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetPositiveButton(int id, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(context.GetString(id), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetNegativeButton(int id, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(context.GetString(id), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[DialogButtonType.Neutral] = (text, handler); return this; }
            public Builder SetNeutralButton(int id, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(context.GetString(id), handler);

            public AlertDialog Create()
            {
                var d = new AlertDialog(context);
                d.SetTitle(title);
                d.SetMessage(message);
                if (view != null) d.SetView(view);
                d.SetCancelable(cancelable);
                foreach (var b in buttons) d.Buttons[b.Key] = b.Value;
                return d;
            }

            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The id, name and importance are dropped in this stub, while Android keeps them on the
        /// channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    /// <summary>Takes notifications and shows them nowhere (the host prints them).</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification) => Device.Print($"[notification {id}] {notification?.Title} {notification?.Text}");
        public void Cancel(int id) { }
    }

    public class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// Returns a blank PendingIntent and ignores every argument. In Android, the PendingIntent
        /// returned starts the given activity when it is sent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }
}

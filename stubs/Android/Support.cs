// Stand-in for the Android Support libraries (V4 fragments, ViewPager, DrawerLayout,
// NotificationCompat; V7 AppCompatActivity, ActionBar, ActionMode): fragments and transactions
// with a back stack, dialog fragments, pagers that add their pages' fragments, and the action bar
// kept as plain state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;
    public class Fragment : Java.Lang.Object
    {
        internal FragmentManager Manager;
        internal FragmentManager Child;
        internal ViewGroup InlineContainer;
        internal int ContainerId;
        internal int State;
        internal bool Removing;

        public Fragment() { }
        public Fragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public int Id => ContainerId;
        public bool IsAdded => Manager != null && !Removing;
        public bool IsRemoving => Removing;
        public bool IsDetached { get; internal set; }
        public bool IsHidden { get; internal set; }
        public virtual bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible && State >= 3;
        /// <summary>Setting it on an added fragment builds the activity's menu again.</summary>
        public bool HasOptionsMenu { get => hasMenu; set { if (hasMenu == value) return; hasMenu = value; InvalidateMenu(); } }
        bool hasMenu;
        /// <summary>Whether the fragment's items go into the menu: a pager's pages that are not shown add none (setMenuVisibility).</summary>
        internal bool MenuVisible = true;
        internal void SetMenuVisible(bool visible) { if (MenuVisible == visible) return; MenuVisible = visible; InvalidateMenu(); }
        void InvalidateMenu() { if (hasMenu && IsAdded && !IsHidden) Activity?.InvalidateOptionsMenu(); }
        /// <summary>
        /// This is only stored: nothing here keeps the fragment across a configuration change.
        /// </summary>
        public bool RetainInstance { get; set; }
        public Fragment TargetFragment { get; private set; }
        public int TargetRequestCode { get; private set; }
        public FragmentManager FragmentManager => Manager;
        public FragmentManager ChildFragmentManager => Child ?? (Child = new FragmentManager(Activity, this));
        public Android.Content.Res.Resources Resources => (Activity ?? (Context)Device.Application).Resources;
        public LayoutInflater LayoutInflater => new LayoutInflater(Activity);

        public LayoutInflater GetLayoutInflater(Bundle savedFragmentState) => LayoutInflater;
        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public void SetTargetFragment(Fragment fragment, int requestCode) { TargetFragment = fragment; TargetRequestCode = requestCode; }
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityFromFragment(this, intent, requestCode);

        public virtual void OnAttach(Android.App.Activity activity) { }
        /// <summary>
        /// The lifecycle methods always receive a null Bundle here, so no saved state ever comes
        /// back, unlike Android, which passes the saved state when a fragment is recreated.
        /// </summary>
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        /// <summary>Creates the fragment's view; dialog fragments make their dialog here.</summary>
        internal virtual void CreateView(ViewGroup container)
        {
            View = OnCreateView(LayoutInflater, container, null);
            if (View != null)
            {
                if (View.Parent is ViewGroup p) p.RemoveView(View);
                container?.AddView(View);
                OnViewCreated(View, null);
            }
            OnActivityCreated(null);
        }

        internal virtual void DestroyView()
        {
            OnDestroyView();
            if (View?.Parent is ViewGroup p) p.RemoveView(View);
            View = null;
        }

        internal virtual void Started() => OnStart();
        internal virtual void Stopped() => OnStop();
    }

    public class ListFragment : Fragment
    {
        IListAdapter adapter;
        public ListFragment() { }
        public ListFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ListView ListView { get; private set; }
        public IListAdapter ListAdapter { get => adapter; set { adapter = value; if (ListView != null) ListView.Adapter = value; } }
        public virtual void OnListItemClick(ListView l, View v, int position, long id) { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ListView = new ListView(Activity) { Id = Android.Resource.Id.List };
            ListView.ItemClick += (s, e) => OnListItemClick(ListView, e.View, e.Position, e.Id);
            if (adapter != null) ListView.Adapter = adapter;
            return ListView;
        }
    }

    public class DialogFragment : Fragment
    {
        bool cancelable = true;
        bool dismissed;

        public DialogFragment() { }
        public DialogFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Dialog Dialog { get; private set; }
        public bool ShowsDialog { get; set; } = true;
        public bool Cancelable { get => cancelable; set { cancelable = value; Dialog?.SetCancelable(value); } }
        public override bool IsVisible => ShowsDialog && ContainerId == 0 ? IsAdded && Dialog != null && Dialog.IsShowing : base.IsVisible;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnDismiss(IDialogInterface dialog) { if (!dismissed) Dismiss(); }
        public virtual void OnCancel(IDialogInterface dialog) { }

        public void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public int Show(FragmentTransaction transaction, string tag)
        {
            dismissed = false;
            return transaction.Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            if (dismissed) return;
            dismissed = true;
            Dialog?.Dismiss();
            if (Manager != null) Manager.BeginTransaction().Remove(this).Commit();
        }

        internal override void CreateView(ViewGroup container)
        {
            if (!ShowsDialog || ContainerId != 0 || InlineContainer != null) { base.CreateView(container); return; }
            Dialog = OnCreateDialog(null);
            View = OnCreateView(LayoutInflater, null, null);
            if (View != null) { Dialog.SetContentView(View); OnViewCreated(View, null); }
            Dialog.SetCancelable(cancelable);
            Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
            Dialog.Closed = _ => OnDismiss(Dialog);
            OnActivityCreated(null);
        }

        internal override void DestroyView()
        {
            var d = Dialog;
            if (d != null) { d.Closed = null; dismissed = true; d.Dismiss(); }
            base.DestroyView();
            Dialog = null;
        }

        internal override void Started()
        {
            base.Started();
            Dialog?.Show();
        }
    }

    public interface IBackStackEntry
    {
        string Name { get; }
        int Id { get; }
    }

    /// <summary>Keeps a host's fragments and takes them through the host's lifecycle.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Host;
        internal readonly Fragment Parent;
        internal readonly List<Fragment> Added = new List<Fragment>();
        internal readonly List<FragmentTransaction> BackStack = new List<FragmentTransaction>();
        internal int HostState;
        internal readonly List<Action> Pending = new List<Action>();

        internal FragmentManager(FragmentActivity host, Fragment parent) { Host = host; Parent = parent; HostState = parent?.State ?? 0; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag && !f.Removing);
        public IList<Fragment> Fragments => Added.ToList();
        public int BackStackEntryCount => BackStack.Count;
        public IBackStackEntry GetBackStackEntryAt(int index) => BackStack[index];
        public void PopBackStack() => UiLoop.Post(() => PopBackStackImmediate(), 0);
        /// <summary>
        /// The flags are ignored. The top entry is always popped, and popping continues until the
        /// new top entry has the given name. If name is null, only one entry is popped.
        /// </summary>
        public void PopBackStack(string name, int flags) => UiLoop.Post(() => { while (BackStack.Count > 0 && PopBackStackImmediate() && BackStack.LastOrDefault()?.Name != name && name != null) { } }, 0);
        /// <summary>Runs the committed transactions that have not run yet; the host does so as it starts.</summary>
        public bool ExecutePendingTransactions()
        {
            var any = Pending.Count > 0;
            while (Pending.Count > 0) { var run = Pending[0]; Pending.RemoveAt(0); run(); }
            return any;
        }

        public bool PopBackStackImmediate()
        {
            if (BackStack.Count == 0) return false;
            var t = BackStack[BackStack.Count - 1];
            BackStack.RemoveAt(BackStack.Count - 1);
            t.Undo();
            return true;
        }

        ViewGroup Container(Fragment f)
        {
            if (f.InlineContainer != null) return f.InlineContainer;
            if (f.ContainerId == 0) return null;
            var root = Parent != null ? Parent.View : Host.Content;
            return root?.FindViewById(f.ContainerId) as ViewGroup
                ?? throw new InvalidOperationException($"No view found for id 0x{f.ContainerId:x} ({ResourceStore.NameOf(f.ContainerId)}) for fragment {f.GetType().Name}");
        }

        internal void Attach(Fragment f, string tag, int containerId)
        {
            if (tag != null) f.Tag = tag;
            if (containerId != 0) f.ContainerId = containerId;
            f.Removing = false;
            f.Manager = this;
            if (!Added.Contains(f)) Added.Add(f);
            MoveTo(f, HostState);
        }

        internal void Detach(Fragment f)
        {
            f.Removing = true;
            MoveTo(f, 0);
            Added.Remove(f);
            f.Manager = null;
        }

        /// <summary>An inline fragment (a layout's &lt;fragment&gt; element), created at once in the given frame.</summary>
        internal void AddInline(Fragment f, ViewGroup frame, string tag)
        {
            f.InlineContainer = frame;
            f.ContainerId = frame.Id;
            f.Tag = tag;
            f.Manager = this;
            Added.Add(f);
            MoveTo(f, Math.Max(2, HostState));
        }

        /// <summary>Moves a fragment up or down: 1 created, 2 view created, 3 started, 4 resumed.</summary>
        internal void MoveTo(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case 0:
                        f.Activity = Host;
                        f.OnAttach(Host);
                        Host.OnAttachFragment(f);
                        f.OnCreate(null);
                        break;
                    case 1: f.CreateView(Container(f)); break;
                    case 2: f.Started(); break;
                    case 3: f.OnResume(); break;
                }
                f.State++;
                f.Child?.Dispatch(f.State);
            }
            while (f.State > target)
            {
                f.Child?.Dispatch(f.State - 1);
                switch (f.State)
                {
                    case 4: f.OnPause(); break;
                    case 3: f.Stopped(); break;
                    case 2: f.DestroyView(); break;
                    case 1: f.OnDestroy(); f.OnDetach(); f.Activity = null; break;
                }
                f.State--;
            }
        }

        internal void Dispatch(int state)
        {
            HostState = state;
            foreach (var f in Added.ToList()) if (!f.IsDetached) MoveTo(f, state);
        }

        internal IEnumerable<Fragment> All() => Added.ToList().SelectMany(f => new[] { f }.Concat(f.Child?.All() ?? Enumerable.Empty<Fragment>()));
    }

    public class FragmentTransaction : Java.Lang.Object, IBackStackEntry
    {
        public const int TransitFragmentOpen = 4097;

        readonly FragmentManager manager;
        readonly List<(string Op, Fragment Fragment, int Container, string Tag)> ops = new List<(string, Fragment, int, string)>();
        readonly List<Action> undo = new List<Action>();
        bool toBackStack, committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public string Name { get; private set; }
        public int Id { get; private set; }

        FragmentTransaction Op(string op, Fragment f, int container, string tag) { ops.Add((op, f, container, tag)); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op("add", fragment, containerViewId, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op("add", fragment, containerViewId, tag);
        public FragmentTransaction Add(Fragment fragment, string tag) => Op("add", fragment, 0, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op("replace", fragment, containerViewId, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op("replace", fragment, containerViewId, tag);
        public FragmentTransaction Remove(Fragment fragment) => Op("remove", fragment, 0, null);
        public FragmentTransaction Hide(Fragment fragment) => Op("hide", fragment, 0, null);
        public FragmentTransaction Show(Fragment fragment) => Op("show", fragment, 0, null);
        public FragmentTransaction Detach(Fragment fragment) => Op("detach", fragment, 0, null);
        public FragmentTransaction Attach(Fragment fragment) => Op("attach", fragment, 0, null);
        public FragmentTransaction AddToBackStack(string name) { toBackStack = true; Name = name; return this; }
        /// <summary>
        /// The transition is ignored; fragments appear and disappear with no animation.
        /// </summary>
        public FragmentTransaction SetTransition(int transit) => this;

        public int Commit()
        {
            if (committed) throw new InvalidOperationException("commit already called");
            committed = true;
            Action run = Run;
            manager.Pending.Add(run);
            UiLoop.Post(() => { if (manager.Pending.Remove(run)) run(); }, 0);
            return toBackStack ? manager.BackStack.Count : -1;
        }

        void Run()
        {
            foreach (var (op, f, container, tag) in ops)
            {
                switch (op)
                {
                    case "add":
                        manager.Attach(f, tag, container);
                        undo.Add(() => manager.Detach(f));
                        break;
                    case "replace":
                        foreach (var old in manager.Added.Where(x => x.ContainerId == container && x != f && !x.Removing).ToList())
                        {
                            manager.Detach(old);
                            undo.Add(() => manager.Attach(old, null, container));
                        }
                        manager.Attach(f, tag, container);
                        undo.Add(() => manager.Detach(f));
                        break;
                    case "remove":
                        if (f.Manager != manager) break;
                        int c = f.ContainerId;
                        manager.Detach(f);
                        undo.Add(() => manager.Attach(f, null, c));
                        break;
                    case "hide":
                    case "show":
                        bool hide = op == "hide";
                        f.IsHidden = hide;
                        if (f.View != null) f.View.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
                        f.OnHiddenChanged(hide);
                        undo.Add(() => { f.IsHidden = !hide; if (f.View != null) f.View.Visibility = hide ? ViewStates.Visible : ViewStates.Gone; f.OnHiddenChanged(!hide); });
                        break;
                    case "detach":
                        f.IsDetached = true;
                        manager.MoveTo(f, 1);
                        undo.Add(() => { f.IsDetached = false; manager.MoveTo(f, manager.HostState); });
                        break;
                    case "attach":
                        f.IsDetached = false;
                        manager.MoveTo(f, manager.HostState);
                        undo.Add(() => { f.IsDetached = true; manager.MoveTo(f, 1); });
                        break;
                }
            }
            if (toBackStack) { Id = manager.BackStack.Count; manager.BackStack.Add(this); }
            manager.Host?.InvalidateOptionsMenu();
        }

        internal void Undo()
        {
            for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
            manager.Host?.InvalidateOptionsMenu();
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager fragments;
        readonly List<Fragment> resultFragments = new List<Fragment>();

        public FragmentActivity() { }
        public FragmentActivity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentManager SupportFragmentManager => fragments ?? (fragments = new FragmentManager(this, null));

        public virtual void OnAttachFragment(Fragment fragment) { }

        internal void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode)
        {
            resultFragments.Add(fragment);
            Device.StartActivity(intent, this, (resultFragments.Count << 16) | (requestCode & 0xffff));
        }

        /// <summary>Results of StartActivityForResult made by a fragment go back to that fragment.</summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            int index = (requestCode >> 16) - 1;
            if (index >= 0 && index < resultFragments.Count) resultFragments[index].OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
        }

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate()) base.OnBackPressed();
        }

        internal override void DispatchCreate() => SupportFragmentManager.Dispatch(2);
        internal override void DispatchStart() { SupportFragmentManager.ExecutePendingTransactions(); SupportFragmentManager.Dispatch(3); }
        internal override void DispatchResume() => SupportFragmentManager.Dispatch(4);
        internal override void DispatchPause() => SupportFragmentManager.Dispatch(3);
        internal override void DispatchStop() => SupportFragmentManager.Dispatch(2);
        internal override void DispatchDestroy() => SupportFragmentManager.Dispatch(0);

        internal override void AddFragmentMenus(Menu menu)
        {
            foreach (var f in SupportFragmentManager.All().Where(f => f.HasOptionsMenu && f.MenuVisible && f.State >= 3 && !f.IsHidden))
            {
                f.OnCreateOptionsMenu(menu, MenuInflater);
                f.OnPrepareOptionsMenu(menu);
            }
        }

        internal override bool SelectMenuItem(IMenuItem item)
            => base.SelectMenuItem(item) || SupportFragmentManager.All().Where(f => f.HasOptionsMenu && f.MenuVisible && f.State >= 3).Any(f => f.OnOptionsItemSelected(item));
    }

    /// <summary>Pages are fragments, added to the pager's fragment manager as the pager needs them.</summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager manager;
        public FragmentPagerAdapter(FragmentManager fm) { manager = fm; }
        /// <summary>
        /// This constructor leaves the manager null, unlike the FragmentManager one.
        /// </summary>
        public FragmentPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var tag = $"android:switcher:{container.Id}:{position}";
            var f = manager.FindFragmentByTag(tag);
            if (f != null) { f.IsDetached = false; manager.MoveTo(f, manager.HostState); return f; }
            f = GetItem(position);
            if (f != primary) f.MenuVisible = false;
            f.InlineContainer = container;
            manager.Attach(f, tag, container.Id);
            return f;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
        {
            var f = (Fragment)obj;
            f.IsDetached = true;
            manager.MoveTo(f, 1);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object obj) => ((Fragment)obj).View == view;

        Fragment primary;

        /// <summary>The page shown: only its menu items are in the menu.</summary>
        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object obj)
        {
            if (obj == primary) return;
            primary?.SetMenuVisible(false);
            primary = (Fragment)obj;
            primary?.SetMenuVisible(true);
        }
    }

    public static class ActivityCompat
    {
        public static void InvalidateOptionsMenu(Android.App.Activity activity) => activity.InvalidateOptionsMenu();
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// The ticker, small icon, defaults and content intent are ignored. The built
            /// notification carries only the title and text.
            /// </summary>
            public Builder SetTicker(string text) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Notification Build() => n;
        }
    }

    /// <summary>The drawer's toggle in the action bar: opens and closes the drawer, keeps its indicator state.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// All the arguments are ignored. Opening or closing the drawer happens only through
        /// DrawerLayout's own methods and its listener.
        /// </summary>
        public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }
        public bool DrawerIndicatorEnabled { get; set; } = true;
        /// <summary>
        /// This is empty, so it does not sync the indicator with the drawer's state as Android
        /// does. Setting DrawerIndicatorEnabled only changes the property.
        /// </summary>
        public void SyncState() { }
        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnDrawerOpened(View drawerView) { }
        public virtual void OnDrawerClosed(View drawerView) { }
        public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
        public virtual void OnDrawerStateChanged(int newState) { }
    }
}

namespace Android.Support.V4.View
{
    using View = Android.Views.View;
    using Android.Support.V4.App;


    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal ViewPager Pager;
        public abstract int Count { get; }
        /// <summary>
        /// The base throws NotSupportedException. Android's PagerAdapter throws
        /// UnsupportedOperationException when the method is not overridden.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException();
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj) { }
        public virtual bool IsViewFromObject(View view, Java.Lang.Object obj) => view == obj;
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object obj) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual void NotifyDataSetChanged() => Pager?.Populate(true);
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;
        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) foreach (var kv in items) adapter.DestroyItem(this, kv.Key, kv.Value);
                items.Clear();
                adapter = value;
                current = 0;
                if (adapter != null) { adapter.Pager = this; UiLoop.Post(() => Populate(false), 0); }
            }
        }

        public int CurrentItem { get => current; set => SetCurrentItem(value, true); }

        /// <summary>
        /// smoothScroll is ignored and there is no animation. Scrolled, selected and idle-state
        /// callbacks all fire at once with an offset of 0, where Android reports a scroll in
        /// progress across frames.
        /// </summary>
        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null) return;
            item = Math.Max(0, Math.Min(adapter.Count - 1, item));
            if (item == current) return;
            current = item;
            Populate(false);
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0, 0));
            foreach (var l in listeners.ToList()) l.OnPageScrolled(item, 0, 0);
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            foreach (var l in listeners.ToList()) l.OnPageSelected(item);
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(0));
            foreach (var l in listeners.ToList()) l.OnPageScrollStateChanged(0);
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => listeners.Remove(listener);
        public void SetOnPageChangeListener(IOnPageChangeListener listener) { listeners.Clear(); if (listener != null) listeners.Add(listener); }

        /// <summary>Makes the current page and its neighbours exist, and drops the others.</summary>
        internal void Populate(bool dataChanged)
        {
            if (adapter == null) return;
            int n = adapter.Count;
            if (current >= n) current = Math.Max(0, n - 1);
            adapter.StartUpdate(this);
            foreach (var kv in items.ToList())
                if (kv.Key >= n || Math.Abs(kv.Key - current) > OffscreenPageLimit) { adapter.DestroyItem(this, kv.Key, kv.Value); items.Remove(kv.Key); }
            for (int i = Math.Max(0, current - OffscreenPageLimit); i <= Math.Min(n - 1, current + OffscreenPageLimit); i++)
                if (!items.ContainsKey(i)) items[i] = adapter.InstantiateItem(this, i);
            if (items.TryGetValue(current, out var shown)) adapter.SetPrimaryItem(this, current, shown);
            adapter.FinishUpdate(this);
        }

        /// <summary>The view of the page shown now.</summary>
        public View CurrentPageView => adapter != null && items.TryGetValue(current, out var o) ? Children.FirstOrDefault(c => adapter.IsViewFromObject(c, o)) : null;

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels) { Position = position; PositionOffset = positionOffset; PositionOffsetPixels = positionOffsetPixels; }
            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state) { State = state; }
            public int State { get; }
        }
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;
    public static class GravityCompat
    {
        public const int Start = 0x800003;
        public const int End = 0x800005;
    }

    /// <summary>A content view and a drawer beside it (the second child) that opens and closes.</summary>
    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        IDrawerListener listener;

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public bool IsOpen { get; private set; }
        public int LockMode { get; private set; }
        View Drawer => GetChildAt(1);

        public void SetDrawerListener(IDrawerListener l) => listener = l;
        public void SetDrawerLockMode(int lockMode) { LockMode = lockMode; if (lockMode == LockModeLockedClosed && IsOpen) CloseDrawer(0); }
        /// <summary>
        /// The gravity is ignored here, as in OpenDrawer and CloseDrawer. Only one drawer state is
        /// kept, whereas Android tracks each drawer by its gravity.
        /// </summary>
        public bool IsDrawerVisible(int gravity) => IsOpen;
        /// <summary>
        /// Opening and closing happen at once, so OnDrawerSlide and OnDrawerStateChanged are never
        /// called, unlike Android, which reports the slide offset and the dragging and settling
        /// states.
        /// </summary>
        public void OpenDrawer(int gravity) { if (IsOpen) return; IsOpen = true; listener?.OnDrawerOpened(Drawer); }
        public void CloseDrawer(int gravity) { if (!IsOpen) return; IsOpen = false; listener?.OnDrawerClosed(Drawer); }

        public interface IDrawerListener
        {
            void OnDrawerOpened(View drawerView);
            void OnDrawerClosed(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }
    }
}

namespace Android.Support.V7.App
{
    using View = Android.Views.View;
    using Android.Support.V4.App;

    public class AppCompatActivity : FragmentActivity
    {
        public AppCompatActivity() { }
        public AppCompatActivity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ActionBar SupportActionBar { get; } = new ActionBar();
        /// <summary>The action mode shown over the action bar, with its own menu.</summary>
        public Android.Support.V7.View.ActionMode CurrentActionMode { get; internal set; }

        public Android.Support.V7.View.ActionMode StartSupportActionMode(Android.Support.V7.View.ActionMode.ICallback callback)
        {
            CurrentActionMode?.Finish();
            var mode = new Android.Support.V7.View.ActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu)) return null;
            callback.OnPrepareActionMode(mode, mode.Menu);
            return CurrentActionMode = mode;
        }

    }

    public class AppCompatDialogFragment : DialogFragment
    {
        public AppCompatDialogFragment() { }
        public AppCompatDialogFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    /// <summary>The action bar's state: title, custom view, home button, list navigation.</summary>
    public class ActionBar : Java.Lang.Object
    {
        public const int NavigationModeList = 1;
        IOnNavigationListener navigationListener;

        public string Title { get; set; }
        public Android.Views.View CustomView { get; set; }
        public bool ShowsCustomView { get; private set; }
        public bool HomeAsUp { get; private set; }
        public int NavigationMode { get; set; }
        public ISpinnerAdapter NavigationAdapter { get; private set; }
        public int SelectedNavigationIndex { get; private set; }
        public bool IsShowing { get; private set; } = true;

        public void SetDisplayShowCustomEnabled(bool enabled) => ShowsCustomView = enabled;
        public void SetDisplayHomeAsUpEnabled(bool enabled) => HomeAsUp = enabled;
        /// <summary>
        /// This is empty; the enabled value is not kept.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;

        public void SetListNavigationCallbacks(ISpinnerAdapter adapter, IOnNavigationListener callback)
        {
            NavigationAdapter = adapter;
            navigationListener = callback;
        }

        public void SetSelectedNavigationItem(int position)
        {
            if (position < 0) return;
            SelectedNavigationIndex = position;
            navigationListener?.OnNavigationItemSelected(position, NavigationAdapter?.GetItemId(position) ?? position);
        }

        public interface IOnNavigationListener
        {
            bool OnNavigationItemSelected(int itemPosition, long itemId);
        }
    }
}

namespace Android.Support.V7.View
{
    using View = Android.Views.View;
    public class ActionMode : Java.Lang.Object
    {
        readonly Android.Support.V7.App.AppCompatActivity activity;
        readonly ICallback callback;

        internal ActionMode(Android.Support.V7.App.AppCompatActivity activity, ICallback callback)
        {
            this.activity = activity;
            this.callback = callback;
            Menu = new Menu(activity);
        }

        public IMenu Menu { get; }
        public MenuInflater MenuInflater => new MenuInflater(activity);
        /// <summary>
        /// Title and CustomView are only stored, and nothing displays them.
        /// </summary>
        public string Title { get; set; }
        public Android.Views.View CustomView { get; set; }
        public Java.Lang.Object Tag { get; set; }

        public void Finish()
        {
            if (activity.CurrentActionMode != this) return;
            activity.CurrentActionMode = null;
            callback.OnDestroyActionMode(this);
        }

        internal bool Click(IMenuItem item) => callback.OnActionItemClicked(this, item);
        internal Menu Items => (Menu)Menu;

        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}

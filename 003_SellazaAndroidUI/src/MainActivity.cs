/*
 * Hosts the main screen: a navigation drawer built as an expandable list, a container for
 * MainFragment, an exit-demo button and NFC push callbacks. Creation builds the layout and the
 * drawer. Each resume shows the exit button only in demo mode and keeps the screen on if the
 * setting asks for it. Unless a session has started or demo mode is on, resume also locks the
 * drawer and shows the loading fragment. When OnFrameworkReady runs, it unlocks the drawer and
 * puts MainFragment in the container. Drawer taps are dispatched by group and child position, so
 * the click handlers depend on the list order in createNavigationDrawerContents.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using BusinessLogic;
using Common;
using Communication;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Classes;
using Sellaza.AndroidUI.Fragments;
using Sellaza.AndroidUI.Interfaces;
using Plugin.CurrentActivity;
using Plugin.Permissions;

namespace Sellaza.AndroidUI {
	/// <summary>
	/// SingleTask keeps a single instance of this activity in its task; a new launch reuses it
	/// instead of stacking another.
	/// </summary>
	[Activity(Theme = "@style/SellazaTheme.Root", LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
	public class MainActivity : SellazaFragmentActivity, IAddEntityListener, INewProfileCreator {
		const string TAG = "SellazaEnergy.Main";
		const string TagMainFragment = "frag_mainfragment";
		DrawerLayout m_drawerLayout;
		ExpandableListView m_drawerList;
		DrawerToggle m_drawerToggle;
		Button m_exitDemoButton;

		/// <summary>
		/// Wraps the support drawer toggle and adds an IsEnabled switch, so the home button cannot
		/// open a locked drawer. It also changes the action bar title as the drawer opens and
		/// closes.
		/// </summary>
		class DrawerToggle : ActionBarDrawerToggle {
			readonly DrawerLayout m_drawerLayout;
			readonly MainActivity m_parentActivity;

			public DrawerToggle(Activity p0, DrawerLayout p1)
				: base(p0, p1,
					Resource.Drawable.ic_drawer,
					Resource.String.drawer_open,
					Resource.String.drawer_close) {
				// The drawer callbacks use this reference for title and menu updates, so the owner
				// must be a MainActivity.
				m_parentActivity = p0 as MainActivity;
				m_drawerLayout = p1;
				IsEnabled = true;
			}

			public bool IsEnabled { get; set; }

			/// <summary>
			/// Opens or closes the drawer for the home item while enabled. It always returns false,
			/// so MainActivity's handler goes on to its own menu checks.
			/// </summary>
			public bool OnOptionsItemSelected(IMenuItem item) {
				if (item != null && item.ItemId == Android.Resource.Id.Home && IsEnabled) {
					if (m_drawerLayout.IsDrawerVisible(GravityCompat.Start)) {
						m_drawerLayout.CloseDrawer(GravityCompat.Start);
					} else {
						m_drawerLayout.OpenDrawer(GravityCompat.Start);
					}
				}

				return false;
			}

			public override void OnDrawerOpened(View p0) {
				base.OnDrawerOpened(p0);
				// While the drawer is open the title shows the drawer_close text; on closing it
				// returns to drawer_open, the title set at creation.
				m_parentActivity.SetActionBarTitle(Resource.String.drawer_close);
				m_parentActivity.frameworkStateHandler.callInvalidateOptionsMenu(m_parentActivity);
			}

			public override void OnDrawerClosed(View p0) {
				base.OnDrawerClosed(p0);
				m_parentActivity.SetActionBarTitle(Resource.String.drawer_open);
				m_parentActivity.frameworkStateHandler.callInvalidateOptionsMenu(m_parentActivity);
			}
		}

		protected override void ConditionalOnCreate(Bundle bundle) {
			base.ConditionalOnCreate(bundle);
			MenuId = Resource.Menu.mainmenu;

			SetContentView(Resource.Layout.main);
			SetActionBarTitle(Resource.String.drawer_open);

			m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
			m_drawerToggle = new DrawerToggle(this, m_drawerLayout);
			// The toggle is the drawer's listener, so its OnDrawerOpened and OnDrawerClosed run on
			// each change.
			m_drawerLayout.SetDrawerListener(m_drawerToggle);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
			createNavigationDrawerContents();

			// NFC push is set up only from Ice Cream Sandwich on; GetDefaultAdapter returns null
			// on devices without NFC, and that case is only logged.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich) {
				NfcAdapter nfc = NfcAdapter.GetDefaultAdapter(this);
				if (nfc == null) {
					Log.Info(TAG, "Nfc unavailable");
				} else {
					var nfcManager = new SellazaNfcManager();
					nfc.SetNdefPushMessageCallback(nfcManager, this);
					nfc.SetOnNdefPushCompleteCallback(nfcManager, this);
					Log.Info(TAG, "Got nfc adapter");
				}
			}
			Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));

			// Registers this activity and its saved state with the CurrentActivity plugin.
			CrossCurrentActivity.Current.Init(this, bundle);
		}

		protected override void OnPostCreate(Bundle savedInstanceState) {
			base.OnPostCreate(savedInstanceState);
			// Syncing after restore makes the drawer indicator match whether the drawer is open.
			m_drawerToggle.SyncState();
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) {
			base.OnConfigurationChanged(newConfig);
			m_drawerToggle.OnConfigurationChanged(newConfig);
		}

		protected override void ConditionalOnResume() {
			base.ConditionalOnResume();

			Android.Util.Log.Info(TAG, "MainOnResume. App.Instance.DemoMode=" + Sellaza.AndroidUI.Classes.App.Instance.DemoMode.ToString());

			m_exitDemoButton.Visibility = Sellaza.AndroidUI.Classes.App.Instance.DemoMode ? ViewStates.Visible : ViewStates.Gone;

			// The flag added here is cleared in OnPause, so the screen stays on only while this
			// activity is in front.
			if (SettingsManager.Instance.GetKeepAlive(this)) {
				//keep screen on
				Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			}

			// With a started session, or in demo mode, the drawer and fragment are left as they
			// are. Otherwise the drawer stays locked closed until OnFrameworkReady unlocks it.
			if (Sellaza.AndroidUI.Classes.App.Instance.Core.State == AppCoreState.SessionStarted || Sellaza.AndroidUI.Classes.App.Instance.DemoMode) {
				return;
			}

			setDrawerEnabled(false);
			showLoadingFragment();
		}

		protected override void OnFrameworkReady() {
			try {
				base.OnFrameworkReady();
				setDrawerEnabled(true);
				var frag = SupportFragmentManager.FindFragmentByTag(TagMainFragment) as MainFragment;
				// A visible MainFragment is left alone. A hidden one found by tag is reused, and a
				// new one is created only when none exists.
				if (frag != null && frag.IsVisible) {
					return;
				}
				var ft = SupportFragmentManager.BeginTransaction();
				frag = frag ?? MainFragment.NewInstance();

				ft.Replace(Resource.Id.container, frag, TagMainFragment);
				ft.Commit();
			} catch (Exception e) {
				Console.WriteLine(e.Message);
				Console.WriteLine(e.StackTrace);
			}
		}

		protected override void OnPause() {
			Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
			base.OnPause();
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {
			if (m_drawerToggle.OnOptionsItemSelected(item)) {
				return true;
			}

			int itemId = item.ItemId;
			// The help item opens HelpActivity at the main-screen guide page. Any other item,
			// including home after the toggle has handled it, goes to the base handler.
			if (itemId == Resource.Id.hitHelpMain) {
				var intent = new Intent(this, typeof(HelpActivity));
				intent.PutExtra("url", SharedUtils.UserGuideUrls.MainScreen);
				StartActivity(intent);
				return true;
			} else {
				return base.OnOptionsItemSelected(item);
			}
		}

		public override bool OnKeyUp(Keycode keyCode, KeyEvent e) {
			// The hardware menu key toggles the drawer directly, without checking the toggle's
			// IsEnabled, and the key event is consumed.
			if (keyCode == Keycode.Menu) {
				if (m_drawerLayout.IsDrawerVisible(GravityCompat.Start)) {
					m_drawerLayout.CloseDrawer(GravityCompat.Start);
				} else {
					m_drawerLayout.OpenDrawer(GravityCompat.Start);
				}
				return true;
			}
			return base.OnKeyUp(keyCode, e);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) {
			// Hands the results to Plugin.Permissions before the base activity sees them.
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		/// <summary>
		/// With false, the indicator is hidden, the toggle ignores home taps, swipes cannot open
		/// the drawer and the up arrow is removed; true undoes each of these.
		/// </summary>
		private void setDrawerEnabled(bool enabled) {
			//reset and enable the drawer for each time the main fragment is loaded
			m_drawerToggle.DrawerIndicatorEnabled = enabled;
			m_drawerToggle.IsEnabled = enabled;
			m_drawerLayout.SetDrawerLockMode(enabled ? DrawerLayout.LockModeUnlocked : DrawerLayout.LockModeLockedClosed);
			SupportActionBar.SetDisplayHomeAsUpEnabled(enabled);
		}

		/// <summary>
		/// Group and child lists are parallel by index: group 0 is New, 1 Delete, 2 Settings and 3
		/// Help. Settings and Help have empty child lists, so only GroupClick handles them.
		/// Reordering here means changing the position cases in both click handlers.
		/// </summary>
		private void createNavigationDrawerContents() {
			// Get the list
			var groupData = new JavaList<IDictionary<string, object>> {
				new JavaDictionary<string, object> {
					{"group", Resource.String.new_drawer},
					{"groupimg", Resource.Drawable.map_new_white},
				},
				new JavaDictionary<string, object> {
					{"group", Resource.String.delete_drawer},
					{"groupimg", Resource.Drawable.trash_can_white},
				},
				new JavaDictionary<string, object> {
					{"group", Resource.String.settings_drawer},
					{"groupimg", Resource.Drawable.ic_dialog_alert_holo_light},
				},
				new JavaDictionary<string, object> {
					{"group", Resource.String.help_drawer},
					{"groupimg", Resource.Drawable.ic_help},
				},
			};

			var childData = new JavaList<IList<IDictionary<string, object>>> {
				new JavaList<IDictionary<string, object>> {
					new JavaDictionary<string, object>	{
						{"child", Resource.String.components},
						{"childimg", Resource.Drawable.map_white}
					},
					new JavaDictionary<string, object>	{
						{"child", Resource.String.zones},
						{"childimg", Resource.Drawable.color_swatch}
					},
					new JavaDictionary<string, object>	{
						{"child", Resource.String.weekprofiles},
						{"childimg", Resource.Drawable.clock},
					}
				},
				new JavaList<IDictionary<string, object>> {
					new JavaDictionary<string, object>	{
						{"child", Resource.String.components},
						{"childimg", Resource.Drawable.map_new},
					},
					new JavaDictionary<string, object>	{
						{"child", Resource.String.zones},
						{"childimg", Resource.Drawable.color_swatch_black},
					},
					new JavaDictionary<string, object>	{
						{"child", Resource.String.weekprofiles},
						{"childimg", Resource.Drawable.week},
					},
					new JavaDictionary<string, object>	{
						{"child", Resource.String.trash},
						{"childimg", Resource.Drawable.trashcan},
					},
				},
				new JavaList<IDictionary<string, object>>(),//no children for settings
				new JavaList<IDictionary<string, object>>() //no children for help
			};

			// The adapter binds each map's "group"/"groupimg" or "child"/"childimg" values to the
			// title and image views of the row layouts, pairing keys and view ids by array
			// position.
			var adapter = new SellazaExpandedListAdapter(this,
				groupData,
				Resource.Layout.drawer_group_item,
				new[] { "group", "groupimg" },
				new[] { Resource.Id.title, Resource.Id.image },
				childData,
				Resource.Layout.drawer_child_item,
				new[] { "child", "childimg" },
				new[] { Resource.Id.title, Resource.Id.image });

			m_drawerList = FindViewById<ExpandableListView>(Resource.Id.left_drawer);
			m_drawerList.SetAdapter(adapter);
			m_drawerList.ChildClick += m_drawerList_ChildClick;
			m_drawerList.GroupClick += m_drawerList_GroupClick;

			m_exitDemoButton = FindViewById<Button>(Resource.Id.exit_demo_mode_button);
			m_exitDemoButton.Click += m_exitDemoButton_Click;
		}

		void m_exitDemoButton_Click(object sender, EventArgs e) {
			disableDemoMode();

			// close drawer
			if (m_drawerLayout.IsDrawerVisible(GravityCompat.Start)) {
				m_drawerLayout.CloseDrawer(GravityCompat.Start);
			}

			// start wizard
			var intent = new Intent(this, typeof(Sellaza.AndroidUI.Activities.SetupWizardActivity));
			// NewTask with ClearTask starts the wizard in a cleared task, so this activity and any
			// others in that task are removed.
			intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
			StartActivity(intent);
		}

		/// <summary>Stop demo mode, reset App state, clear message queue and all data received from hub.</summary>
		void disableDemoMode() {
			// Stop core
			App.Instance.Core.Stop();

			// Initialize Client Key
			SettingsManager.Instance.SetClientKey(this, new byte[16]);

			// Initialize Message Queue
			SettingsManager.Instance.SetMessageQueue((ConcurrentQueue<HubCommand>)null);

			// Initialize Id Mapper
			SettingsManager.Instance.SetIdMapping((IIdMapper<Common.EntityType>)null);

			// Initialize End Point
			SettingsManager.Instance.SetEndPoint(this, null);
		}

		void m_drawerList_GroupClick(object sender, ExpandableListView.GroupClickEventArgs e) {
			switch (e.GroupPosition) {
				// Settings starts with NewTask and leaves the drawer open; help closes the drawer
				// after starting HelpActivity.
				case 2: // settings, open list
					var intent = new Intent(this, typeof(PreferencesActivity));
					intent.AddFlags(ActivityFlags.NewTask);
					StartActivity(intent);
					break;
				case 3: // help, open page
					var helpIntent = new Intent(this, typeof(HelpActivity));
					helpIntent.PutExtra("url", SharedUtils.UserGuideUrls.UserGuideHome);
					StartActivity(helpIntent);
					m_drawerLayout.CloseDrawer(GravityCompat.Start);
					break;
				// Groups 0 and 1 have children, so a tap toggles their expansion by hand.
				default:
					var expandableListView = (ExpandableListView)sender;
					// toggle expanded state
					if (expandableListView.IsGroupExpanded(e.GroupPosition)) {
						expandableListView.CollapseGroup(e.GroupPosition);
					} else {
						expandableListView.ExpandGroup(e.GroupPosition);
					}
					break;
			}

		}

		/// <summary>
		/// For example, group 1, child 3 starts RemoveItemFragmentActivity with EntityType set to
		/// OverrideGroup, while group 0, child 1 shows the new-zone dialog instead of starting an
		/// activity.
		/// </summary>
		void m_drawerList_ChildClick(object sender, ExpandableListView.ChildClickEventArgs e) {
			Intent intent = null;
			switch (e.GroupPosition) {
				case 0:
					switch (e.ChildPosition) {
						case 0:
							intent = new Intent(this, typeof(Sellaza.AndroidUI.Activities.AddComponentActivity));
							intent.PutExtra("startedFromMain", true);
							StartActivity(intent);
							break;
						case 1:
							var ft = SupportFragmentManager.BeginTransaction();
							var zoneDialog = NewZoneDialogFragment.newInstance();
							zoneDialog.Show(ft, "new_zone_dialog_fragment");
							break;
						case 2:
							var ft2 = SupportFragmentManager.BeginTransaction();
							var dialog = NewProfileDialogFragment.NewInstance();
							dialog.Show(ft2, "new_week_program_fragment");
							break;
						default:
							break;
					}
					break;
				case 1:
					intent = new Intent(this, typeof(RemoveItemFragmentActivity));
					switch (e.ChildPosition) {
						case 0:
							intent.PutExtra("EntityType", (int)RemoveItemFragmentActivity.EntityType.Component);
							break;
						case 1:
							intent.PutExtra("EntityType", (int)RemoveItemFragmentActivity.EntityType.Zone);
							break;
						case 2:
							intent.PutExtra("EntityType", (int)RemoveItemFragmentActivity.EntityType.WeekProfile);
							break;
						case 3:
							intent.PutExtra("EntityType", (int)RemoveItemFragmentActivity.EntityType.OverrideGroup);
							break;

						default:
							break;
					}
					StartActivity(intent);
					break;

				default:
					break;
			}
			// Whatever was chosen, the tapped group is collapsed and the drawer closed.
			m_drawerList.CollapseGroup(e.GroupPosition);
			m_drawerLayout.CloseDrawer(GravityCompat.Start);
		}

		// IAddEntityListener implementation
		public void OnAddZoneChosen() {
			// Same dialog and tag as the drawer's New group, zones child.
			var ft = SupportFragmentManager.BeginTransaction();
			var zoneDialog = NewZoneDialogFragment.newInstance();
			zoneDialog.Show(ft, "new_zone_dialog_fragment");
		}

		// IAddEntityListener implementation
		public void OnAddComponentChosen() {
			// Same launch as the drawer's New group, components child, including the
			// startedFromMain extra.
			var intent = new Intent(this, typeof(Sellaza.AndroidUI.Activities.AddComponentActivity));
			intent.PutExtra("startedFromMain", true);
			StartActivity(intent);
		}

		// IAddEntityListener implementation
		public void OnAddWeekProgramChosen() {
			// Same dialog and tag as the drawer's New group, week profiles child.
			var ft = SupportFragmentManager.BeginTransaction();
			var dialog = NewProfileDialogFragment.NewInstance();
			dialog.Show(ft, "new_week_program_fragment");
		}

		// INewProfileCreator implementation
		public async void CreateNewProfile(string name, Guid basedOnId) {
			// basedOnId must match a stored week profile; First throws when none does, and that
			// throw happens before the try is entered.
			var originalProfile = BusinessLogic.Globals.CurrentWeekProfileLogic.ItemStore.Items
				.First(wp => wp.Id == basedOnId);

			IWeekProfile newProfile = originalProfile.CreateCopyWithName(name);

			try {
				BusinessLogic.Globals.CurrentWeekProfileLogic.Create(newProfile);
			} catch (Exception) {
				// The toast tells the user of the failure; nothing is rethrown from this async void method.
				Toast.MakeText(this, Resource.String.network_error, ToastLength.Short).Show();
			}
		}
	}
}

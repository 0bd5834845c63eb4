/*
 * Lists the zones in a full-screen view built in code: a two-column staggered grid on extra-large
 * tablets, otherwise a ListView, with centred text when there is nothing to show.
 * updateListAdapter is the single refresh path. It runs on view creation, on resume, on every
 * change event from the component, override and zone stores and on hub updates, and every six
 * seconds, and it is always posted to the UI thread. Adapter clicks open zone or component
 * settings, or ask the host activity to add a component.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Content;
using BusinessLogic;
using Sellaza.AndroidUI.Adapters;
using SharedUtils;
using Com.Origamilabs.Library.Views;
using Common;

namespace Sellaza.AndroidUI
{
	public class ZoneOverviewFragment:Fragment
	{
		private const string TAG = "SellazaEnergy.ZoneOverview";
		/// <summary>
		/// The host activity, set in OnAttach and cleared in OnDetach; it is used by the
		/// add-component button.
		/// </summary>
		private IAddEntityListener callback;

		private const int overrideTimeUpdateInterval = 6000;			// 6 seconds
		
		RelativeLayout m_container;
		TextView m_emptyView;
		ListView m_listView;
		StaggeredGridView m_staggeredGridView;
		ZoneOverviewListAdapter m_listAdapter;

		/// <summary>
		/// Repeating refresh timer, created for each view in OnCreateView and disposed in
		/// OnDestroyView.
		/// </summary>
		System.Timers.Timer updateAdapterTimer;

		/// <summary>
		/// Read from a resource boolean, so the layout follows the device's size qualifiers. It
		/// decides whether the grid field or the list field is set.
		/// </summary>
		bool usesGrid;

		public ZoneOverviewFragment() : base() 
		{
		}

		public ZoneOverviewFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		#region Fragment creation helper
		public static ZoneOverviewFragment NewInstance()
		{
			return new ZoneOverviewFragment();
		}

		public override void OnAttach(Android.App.Activity p0)
		{
			base.OnAttach(p0);
			// The host activity must implement IAddEntityListener, or this cast throws an
			// InvalidCastException on attach.
			callback = (IAddEntityListener) p0;
		}

		public override void OnDetach()
		{
			base.OnDetach();
			callback = null;
		}
		#endregion

		public override View OnCreateView (LayoutInflater inflater, ViewGroup parent, Bundle savedInstanceState)
		{
			updateAdapterTimer = new System.Timers.Timer {
				Interval = overrideTimeUpdateInterval,
				AutoReset = true
			};
			updateAdapterTimer.Elapsed += updateListAdapter_Elapsed;

			usesGrid = Resources.GetBoolean(Resource.Boolean.IsXLargeTablet);

			m_container = new RelativeLayout (Activity) {
				LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
			};

			RelativeLayout.LayoutParams textLayoutParams = new RelativeLayout.LayoutParams (
				ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

			textLayoutParams.AddRule (LayoutRules.CenterInParent);

			m_emptyView = new TextView (Activity) {
				LayoutParameters = textLayoutParams
			};
			m_emptyView.SetText (Resource.String.there_are_currently_no_components_list_is_empty);

			// Added before the list or grid. The list takes it as its EmptyView, while
			// updateListAdapter toggles the grid against it by hand.
			m_container.AddView (m_emptyView);

			// The same 5 dp spacing is used for padding, the grid's item margin and the list's
			// divider height.
			int spaceInPixels = Util.DpToPx (Activity, 5);

			if (usesGrid) {
				m_staggeredGridView = new StaggeredGridView (Activity) {
					LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
					ColumnCount = 2
				};

				m_staggeredGridView.SetPadding (spaceInPixels, spaceInPixels, spaceInPixels, spaceInPixels);
				m_staggeredGridView.SetItemMargin (spaceInPixels);

				m_container.AddView (m_staggeredGridView);
			} else {
				// The transparent divider with DividerHeight turns the row gaps into plain
				// spacing. ListView shows m_emptyView by itself whenever the adapter is empty.
				m_listView = new ListView (Activity) {
					LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
					EmptyView = m_emptyView,
					Divider = new ColorDrawable (Color.Transparent),
					DividerHeight = spaceInPixels
				};

				m_listView.SetPadding (spaceInPixels, spaceInPixels, spaceInPixels, spaceInPixels);
				m_container.AddView (m_listView);
			}

			updateListAdapter ();

			return Util.ChangeFonts (m_container);
		}

        public override void OnResume()
		{
			base.OnResume();

			// All twelve store events and the hub update lead to a full refresh. Unlike the home
			// page there is no debounce, so each event posts its own refresh. OnPause removes
			// every handler again.
			Globals.CurrentComponentLogic.ItemStore.ItemsPopulated += ItemStore_ItemUpdated;
			Globals.CurrentComponentLogic.ItemStore.ItemsRemoved += ItemStore_ItemUpdated;
			Globals.CurrentComponentLogic.ItemStore.ItemUpdated += ItemStore_ItemUpdated;
			Globals.CurrentComponentLogic.ItemStore.ItemsAdded += ItemStore_ItemUpdated;

			Globals.CurrentOverrideLogic.ItemStore.ItemsPopulated += ItemStore_ItemUpdated;
			Globals.CurrentOverrideLogic.ItemStore.ItemsRemoved += ItemStore_ItemUpdated;
			Globals.CurrentOverrideLogic.ItemStore.ItemUpdated += ItemStore_ItemUpdated;
			Globals.CurrentOverrideLogic.ItemStore.ItemsAdded += ItemStore_ItemUpdated;

			Globals.CurrentZoneLogic.ItemStore.ItemsPopulated += ItemStore_ItemUpdated;
			Globals.CurrentZoneLogic.ItemStore.ItemsRemoved += ItemStore_ItemUpdated;
			Globals.CurrentZoneLogic.ItemStore.ItemUpdated += ItemStore_ItemUpdated;
			Globals.CurrentZoneLogic.ItemStore.ItemsAdded += ItemStore_ItemUpdated;

			Globals.CurrentHubLogic.ItemStore.ItemUpdated += HubLogicItemStore_ItemUpdated;

			// Catches up on changes missed while paused.
			updateListAdapter();

			updateAdapterTimer.Start();
		}

		public override void OnPause()
		{
			base.OnPause();

			Globals.CurrentComponentLogic.ItemStore.ItemsPopulated -= ItemStore_ItemUpdated;
			Globals.CurrentComponentLogic.ItemStore.ItemsRemoved -= ItemStore_ItemUpdated;
			Globals.CurrentComponentLogic.ItemStore.ItemUpdated -= ItemStore_ItemUpdated;
			Globals.CurrentComponentLogic.ItemStore.ItemsAdded -= ItemStore_ItemUpdated;

			Globals.CurrentOverrideLogic.ItemStore.ItemsPopulated -= ItemStore_ItemUpdated;
			Globals.CurrentOverrideLogic.ItemStore.ItemsRemoved -= ItemStore_ItemUpdated;
			Globals.CurrentOverrideLogic.ItemStore.ItemUpdated -= ItemStore_ItemUpdated;
			Globals.CurrentOverrideLogic.ItemStore.ItemsAdded -= ItemStore_ItemUpdated;

			Globals.CurrentZoneLogic.ItemStore.ItemsPopulated -= ItemStore_ItemUpdated;
			Globals.CurrentZoneLogic.ItemStore.ItemsRemoved -= ItemStore_ItemUpdated;
			Globals.CurrentZoneLogic.ItemStore.ItemUpdated -= ItemStore_ItemUpdated;
			Globals.CurrentZoneLogic.ItemStore.ItemsAdded -= ItemStore_ItemUpdated;

			Globals.CurrentHubLogic.ItemStore.ItemUpdated -= HubLogicItemStore_ItemUpdated;

			updateAdapterTimer.Stop();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// Unhooked, stopped and disposed; OnCreateView builds a new timer for the next view.
			if (updateAdapterTimer != null) {
				updateAdapterTimer.Elapsed -= updateListAdapter_Elapsed;
				updateAdapterTimer.Stop();
				updateAdapterTimer.Dispose();
			}
			// A recreated view gets its adapter from the first updateListAdapter after it.
			m_listAdapter = null;
		}

		void ItemStore_ItemUpdated(object sender, EventArgs e)
		{
			// The refresh touches views, so it is posted to the UI thread.
			Activity.RunOnUiThread(updateListAdapter);
		}

		private void HubLogicItemStore_ItemUpdated(object sender, DataStoreEventArgs<Common.IHub> e)
		{
			Activity.RunOnUiThread(updateListAdapter);
		}

		private void updateListAdapter_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Activity.RunOnUiThread(updateListAdapter);
		}

		/// <summary>
		/// Runs on the UI thread only. The first call for a view creates and wires the adapter;
		/// later calls just reload its data.
		/// </summary>
		void updateListAdapter()
		{
			if (m_listAdapter == null)
			{
				m_listAdapter = new ZoneOverviewListAdapter(Activity);
				m_listAdapter.UpdateData ();

				m_listAdapter.SettingsButtonClick += listAdapter_SettingsButtonClicked;
				m_listAdapter.StatusButtonClick += listAdapter_StatusButtonClicked;
				m_listAdapter.AddComponentButtonClick += listAdapter_AddComponentButtonClick;

				// Only the view created for this device size exists, so the adapter is attached to
				// that one.
				if (usesGrid) {
					m_staggeredGridView.Adapter = m_listAdapter;
				} else {
					m_listView.Adapter = m_listAdapter;
				}

				m_listAdapter.NotifyDataSetChanged ();
			}
			else
			{
				m_listAdapter.UpdateData ();
				m_listAdapter.NotifyDataSetChanged();
			}

			// Only the grid needs this, since the list handles its empty view itself. Count
			// reflects the data reloaded above.
			if (usesGrid) {
				if (m_listAdapter.Count == 0) {
					m_emptyView.Visibility = ViewStates.Visible;
					m_staggeredGridView.Visibility = ViewStates.Gone;
				} else {
					m_emptyView.Visibility = ViewStates.Gone;
					m_staggeredGridView.Visibility = ViewStates.Visible;
				}
			}
		}

		void listAdapter_AddComponentButtonClick(object sender, System.EventArgs e)
		{
			// Hands adding a component to the host activity.
			callback.OnAddComponentChosen();
		}

		void listAdapter_StatusButtonClicked(object sender, System.EventArgs e)
		{
			// The adapter raises these clicks with the zone as sender.
			var zone = (IZone)sender;
			Toast.MakeText(Activity, "Status button for zone \"" + zone.Name + "\" clicked.", ToastLength.Short).Show();
		}

		void listAdapter_SettingsButtonClicked(object sender, System.EventArgs e)
		{
			var zone = (IZone)sender;

			// The entry whose id equals ZoneOverviewListAdapter.ZoneIdOtherUnits opens the
			// component list. Every other zone opens its settings, with its id as the zoneId
			// extra.
			if (zone.Id == ZoneOverviewListAdapter.ZoneIdOtherUnits)
			{
				Intent intent = new Intent (Activity, typeof(Sellaza.AndroidUI.Activities.ComponentListActivity));
				StartActivity (intent);
			} 
			else
			{
				Intent intent = new Intent (Activity, typeof(ZoneSettingsActivity));
				intent.PutExtra ("zoneId", zone.Id);
				StartActivity (intent);
			}
		}
	}
}

/*
 * ConditionalOnCreate builds a multi-choice adapter for the requested entity type and places it in
 * a retained list fragment. Clicking a row enables Continue only while at least one row is
 * checked. Continue opens a confirmation dialog, and its positive click runs the matching remove
 * method, which reads the checked positions back from the list fragment and deletes through the
 * Globals logic objects. After a successful removal the list fragment is replaced by a retained
 * text fragment, and toggleBottomButtons uses that fragment's presence to swap the wait view for
 * the OK button. OK closes the screen, first relaunching the setup wizard if a hub was removed;
 * that flag is kept across recreation through the saved instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using BusinessLogic;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Fragments;
using Android.Util;
using Sellaza.AndroidUI.Activities;
using Sellaza.AndroidUI.Classes;

namespace Sellaza.AndroidUI
{
	/// <summary>
	/// Screen where the user ticks heaters, zones, hubs, week programs or zones with an override and
	/// deletes them (or the overrides) after a confirmation dialog; the "EntityType" int extra picks
	/// which list is shown.
	/// </summary>
	[Activity]
	public class RemoveItemFragmentActivity : SellazaFragmentActivity, AdapterView.IOnItemClickListener
	{
		private const string TAG = "WelraRen.RemoveItem";
		/// <summary>
		/// OnPositiveClick acts on this dialog tag and on the confirmation text tag, and passes
		/// every other tag to the base class.
		/// </summary>
		private const string confirmationDialogTag = "fragment_remove_item_confirmation_dialog";
		/// <summary>
		/// toggleBottomButtons shows OK once a fragment with this tag exists.
		/// </summary>
		private const string confirmationTextFragmentTag = "fragment_remove_item_confirmation";
		private const string listFragmentTag = "fragment_list_etc";

		private EntityType entityType;

		Button m_continueBtn;

		/// <summary>
		/// Set by removeHubs and saved in OnSaveInstanceState, so that okBtn_Click relaunches the
		/// setup wizard instead of only finishing.
		/// </summary>
		private bool shouldRestartApplication;

		/// <summary>
		/// The numeric values match the "EntityType" int extra read in ConditionalOnCreate.
		/// </summary>
		public enum EntityType
		{
			Component = 0,
			Zone = 1,
			Hub = 2,
			WeekProfile = 3,
			OverrideGroup = 4
		};

		protected override void ConditionalOnCreate(Bundle savedInstanceState)
		{
			base.ConditionalOnCreate(savedInstanceState);
			// A removed hub's restart is kept across recreation, e.g. a rotation before OK.
			shouldRestartApplication = savedInstanceState?.GetBoolean("shouldRestartApplication", false) ?? false;

			// A missing extra gives -1, which matches no member and falls to the default case that
			// starts the main activity.
			entityType = (EntityType)Intent.GetIntExtra("EntityType", -1);

			SetContentView(Resource.Layout.fragment_remove_item);
			AddHomeAction();

			m_continueBtn = FindViewById<Button>(Resource.Id.btn_continue);
			// Stays disabled until OnItemClick finds a checked row.
			m_continueBtn.Enabled = false;

			// On recreation the fragment manager restores the retained list fragment and its
			// adapter, so the list is built only on a fresh start.
			if (savedInstanceState == null)
			{
				IListAdapter adapter;
				var emptyListMessage = 0;

				switch (entityType)
				{
					case EntityType.Component:
						SetActionBarTitle(Resource.String.settings_delete_components);
						adapter = new MultiChoiceListAdapter<IComponent>(this, Globals.CurrentComponentLogic.ItemStore.Items);
						emptyListMessage = Resource.String.settings_no_components;
						break;
					case EntityType.Zone:
						SetActionBarTitle(Resource.String.settings_delete_zones);
						adapter = new MultiChoiceListAdapter<IZone>(this, Globals.CurrentZoneLogic.ItemStore.Items);
						emptyListMessage = Resource.String.settings_no_zones;
						break;
					case EntityType.Hub:
						SetActionBarTitle(Resource.String.settings_delete_hubs);
						adapter = new MultiChoiceListAdapter<IHub>(this, Globals.CurrentHubLogic.ItemStore.Items);
						emptyListMessage = Resource.String.no_sellaza_hub_component;
						break;
					case EntityType.WeekProfile:
						SetActionBarTitle(Resource.String.settings_delete_week_programs);
						// Read-only week programs are left out and the rest are sorted by name;
						// ToList fixes the order of the positions the list shows.
						adapter =
							new MultiChoiceListAdapter<IWeekProfile>(this,
								Globals.CurrentWeekProfileLogic.ItemStore.Items.Where(wp => wp.IsReadOnly == false)
									.OrderBy(wp => wp.Name)
									.ToList());
						emptyListMessage = Resource.String.settings_no_week_programs;
						break;
					case EntityType.OverrideGroup:
						SetActionBarTitle(Resource.String.settings_delete_overrides);
						// The zones whose own override is set; ticking one clears its override.
						adapter = new MultiChoiceListAdapter<IZone>(this, Globals.CurrentZoneLogic.ItemStore.Items.Where(z =>
						{
							// Only the bool result is used; the override returned through ref is
							// discarded.
							IOverride zoneOverride = null;
							return Globals.CurrentOverrideLogic.isLocalOverrideSet(z, ref zoneOverride);
						}).ToList());
						emptyListMessage = Resource.String.settings_no_overrides;
						break;
					default:
						StartMainActivity(false);
						return;
				}

				// With nothing to delete, a short toast names the empty case and the screen closes
				// before any fragment is added.
				if (adapter.Count == 0)
				{
					Toast.MakeText(this, emptyListMessage, ToastLength.Short).Show();
					Finish();
					return;
				}

				var ft = SupportFragmentManager.BeginTransaction();

				var listFragment = MultiChoiceListFragment.newInstance();
				listFragment.ListAdapter = adapter;
				// Retained so that the adapter, which is not rebuilt on recreation, survives
				// configuration changes.
				listFragment.RetainInstance = true;
				ft.Replace(Resource.Id.fragment_container_root, listFragment, listFragmentTag).Commit();

				// No confirmation fragment exists yet, so this shows the wait view and hides OK.
				toggleBottomButtons();
			}
			Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));
		}
    
		protected override void ConditionalOnResume()
		{
			base.ConditionalOnResume();

			// Handlers are added here and removed in OnPause, so pausing and resuming does not
			// stack duplicate handlers.
			m_continueBtn.Click += continueBtn_Click;
			FindViewById<Button>(Resource.Id.btn_cancel).Click += cancelBtn_Click;
			FindViewById<Button>(Resource.Id.btn_ok).Click += okBtn_Click;

		}

		protected override void OnPause()
		{
			base.OnPause();
			m_continueBtn.Click -= continueBtn_Click;
			FindViewById<Button>(Resource.Id.btn_cancel).Click -= cancelBtn_Click;
			FindViewById<Button>(Resource.Id.btn_ok).Click -= okBtn_Click;

		}

		/// <summary>
		/// Updates the bottom buttons whenever a fragment attaches, including the confirmation text
		/// fragment, whether it was just added or restored after recreation.
		/// </summary>
		public override void OnAttachFragment(Android.Support.V4.App.Fragment p0)
		{
			base.OnAttachFragment(p0);

			toggleBottomButtons();
		}

		void continueBtn_Click(object sender, EventArgs e)
		{
			SellazaAlertDialogFragment newFragment;
			switch (entityType)
			{
				case EntityType.Component:
					newFragment = SellazaAlertDialogFragment.NewInstance(
						Resource.String.settings_delete_components,
						Resource.String.settings_delete_components_message,
						Resource.String.yes,
						0,
						Resource.String.no);
					break;
				case EntityType.Zone:
					newFragment = SellazaAlertDialogFragment.NewInstance(
						Resource.String.settings_delete_zones,
						Resource.String.settings_delete_zones_message,
						Resource.String.yes,
						0,
						Resource.String.no);
					break;
				case EntityType.Hub:
					newFragment = SellazaAlertDialogFragment.NewInstance(
						Resource.String.settings_delete_hubs,
						Resource.String.settings_delete_hubs_message,
						Resource.String.yes,
						0,
						Resource.String.no);
					break;
				case EntityType.WeekProfile:
					// First throws if no week profile is marked default; that profile's name is
					// inserted into the message, so the string overload of NewInstance is used.
					var defaultProfileName = Globals.CurrentWeekProfileLogic.ItemStore.Items.First(w => w.IsDefault).Name;
					var message = string.Format(Resources.GetString(Resource.String.week_program_delete_message), defaultProfileName);
					newFragment = SellazaAlertDialogFragment.NewInstance(
							       Resources.GetString(Resource.String.week_program_delete_title),
							       message,
							       Resources.GetString(Resource.String.yes),
							       "",
							       Resources.GetString(Resource.String.no));
					break;
				case EntityType.OverrideGroup:
					newFragment = SellazaAlertDialogFragment.NewInstance(
						Resource.String.settings_delete_overrides,
						Resource.String.settings_delete_overrides_message,
						Resource.String.yes,
						0,
						Resource.String.no);
					break;
				default:
					throw new ArgumentException("Invalid entity type");
			}
			newFragment.Show(SupportFragmentManager, confirmationDialogTag);
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			outState.PutBoolean("shouldRestartApplication", shouldRestartApplication);
		}

		void cancelBtn_Click(object sender, EventArgs e)
		{
			Finish();
		}

		void okBtn_Click(object sender, EventArgs e)
		{
			if (shouldRestartApplication)
			{
				var restartIntent = new Intent(this, typeof(SetupWizardActivity));
				// ClearTop removes any activities above an existing setup wizard instance in the
				// task before the wizard is shown.
				restartIntent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(restartIntent);
			}
			Finish();
		}

		/// <summary>
		/// Returns early when either view cannot be found yet, so this is harmless when called
		/// before the layout exists.
		/// </summary>
		private void toggleBottomButtons()
		{
			var confirmationText = SupportFragmentManager.FindFragmentByTag(confirmationTextFragmentTag);

			var wait = FindViewById<LinearLayout>(Resource.Id.activity_remove_wait);
			var ok = FindViewById<Button>(Resource.Id.btn_ok);

			if (wait == null || ok == null)
			{
				return;
			}

			if (confirmationText == null)
			{
				wait.Visibility = ViewStates.Visible;
				ok.Visibility = ViewStates.Gone;
			}
			else
			{
				wait.Visibility = ViewStates.Gone;
				ok.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// CheckedItemPositions maps list positions to checked flags and can keep unchecked entries
		/// as false, so each value is tested; for example {0: true, 2: false, 3: true} yields the
		/// items at 0 and 3. The items are collected before any Delete, so every position is
		/// resolved first.
		/// </summary>
		private void removeWeekProfiles()
		{
			var listFragment = (Android.Support.V4.App.ListFragment)SupportFragmentManager.FindFragmentByTag(listFragmentTag);
			var candidates = listFragment.ListView.CheckedItemPositions;
			var adapter = (MultiChoiceListAdapter<IWeekProfile>)listFragment.ListAdapter;
			var weekProfiles = new List<IWeekProfile>();

			for (var i = 0; i < candidates.Size(); i++)
				if (candidates.ValueAt(i))
					weekProfiles.Add(adapter.GetItem(candidates.KeyAt(i)));

			foreach (var weekProfile in weekProfiles)
				Globals.CurrentWeekProfileLogic.Delete(weekProfile);
		}

		/// <summary>
		/// Ignores which rows are checked: it clears the stored endpoint, stops the core, and sets
		/// the flag that makes OK relaunch the setup wizard.
		/// </summary>
		private void removeHubs()
		{
			SettingsManager.Instance.SetEndPoint(this, null);
			App.Instance.Core.Stop();
			shouldRestartApplication = true;
		}

		private void removeZones()
		{
			var listFragment = (Android.Support.V4.App.ListFragment)SupportFragmentManager.FindFragmentByTag(listFragmentTag);
			var candidates = listFragment.ListView.CheckedItemPositions;
			var adapter = (MultiChoiceListAdapter<IZone>)listFragment.ListAdapter;
			var zones = new List<IZone>();

			for (var i = 0; i < candidates.Size(); i++)
				if (candidates.ValueAt(i))
					zones.Add(adapter.GetItem(candidates.KeyAt(i)));

			foreach (var zone in zones)
			{
				// A zone's components are deleted before the zone itself, and ToList takes a
				// snapshot so deletion does not run while the store is being enumerated.
				foreach (var comp in Globals.CurrentComponentLogic.ItemStore.Items.Where(c => c.ZoneId == zone.Id).ToList())
					Globals.CurrentComponentLogic.Delete(comp);

				Globals.CurrentZoneLogic.Delete(zone);
			}
		}

		/// <summary>
		/// Deletes inside the loop instead of collecting first; the adapter holds a ToList copy of
		/// the zones, so deletion does not shift the positions being read.
		/// </summary>
		private void removeOverrides()
		{
			var listFragment = (Android.Support.V4.App.ListFragment)SupportFragmentManager.FindFragmentByTag(listFragmentTag);
			var candidates = listFragment.ListView.CheckedItemPositions;
			var adapter = (MultiChoiceListAdapter<IZone>)listFragment.ListAdapter;

			// As the home page's clear-all: a Normal override for the zone takes its override away.
			for (var i = 0; i < candidates.Size(); i++)
				if (candidates.ValueAt(i))
					Globals.CurrentOverrideLogic.Delete(CommandFactory.Override.CreateNowOverride(OverrideMode.Normal, OverrideTarget.Zone, adapter.GetItem(candidates.KeyAt(i)).Id));
		}

		/// <summary>
		/// Uses the same collect-then-delete pattern as removeWeekProfiles, over the component
		/// list.
		/// </summary>
		private void removeComponents()
		{
			var listFragment = (Android.Support.V4.App.ListFragment)SupportFragmentManager.FindFragmentByTag(listFragmentTag);
			var candidates = listFragment.ListView.CheckedItemPositions;
			var adapter = (MultiChoiceListAdapter<IComponent>)listFragment.ListAdapter;
			var compsList = new List<IComponent>();

			for (var i = 0; i < candidates.Size(); i++)
				if (candidates.ValueAt(i))
					compsList.Add(adapter.GetItem(candidates.KeyAt(i)));

			foreach (var comp in compsList)
				Globals.CurrentComponentLogic.Delete(comp);
		}

		/// <summary>
		/// Runs the removal for the current type, then swaps in a confirmation message in place of
		/// the list.
		/// </summary>
		public override void OnPositiveClick(SellazaAlertDialogFragment sender, string tag)
		{
			if (tag != confirmationDialogTag && tag != confirmationTextFragmentTag)
			{
				base.OnPositiveClick(sender, tag);
				return;
			}

			try
			{
				switch (entityType)
				{
					case EntityType.Component:
						removeComponents();
						break;
					case EntityType.Zone:
						removeZones();
						break;
					case EntityType.Hub:
						removeHubs();
						break;
					case EntityType.WeekProfile:
						removeWeekProfiles();
						break;
					case EntityType.OverrideGroup:
						removeOverrides();
						break;
				}
			}
			catch (Exception e)
			{
				// Any failure in a remove method shows the save error, logs the exception and
				// closes the screen, so the confirmation message is never shown.
				Toast.MakeText(this, Resource.String.error_save_failed, ToastLength.Short).Show();
				Log.Info(TAG, "Error while trying to save: " + e);
				Finish();
				return;
			}

			SimpleTextFragment confirmationTextFragment;
			switch (entityType)
			{
				case EntityType.Component:
					confirmationTextFragment = SimpleTextFragment.newInstance(Resource.String.settings_delete_components_toast);
					break;
				case EntityType.Zone:
					confirmationTextFragment = SimpleTextFragment.newInstance(Resource.String.settings_delete_zones_toast);
					break;
				case EntityType.WeekProfile:
					confirmationTextFragment = SimpleTextFragment.newInstance(Resource.String.settings_delete_wp_toast);
					break;
				case EntityType.OverrideGroup:
					confirmationTextFragment = SimpleTextFragment.newInstance(Resource.String.settings_delete_overrides_toast);
					break;
				default:
					// Hub is the only member not named above, so it lands here and gets the hub
					// message.
					confirmationTextFragment = SimpleTextFragment.newInstance(Resource.String.settings_delete_hubs_toast);
					break;
			}
			// Retained, and added under the tag that toggleBottomButtons searches for, so the wait
			// view gives way to OK.
			confirmationTextFragment.RetainInstance = true;

			var ft = SupportFragmentManager.BeginTransaction();
			ft.Replace(Resource.Id.fragment_container_root, confirmationTextFragment, confirmationTextFragmentTag)
				.Commit();
		}

		public override void OnNegativeClick(SellazaAlertDialogFragment sender, string tag)
		{
			// Do nothing
		}

		public override void OnNeutralClick(SellazaAlertDialogFragment sender, string tag)
		{
			// Do nothing
		}

		//
		// ListView.IOnItemClickListener
		//

		#region ListView.IOnItemClickListener implementation

		public void OnItemClick(Android.Widget.AdapterView parent, Android.Views.View view, int position, long id)
		{
			// Continue is enabled as soon as a checked entry is found and disabled when there is
			// none, so unchecking the last row disables it again.
			var fragment = (MultiChoiceListFragment)SupportFragmentManager.FindFragmentByTag(listFragmentTag);
			var candidates = fragment.ListView.CheckedItemPositions;
			for (var i = 0; i < candidates.Size(); i++)
				if (candidates.ValueAt(i))
				{
					m_continueBtn.Enabled = true;
					return;
				}
			m_continueBtn.Enabled = false;
		}

		#endregion
	}
}

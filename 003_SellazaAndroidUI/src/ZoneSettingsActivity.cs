/*
 * Shows the settings of one zone, whose id comes from the "zoneId" intent extra, by placing a
 * ZoneSettingsFragment once the framework reports that it is ready. The fragment's settings are
 * saved in OnPause each time the screen leaves the foreground, unless the zone has been deleted.
 * The options menu opens a rename dialog, whose result reaches OnNameEntered, and a delete
 * confirmation, whose positive click removes the zone's components and then the zone before
 * returning to the main activity. It also opens a help page. The add-entity and new-profile
 * callbacks open dialogs, start the add-component screen, or copy a week profile under a new name.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using BusinessLogic;
using Sellaza.AndroidUI.Fragments;
using Sellaza.AndroidUI.Interfaces;
using Sellaza.AndroidUI.Activities;
using SharedUtils;
using Common;

namespace Sellaza.AndroidUI
{
#pragma warning disable CS0618 // Type or member is obsolete
	// SingleTop reuses an instance that is already on top of the stack, and AdjustPan pans the
	// window for the soft keyboard instead of resizing it.
	[Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustPan, LaunchMode = LaunchMode.SingleTop)]
#pragma warning restore CS0618 // Type or member is obsolete
	public class ZoneSettingsActivity : SellazaFragmentActivity,
		INameChangeDialogHandler, IAddEntityListener, INewProfileCreator
	{
		private const string TAG = "WelraRen.ZoneSettings";
		private const string FragZoneSettings = "zoneSettingsFragment";
		private const string FragEdit = "edit_dialog_fragment";
		private const string FragRemove = "remove_fragment";
		private const string FragNewZone = "new_zone_dialog_fragment";
		private const string FragNewWeekProgram = "new_week_program_fragment";

		private Guid zoneId;

		// Set once the zone is deleted, so leaving the screen saves nothing for it.
		private bool deleted;

		protected override void ConditionalOnCreate(Bundle bundle)
		{
			base.ConditionalOnCreate(bundle);

			SetContentView(Resource.Layout.zone_settings);
			MenuId = Resource.Menu.menu_zone_settings;

			AddHomeAction(onHomeButtonClick);
			zoneId = Intent.GetGuidExtra("zoneId");
			// An empty id leaves no zone to edit, so the user is sent to the main screen.
			if (zoneId == Guid.Empty)
			{
				StartMainActivity(false);
				return;
			}
		}

		protected override void ConditionalOnResume()
		{
			base.ConditionalOnResume();
		}

		protected override void OnPause()
		{
			// This won't fix everything since the app can easily be killed before this event is processed
			//  but in most cases this will do so it's better than nothing.
			if (!deleted)
				save();

			base.OnPause();
		}

		protected override void OnFrameworkReady()
		{
			base.OnFrameworkReady();

			// If no zone has this id there is nothing to show, so the screen closes after starting
			// the main activity.
			var thisZone = Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == zoneId);
			if (thisZone == null)
			{
				Toast.MakeText(this, Resource.String.error_zone_unknown, ToastLength.Short).Show();
				var intent = new Intent(this, typeof(MainActivity));
				StartActivity(intent);
				Finish();
				return;
			}

			SetActionBarTitle(thisZone.Name);

			var frag = SupportFragmentManager.FindFragmentByTag(FragZoneSettings);
			// A visible fragment is left as it is; otherwise an existing one, such as one restored
			// after recreation, is reused, and a new one is made only when none exists.
			if (frag != null && frag.IsVisible)
				return;

			var ft = SupportFragmentManager.BeginTransaction();
			frag = frag ?? ZoneSettingsFragment.NewInstance(zoneId);
			ft.Replace(Resource.Id.fragment_container_root, frag, FragZoneSettings).Commit();
			Sellaza.AndroidUI.Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			Android.Support.V4.App.FragmentTransaction ft;
			switch (item.ItemId)
			{
				case Resource.Id.menu_rename:
					ft = SupportFragmentManager.BeginTransaction();
					// First throws if the zone has left the store by the time rename is chosen.
					var zone = Globals.CurrentZoneLogic.ItemStore.Items.First(z => z.Id == zoneId);
					ChangeNameDialogFragment.NewInstance(
						Resource.String.rename_zone_title,
						Resource.String.rename_zone_message,
						zone.Name)
						.Show(ft, FragEdit);
					break;
				case Resource.Id.menu_remove:
					ft = SupportFragmentManager.BeginTransaction();
					SellazaAlertDialogFragment.NewInstance(
						Resource.String.settings_delete_zones,
						Resource.String.settings_delete_zones_message,
						Resource.String.yes,
						0,
						Resource.String.no)
						.Show(ft, FragRemove);
					break;
				case Resource.Id.menu_help:
					var helpIntent = new Intent(this, typeof(HelpActivity));
					helpIntent.PutExtra("url", UserGuideUrls.ZoneSettings);
					StartActivity(helpIntent);
					break;
				default:
					return base.OnOptionsItemSelected(item);
			}

			return true;
		}

		void onHomeButtonClick()
		{
			Finish();
		}

		/// <summary>
		/// Because this is async void, OnPause does not wait, so the save can finish after the
		/// activity has paused. If the fragment is missing, calling SaveSettings throws a
		/// NullReferenceException, and the general catch shows the same toast.
		/// </summary>
		async private void save()
		{
			var fragment = (ZoneSettingsFragment)SupportFragmentManager.FindFragmentByTag(FragZoneSettings);

			try
			{
				await fragment.SaveSettings();
			}
			catch (SellazaBusinessLogicException e)
			{
				Toast.MakeText(this, Resource.String.error_save_failed, ToastLength.Short).Show();
				Log.Info(TAG, "Error while trying to save: " + e);
			}
			catch (Exception e)
			{
				Toast.MakeText(this, Resource.String.error_save_failed, ToastLength.Short).Show();
				Log.Info(TAG, "Error while trying to save: " + e);
			}
		}


		public void OnNameEntered(string name)
		{
			var fragment = (ZoneSettingsFragment)SupportFragmentManager.FindFragmentByTag(FragZoneSettings);
			fragment.ChangeName(name);
			SetActionBarTitle(name);
		}

		public void OnAddZoneChosen()
		{
			var ft = SupportFragmentManager.BeginTransaction();
			var fragment = SupportFragmentManager.FindFragmentByTag(FragNewZone) as NewZoneDialogFragment;
			fragment = fragment ?? NewZoneDialogFragment.newInstance();
			fragment.Show(ft, FragNewZone);
		}

		public void OnAddComponentChosen()
		{
			var intent = new Intent(this, typeof(AddComponentActivity));
			// Passes this zone's id to the add-component screen under "initialZoneId".
			intent.PutExtra("initialZoneId", zoneId);
			StartActivity(intent);
		}

		public void OnAddWeekProgramChosen()
		{
			var ft = SupportFragmentManager.BeginTransaction();
			var fragment = (SupportFragmentManager.FindFragmentByTag(FragNewWeekProgram) as NewProfileDialogFragment)
				?? NewProfileDialogFragment.NewInstance();
			fragment.Show(ft, FragNewWeekProgram);
		}

		public override void OnPositiveClick(SellazaAlertDialogFragment sender, string tag)
		{
			if (tag != FragRemove)
			{
				base.OnPositiveClick(sender, tag);
				return;
			}

			// Unlike rename, this handler tolerates a zone that is already gone and simply
			// returns.
			var thisZone = Globals.CurrentZoneLogic.ItemStore.GetItems(z => z.Id == zoneId).FirstOrDefault();
			if (thisZone == null) return;

			foreach (var comp in Globals.CurrentComponentLogic.ItemStore.Items.Where(c => c.ZoneId == zoneId))
			{
				Globals.CurrentComponentLogic.Delete(comp);
			}

			Globals.CurrentZoneLogic.Delete(thisZone);
			// Must be set before Finish, because the OnPause that follows would otherwise save
			// settings for the deleted zone.
			deleted = true;

			var intent = new Intent(this, typeof(MainActivity));
			StartActivity(intent);
			Finish();
		}

		public override void OnNegativeClick(SellazaAlertDialogFragment sender, string tag)
		{
			base.OnNegativeClick(sender, tag);
		}

		public override void OnNeutralClick(SellazaAlertDialogFragment sender, string tag)
		{
			base.OnNeutralClick(sender, tag);
		}


		#region INewProfileCreator implementation

		/// <summary>
		/// Copies the week profile with the id basedOnId under the given name. First throws if no
		/// profile has that id, and any failure from Create is rethrown.
		/// </summary>
		async public void CreateNewProfile(string name, Guid basedOnId)
		{
			var profile = Globals.CurrentWeekProfileLogic.ItemStore.Items.First(wp => wp.Id == basedOnId);
			var newProfile = profile.CreateCopyWithName(name);
			try
			{
				Globals.CurrentWeekProfileLogic.Create(newProfile);
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion
	}
}

/*
 * Drives the home screen's whole-house override controls: a circular set of mode buttons, a line
 * describing the hub's active override, and a counter of active local overrides.
 * updateOverrideInfo is the one routine that reads the stores and pushes their state into these
 * widgets. It runs when the view is created, on resume, every six seconds from a repeating timer,
 * and two seconds after the last event in any burst of hub, override or component store events.
 * Store subscriptions and the repeating timer are live only between OnResume and OnPause.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI.Widgets;
using BusinessLogic;
using Common;
using Android.Content;
using System.Timers;
using Android.App;
using SharedUtils;

namespace Sellaza.AndroidUI
{
	public class HomePageFragment : Android.Support.V4.App.Fragment
	{
		private const string TAG = "SellazaEnergy.HomePage";

		/// <summary>
		/// Period of the repeating refresh; the timer is built in OnCreateView, started in OnResume
		/// and stopped in OnPause.
		/// </summary>
		private const int overrideTimeUpdateInterval = 6000;			// 6 seconds

		private CircularHomePageButtons homePageButtons;
		private System.Timers.Timer overrideTimer;
		private TextView overrideTxt;
		private TextView localOverrideInfoTxt;

		/// <summary>
		/// One-shot debounce timer, replaced on each store event by updateOverrideInfoDelayed; it
		/// stays null until the first event.
		/// </summary>
		private System.Timers.Timer updateOverrideGuiTimer;

		public HomePageFragment()
			: base()
		{
		}

		public HomePageFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		#region New Instance Method
		public static HomePageFragment NewInstance()
		{
			return new HomePageFragment();
		}
		#endregion

		public override View OnCreateView(LayoutInflater inflater, ViewGroup parent, Bundle savedInstanceState)
		{
			// Built here because OnCreateView runs before OnResume in the fragment lifecycle, so
			// OnResume and OnPause always find it.
			overrideTimer = new System.Timers.Timer {
				Interval = overrideTimeUpdateInterval,
				AutoReset = true
			};
			overrideTimer.Elapsed += overrideTimerElapsed;

			try
			{
				View view = inflater.Inflate(Resource.Layout.home_page_frag, parent, false);

				homePageButtons = view.FindViewById<CircularHomePageButtons>(Resource.Id.homePageButtons);
				homePageButtons.GlobalStatusClicked += homePageButtons_GlobalStatusClicked;
				homePageButtons.GlobalStatusLongClicked += homePageButtons_GlobalStatusLongClicked;

				overrideTxt = view.FindViewById<TextView>(Resource.Id.overrideText);
				localOverrideInfoTxt = view.FindViewById<TextView>(Resource.Id.activeLocalOverrideCounterTxt);

				overrideTxt.Click += overrideTxt_Click;
				localOverrideInfoTxt.Click += localOverrideInfoTxt_Click;
				// Fills the widgets at once so the screen is correct before the first timer tick
				// or store event.
				updateOverrideInfo();

				// Show info if there's any information we suspect it could be nice to know about
				if (SettingsManager.Instance.GetLastRunAppVersion(Activity) < 4f)
				{
					// Shown while the stored last-run version is below 4. Only the OK button
					// records the current version; Read more opens the help page without recording
					// it, so the dialog appears again the next time the view is created.
					var newVersionInfoDialog = new SellazaAlertDialogBuilder(Activity);
					newVersionInfoDialog
						.SetTitle(Resource.String.newVersionInfoTitle)
						.SetMessage(Resource.String.newVersionInfoMessage)
						.SetPositiveButton(Resource.String.ok, seenNewVersionClick)
						.SetNeutralButton(Resource.String.read_more, seeHelpPage)
						.Create().Show();
				}
				// If we got here from a version with locall overrides, auto insert the app version
				else
				{
					InsertLastAppVersionIntoSetting();
				}

				return Util.ChangeFonts(view);
			}
			catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Reads the installed package's version name and stores it as a float, which the version
		/// check in OnCreateView compares against next time.
		/// </summary>
		void InsertLastAppVersionIntoSetting()
		{
			// Get the app version we are runing right now as float to be stored in the application settings file
			var currentVersionString = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName; 

			float currentVersion;

			// Tries the current culture, then en-US, then the invariant culture; the
			// short-circuiting && stops at the first parse that succeeds. A version name that none
			// of them can read as a number falls back to 4.
			if (!float.TryParse(currentVersionString, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out currentVersion)
				&& !float.TryParse (currentVersionString, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.GetCultureInfo ("en-US"), out currentVersion)
				&& !float.TryParse (currentVersionString, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out currentVersion)) {
				// Fallback to current version number at time of writing if parsing fails for some reason
				currentVersion = 4f;
			}

			SettingsManager.Instance.SetLastRunAppVersion(Activity, currentVersion);
		}

		void seeHelpPage(object sender, DialogClickEventArgs e)
		{
			// Opens the help screen at the local-overrides guide, passed as the url extra.
			Intent intent = new Intent (Activity, typeof(HelpActivity));
			intent.PutExtra ("url", UserGuideUrls.LocalOverrides);
			StartActivity (intent);
		}

		public override void OnResume()
		{
			base.OnResume();
			// Each handler added here is removed in OnPause with the same delegate. This pairing
			// stops callbacks into a paused fragment and keeps each resume from adding a duplicate
			// subscription. Component store updates reuse the override handler, so they also
			// trigger a debounced refresh.
			Globals.CurrentHubLogic.ItemStore.ItemUpdated += HubLogicItemStore_ItemUpdated;

			Globals.CurrentOverrideLogic.ItemStore.ItemsAdded += OverrideLogicItemStore_ItemEvent;
			Globals.CurrentOverrideLogic.ItemStore.ItemsPopulated += OverrideLogicItemStore_ItemEvent;
			Globals.CurrentOverrideLogic.ItemStore.ItemsRemoved += OverrideLogicItemStore_ItemEvent;
			Globals.CurrentOverrideLogic.ItemStore.ItemUpdated += OverrideLogicItemStore_ItemEvent;
			Globals.CurrentComponentLogic.ItemStore.ItemUpdated +=  OverrideLogicItemStore_ItemEvent;
				
			// Refreshes straight away, because events raised while paused were not received.
			updateOverrideInfo();

			overrideTimer.Start();
		}

		public override void OnPause()
		{
			base.OnPause();

			Globals.CurrentHubLogic.ItemStore.ItemUpdated -= HubLogicItemStore_ItemUpdated;

			Globals.CurrentOverrideLogic.ItemStore.ItemsAdded -= OverrideLogicItemStore_ItemEvent;
			Globals.CurrentOverrideLogic.ItemStore.ItemsPopulated -= OverrideLogicItemStore_ItemEvent;
			Globals.CurrentOverrideLogic.ItemStore.ItemUpdated -= OverrideLogicItemStore_ItemEvent;
			Globals.CurrentOverrideLogic.ItemStore.ItemsRemoved -= OverrideLogicItemStore_ItemEvent;
			Globals.CurrentComponentLogic.ItemStore.ItemUpdated -= OverrideLogicItemStore_ItemEvent;

		    overrideTimer.Stop();
			// The debounce timer may never have been created, hence the null-conditional call;
			// stopping it cancels a pending refresh.
			updateOverrideGuiTimer?.Stop();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			overrideTxt.Click -= overrideTxt_Click;
			localOverrideInfoTxt.Click -= localOverrideInfoTxt_Click;

			// Unhooked and then disposed below; OnCreateView builds and wires a fresh timer for
			// any new view.
			overrideTimer.Elapsed -= overrideTimerElapsed;

			if (homePageButtons != null)
			{
				homePageButtons.Dispose();
			}

			if (overrideTxt != null)
			{
				overrideTxt.Dispose();
			}

			if (localOverrideInfoTxt != null)
			{
				localOverrideInfoTxt.Dispose();
			}

			if (overrideTimer != null)
			{
				overrideTimer.Stop();
				overrideTimer.Dispose();
			}
		}

		private void overrideTxt_Click(object sender, EventArgs e)
		{
			// Opens the chooser preset to the mode of the hub's active override, or Normal if no
			// stored override matches.
			OverrideMode mode = getActiveOverrideMode();
			ShowOverrideChooser(mode);
		}

		void localOverrideInfoTxt_Click(object sender, EventArgs e)
		{
			// Asks for confirmation first; only the Clear button removes the local overrides,
			// through PositiveClick.
			var removeOverridesDialog = new SellazaAlertDialogBuilder(Activity);
			removeOverridesDialog
				.SetTitle(Resource.String.clearLocalOverridesTitle)
				.SetMessage(Resource.String.clearLocalOverridesMessage)
				.SetNegativeButton(Resource.String.cancel, NegativeClick)
				.SetPositiveButton(Resource.String.clear, PositiveClick)
				.Create().Show();
		}

		public void NegativeClick(object sender, EventArgs e) 
		{
			// Relies on the sender being the dialog that raised the click; PositiveClick and
			// seenNewVersionClick cast it the same way.
			var dialog = (Dialog)sender;
			dialog.Dismiss ();
		}

		public void seenNewVersionClick(object sender, EventArgs e)
		{
			InsertLastAppVersionIntoSetting();
			var dialog = (Dialog)sender;
			dialog.Dismiss();
		}

		public void PositiveClick(object sender, EventArgs e) 
		{
			// Clears every active local override known to the zone logic, then refreshes at once
			// rather than waiting for a store event or the timer.
			BusinessLogic.Globals.CurrentOverrideLogic.removeAllActiveLocalOverrides(BusinessLogic.Globals.CurrentZoneLogic);

			var dialog = (Dialog)sender;

			dialog.Dismiss ();

			updateOverrideInfo ();
		}

		private void ShowOverrideChooser(OverrideMode overrideMode)
		{
			Intent intent = new Intent (Activity, typeof(Sellaza.AndroidUI.Activities.AdvancedOverrideActivity));
			intent.PutExtra ("mode", (int)overrideMode);
			intent.PutExtra ("target", (int)OverrideTarget.Hub);
			// Empty target id with Hub means the override applies to the whole house.
			intent.PutExtra ("targetId", System.Guid.Empty);
			StartActivity (intent);
		}

		private void HubLogicItemStore_ItemUpdated(object sender, DataStoreEventArgs<IHub> e)
		{
			updateOverrideInfoDelayed();
		}

		private void OverrideLogicItemStore_ItemEvent(object sender, EventArgs dataStoreEventArgs)
		{
			updateOverrideInfoDelayed();
		}

		/// <summary>
		/// Debounces bursts of store events. Each call stops the pending one-shot timer and starts
		/// a new 2-second one, so only the last event in a burst leads to a refresh. For example,
		/// events at 0 s, 0.5 s and 1.5 s give a single refresh at about 3.5 s.
		/// </summary>
		private void updateOverrideInfoDelayed()
		{
			// Make sure we don't flood the GUI thread with widget updates..
			if (updateOverrideGuiTimer != null)
				updateOverrideGuiTimer.Stop();

			updateOverrideGuiTimer = new System.Timers.Timer {
				AutoReset = false,
				Interval = 2000
			};

			updateOverrideGuiTimer.Elapsed += updateOverrideGuiTimer_Elapsed;

			updateOverrideGuiTimer.Start();
		}

		private void updateOverrideGuiTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Elapsed fires on a thread-pool thread, so the widget update is posted to the UI
			// thread; overrideTimerElapsed does the same.
			Activity.RunOnUiThread(updateOverrideInfo);
		}

		private void updateOverrideInfo()
		{
			// getActiveOverride dereferences the active hub, so without one nothing is updated and
			// the widgets keep their last state.
			if (BusinessLogic.Globals.ActiveHub == null)
			{
				return;
			}

			OverrideMode newMode;

			ViewStates overrideTextVisibility;

			var overrideInfoString = string.Empty;

			var override_ = getActiveOverride();

			// No matching override, or a Normal one, hides the description and selects Normal.
			if (override_ == null || override_.Mode == Common.OverrideMode.Normal)
			{
				overrideTextVisibility = ViewStates.Gone;
				newMode = OverrideMode.Normal;
			}
			else
			{
				// A FromTo override whose From time is still ahead keeps its description visible
				// but selects Normal on the buttons. For example, an override from 18:00 viewed at
				// 17:00 shows its text while Normal stays selected. A FromTo override that is not
				// an IFromToOverride is handled the same way.
				if (override_.Type == OverrideType.FromTo) {
					var fromToOverride = ( override_ as Common.IFromToOverride );
					// If we have a FromTo override that is in the future don't show it as current override. Shouldn't set the mode at all really.
					if(fromToOverride != null && fromToOverride.From <= DateTime.Now)
						newMode = override_.Mode;
					else
						newMode = OverrideMode.Normal;
				}
				else
					newMode = override_.Mode;

				overrideTextVisibility = ViewStates.Visible;

				overrideInfoString = Util.GetOverrideText(Activity, override_);
			}

			// Update override info for local overrides
			var numberOfActiveOverrides = BusinessLogic.Globals.CurrentOverrideLogic.getNumberOfActiveLocalOverrides(BusinessLogic.Globals.CurrentZoneLogic);

			// For example, 3 active local overrides fill the numberOfLocalOverrides format with
			// "3". Zero makes the counter Invisible, which keeps its layout space, unlike the Gone
			// used for the description.
			if (numberOfActiveOverrides > 0)
			{
				localOverrideInfoTxt.Text = string.Format(Resources.GetString(Resource.String.numberOfLocalOverrides), numberOfActiveOverrides.ToString());
				localOverrideInfoTxt.Visibility = ViewStates.Visible;
			} else
			{
				localOverrideInfoTxt.Visibility = ViewStates.Invisible;
			}

			System.Console.WriteLine("Updating override status GUI with: " + newMode);

			overrideTxt.Visibility = overrideTextVisibility;
			homePageButtons.SetMode(newMode);
			overrideTxt.Text = overrideInfoString;
			// Clears any dimming on the buttons once the new state has been applied.
			homePageButtons.Dimmed = false;
		}

		private void overrideTimerElapsed(object sender, ElapsedEventArgs e)
		{
			Activity.RunOnUiThread(updateOverrideInfo);

			overrideTimer.Start();
		}

		private static IOverride getActiveOverride()
		{
			// Matches the hub's active override id against the override store and returns null
			// when no stored override has that id. Callers must ensure the active hub is set.
			return Globals.CurrentOverrideLogic.ItemStore.Items
				.FirstOrDefault(o => o.Id == Globals.ActiveHub.ActiveOverrideId);
		}

		private static OverrideMode getActiveOverrideMode()
		{
			var override_ = getActiveOverride();

			return override_ != null ? override_.Mode : OverrideMode.Normal;
		}

		/// <summary>
		/// Sets the clicked mode as a whole-house override that starts now. Timer mode instead gets
		/// an end time of now plus the hub's default away length in minutes; for example, 90 gives
		/// an end 90 minutes from now.
		/// </summary>
		private async void homePageButtons_GlobalStatusClicked(object sender, HomePageButtonClickedEventArgs e)
		{

			IOverride newOverride = null;

			switch (e.OverrideMode)
			{
			case OverrideMode.Normal:
				{
					newOverride = Common.CommandFactory.Override.CreateNowOverride(OverrideMode.Normal, OverrideTarget.Hub, Guid.Empty);
					break;
				}
			case OverrideMode.Comfort:
			case OverrideMode.Eco:
			case OverrideMode.Frost:
			case OverrideMode.Away:
				{
					newOverride = Common.CommandFactory.Override.CreateNowOverride(e.OverrideMode, OverrideTarget.Hub, Guid.Empty);
					break;
				}
			case OverrideMode.Timer:
				{

					DateTime dateTime = DateTime.Now.AddMinutes(Globals.ActiveHub.DefaultAwayOverrideLength);

					newOverride = Common.CommandFactory.Override.CreateTimerOverride(e.OverrideMode, OverrideTarget.Hub, Guid.Empty, dateTime);
					break;
				}
			}

			try
			{
				BusinessLogic.Globals.CurrentOverrideLogic.Create(newOverride);
			}
			catch (Exception)
			{
				// The toast tells the user; nothing is rethrown, as this is an async void handler.
				Android.Widget.Toast.MakeText(this.Activity.ApplicationContext, Resource.String.connectionErrorHomePage, Android.Widget.ToastLength.Short).Show();
				return;
			}

			// On success the widgets are refreshed right away, without waiting for the debounce
			// timer.
			updateOverrideInfo();
		}

		private void homePageButtons_GlobalStatusLongClicked(object sender, HomePageButtonClickedEventArgs e)
		{
			// A long press on Normal resets the house to Normal at once. Any other mode opens the
			// chooser preset to that mode.
			if (e.OverrideMode == OverrideMode.Normal)
			{				
				var normalOverride = Common.CommandFactory.Override.CreateNowOverride(OverrideMode.Normal, OverrideTarget.Hub, System.Guid.Empty);
				Globals.CurrentOverrideLogic.Create(normalOverride);
			}
			else
			{
				ShowOverrideChooser(e.OverrideMode);
			}
		}
	}

	/// <summary>
	/// Carries the mode of the pressed button to both click handlers above.
	/// </summary>
	public class HomePageButtonClickedEventArgs : EventArgs
	{
		public OverrideMode OverrideMode;

		public HomePageButtonClickedEventArgs(OverrideMode overrideMode)
		{
			OverrideMode = overrideMode;
		}
	}
}

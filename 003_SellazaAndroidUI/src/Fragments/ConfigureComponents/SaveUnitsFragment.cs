/*
 * Runs the last step of adding a component: it pairs with the unit when needed, then stores it
 * through the current component logic, with a one-step progress bar. Pairing loops until it works
 * or the user picks Skip in an error dialog. A TaskCompletionSource links the dialog's button
 * callbacks to the awaiting loop. Before each attempt it waits, by polling a volatile flag that
 * hub events set, until the hub is connected and idle. A nested dialog fragment lets the user pick
 * an existing zone or create a new one and reports the choice to the host activity.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Sellaza.AndroidUI.Classes;
using Sellaza.AndroidUI.Interfaces;
using Android.Widget;
using Android.Views;
using Android.Content;
using Common;
using BusinessLogic;
using Sellaza.AndroidUI.Adapters;
using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Fragments.ConfigureComponents
{
	public class SaveUnitsFragment : Android.Support.V4.App.Fragment, ISellazaAlertDialogClickHandler
	{
		const string TAG = "SellazaEnergy.SaveUnitsFragment";

		IConfigureComponentActivity callback;

		TextView m_pairTextView;
		ProgressBar m_progressBar;
		TextView m_progressTextView;
		/// <summary>
		/// Replaced each time the error dialog is shown, so the button handlers always complete the
		/// task for the dialog now on screen.
		/// </summary>
		System.Threading.Tasks.TaskCompletionSource<ErrorAlertResult> m_pairErrorDialogCompletionSource;
		/// <summary>
		/// Written from hub event handlers and read by the polling loop, so it is volatile to keep
		/// each read current.
		/// </summary>
		volatile bool isWaitForHubConnectionFinished;

		public void OnPositiveClick(SellazaAlertDialogFragment sender, string tag)
		{
			// TrySetResult lets a second click pass without throwing once the task has a result.
			m_pairErrorDialogCompletionSource.TrySetResult(ErrorAlertResult.Retry);
		}

		public void OnNegativeClick(SellazaAlertDialogFragment sender, string tag)
		{
			m_pairErrorDialogCompletionSource.TrySetResult(ErrorAlertResult.Skip);
		}

		public void OnNeutralClick(SellazaAlertDialogFragment sender, string tag)
		{
		}


		public static SaveUnitsFragment NewInstance()
		{
			return new SaveUnitsFragment();
		}

		public override void OnAttach(Activity p0)
		{
			base.OnAttach(p0);
			this.callback = (IConfigureComponentActivity)p0;
		}

		public override void OnDetach()
		{
			base.OnDetach();
			this.callback = null;
		}

		public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			// Lets OnCreateOptionsMenu below be called for this fragment.
			HasOptionsMenu = true;
			View v = p0.Inflate(Resource.Layout.SaveUnitsLayout, p1, false);
			m_progressBar = v.FindViewById<ProgressBar>(Resource.Id.saveProgressBar);
			m_progressTextView = v.FindViewById<TextView>(Resource.Id.saveText);
			m_pairTextView = v.FindViewById<TextView>(Resource.Id.pairText);
			// Starts hidden; pairIfNeededAsync shows it again once pairing is over.
			m_progressTextView.Visibility = ViewStates.Gone;
			return v;
		}

		public override void OnCreateOptionsMenu(IMenu p0, MenuInflater p1)
		{
			p1.Inflate(Resource.Menu.configure_units_menu, p0);
			((SellazaBaseFragmentActivity)Activity).FrameworkStateHandler.OnCreateOptionsMenu(p0);
			IMenuItem item = p0.FindItem(Resource.Id.menu_neutral);
			item.SetVisible(false);
			base.OnCreateOptionsMenu(p0, p1);
		}

		/// <summary>
		/// If pairing fails and the user skips, it returns before Create, so the component is never
		/// stored and the progress stays at 0.
		/// </summary>
		public async System.Threading.Tasks.Task SaveComponent(IComponent component)
		{
			Android.Util.Log.Info(TAG, "Saving a component.");
			m_progressBar.Max = 1;
			m_progressBar.Progress = 0;

			if (!await pairIfNeededAsync(component))
			{
				return;
			}

			Globals.CurrentComponentLogic.Create(component);
			m_progressBar.Progress = 1;
		}

		/// <summary>
		/// Returns true at once for a unit found earlier by discovery, or for any product other
		/// than the six listed. Otherwise it shows a pairing prompt and keeps trying until pairing
		/// works (true) or the user skips (false).
		/// </summary>
		private async System.Threading.Tasks.Task<bool> pairIfNeededAsync(IComponent component)
		{
			// Is the newly added unit a unit that has been discovered before?
			if (Globals.CurrentComponentLogic.DiscoveryDataStore.Items.Contains(component))
			{
				return true;
			}
			// Only pair if we know we need pairing
			else if (component.ProductName != ComponentProductName.SellazaOnOffSwitch &&
				     component.ProductName != ComponentProductName.SellazaWaterHeater &&
				     component.ProductName != ComponentProductName.SellazaPowerSocket &&
				     component.ProductName != ComponentProductName.SellazaThermostat &&
				     component.ProductName != ComponentProductName.SellazaWirelessAdapter &&
					 component.ProductName != ComponentProductName.SellazaWirelessThermostat)
			{
				return true;
			}
			// The four wired product types share one prompt; the wireless thermostat and the
			// wireless adapter each have their own. Each prompt is filled in with the component
			// name.
			switch (component.ProductName)
			{
				case ComponentProductName.SellazaOnOffSwitch:
				case ComponentProductName.SellazaPowerSocket:
				case ComponentProductName.SellazaWaterHeater:
				case ComponentProductName.SellazaThermostat:
					m_pairTextView.Text = string.Format(Resources.GetString(Resource.String.setup_text_pair_thermostat_switch), component.Name);
					break;
				case ComponentProductName.SellazaWirelessThermostat:
					m_pairTextView.Text = string.Format(Resources.GetString(Resource.String.setup_text_pair_wireless_thermostat), component.Name);
					break;
				case ComponentProductName.SellazaWirelessAdapter:
					m_pairTextView.Text = string.Format(Resources.GetString(Resource.String.setup_text_pair_wireless_adapter), component.Name);
					break;
				default:
					break;
			}
			m_progressBar.Visibility = ViewStates.Invisible;
			m_progressTextView.Visibility = ViewStates.Invisible;
			m_pairTextView.Visibility = ViewStates.Visible;

			var loopDone = false;
			var pairingSuccess = false;
			while (!loopDone)
			{
				try
				{
					var hub = Sellaza.AndroidUI.Classes.App.Instance.Core.Hub;
					// The flag is reset before subscribing, so an event from an earlier attempt
					// cannot end this wait early. Handlers are added on every try and removed once
					// the wait is over.
					isWaitForHubConnectionFinished = false;
					hub.OnNetworkActivityStopped += finishWaitForHubConnection;
					hub.OnSessionInitFinished += finishWaitForHubConnection;
					var normalView = Activity.FindViewById(Resource.Id.configureComponentViewStub);
					var progressBarView = Activity.FindViewById(Resource.Id.progressBarConfigureCompViewStub);
					// It waits only while the hub is busy or disconnected; meanwhile the progress
					// view stub replaces the normal one.
					if (hub.IsNetworkActivity || !hub.IsConnected)
					{
						System.Console.WriteLine("Starting to wait for Hub to be ready before sending X03.");
						progressBarView.Visibility = ViewStates.Visible;
						normalView.Visibility = ViewStates.Gone;
						await waitForHubConnectionAsync();
						System.Console.WriteLine("Finished waiting for Hub to be ready before sending X03!");
					}
					hub.OnNetworkActivityStopped -= finishWaitForHubConnection;
					hub.OnSessionInitFinished -= finishWaitForHubConnection;

					normalView.Visibility = ViewStates.Visible;
					progressBarView.Visibility = ViewStates.Gone;

					// A false result or any exception leaves loopDone false, which leads to the
					// error dialog below.
					pairingSuccess = await Globals.CurrentBusinessLogicUtils.PairWithComponentAsync(component);
					loopDone = pairingSuccess;
				}
				catch (TimeoutException)
				{
					loopDone = false;
				}
				catch (Exception)
				{
					loopDone = false;
				}

				if (!loopDone)
				{
					// Retry leaves loopDone false, so the loop pairs again; Skip ends the loop and
					// reports failure.
					var result = await showErrorAlertForResultAsync();
					if (result == ErrorAlertResult.Skip)
					{
						loopDone = true;
						pairingSuccess = false;
					}
				}
			}

			// Puts back the layout that was there before pairing started.
			m_progressBar.Visibility = ViewStates.Visible;
			m_progressTextView.Visibility = ViewStates.Visible;
			m_pairTextView.Visibility = ViewStates.Invisible;

			return pairingSuccess;
		}

		/// <summary>
		/// Polls every 100 ms, with no time limit, until an event handler sets the flag.
		/// </summary>
		private async System.Threading.Tasks.Task waitForHubConnectionAsync()
		{
			while (!isWaitForHubConnectionFinished)
			{
				await System.Threading.Tasks.Task.Delay(100);
			}
		}

		/// <summary>
		/// Used for both the network-activity-stopped and the session-init-finished events, so
		/// either one ends the wait.
		/// </summary>
		private void finishWaitForHubConnection(object sender, EventArgs e)
		{
			isWaitForHubConnectionFinished = true;
		}

		/// <summary>
		/// Cancelable is false, so the returned task finishes only when the user presses Retry or
		/// Skip. The handlers above then set the result.
		/// </summary>
		private System.Threading.Tasks.Task<ErrorAlertResult> showErrorAlertForResultAsync()
		{
			m_pairErrorDialogCompletionSource = new System.Threading.Tasks.TaskCompletionSource<ErrorAlertResult>();
			var f = SellazaAlertDialogFragment.NewInstance(0, Resource.String.pair_failure_title, Resource.String.pair_failure_text, 0, Resource.String.Skip);
			f.SetTargetFragment(this, 0);
			f.Cancelable = false;
			var ft = ChildFragmentManager.BeginTransaction();
			f.Show(ft, "PairDialogTag");
			return m_pairErrorDialogCompletionSource.Task;
		}

		private enum ErrorAlertResult
		{
			Skip,
			Retry
		}
	}

	/// <summary>
	/// Shows the zones from the host activity's Adapter and reports the chosen position through
	/// SelectZoneAtPosition, either for a tapped zone or for a newly created one.
	/// </summary>
	class ZoneChooserDialogFragment: Android.Support.V4.App.DialogFragment
	{
		IConfigureComponentActivity callback;

		public static ZoneChooserDialogFragment NewInstance()
		{
			return new ZoneChooserDialogFragment();
		}

		public override void OnAttach(Activity p0)
		{
			base.OnAttach(p0);
			this.callback = (IConfigureComponentActivity)p0;
		}

		public override void OnDetach()
		{
			base.OnDetach();
			this.callback = null;
		}

		public override Dialog OnCreateDialog(Bundle p0)
		{
			LayoutInflater inflater = LayoutInflater.From(Activity);
			// No parent is given; the view goes into the alert dialog through SetView below.
			View v = inflater.Inflate(Resource.Layout.ZoneChooserLayout, null);
			LinearLayout group = v.FindViewById<LinearLayout>(Resource.Id.addZoneGroup);
			Button addBtn = v.FindViewById<Button>(Resource.Id.addZoneBtn);
			EditText et = v.FindViewById<EditText>(Resource.Id.addZoneName);
			Button saveBtn = v.FindViewById<Button>(Resource.Id.addZoneSaveBtn);
			ListView lv = v.FindViewById<ListView>(Resource.Id.zonesList);
			var zonesAdapter = callback.Adapter;
			lv.Adapter = zonesAdapter;

			addBtn.Click += (object sender, EventArgs args) =>
			{
				group.Visibility = ViewStates.Visible;
				addBtn.Visibility = ViewStates.Gone;
			};
			// Creates the zone with the default week profile, then finds its position in the
			// shared adapter so that the new zone becomes the selection.
			saveBtn.Click += async (object sender, EventArgs args) =>
			{
				// A name that fails IsValidSellazaName is reported as the empty-name error.
				if (!et.Text.IsValidSellazaName())
				{
					et.SetError(Resources.GetString(Resource.String.configure_zone_name_error_empty), null);
					et.RequestFocus();
				}
				else
				{
					try
					{
						var newZone = CommandFactory.Zone.Create(Globals.CurrentWeekProfileLogic.DefaultWeekProfileId);
						newZone.Name = et.Text;
						Globals.CurrentZoneLogic.Create(newZone);
						callback.SelectZoneAtPosition(zonesAdapter.GetPosition(newZone));

						// Resets the add-zone form to its collapsed state before dismissing. The
						// list-click handler does the same.
						et.Text = "";
						et.SetError("", null);
						group.Visibility = ViewStates.Gone;
						addBtn.Visibility = ViewStates.Visible;
						Dismiss();
					}
					catch (Exception e)
					{
						et.SetError(Resources.GetString(Resource.String.configure_zone_name_duplicate), null);
						System.Console.WriteLine(e);
					}
				}
			};
			lv.ItemClick += delegate (object o, AdapterView.ItemClickEventArgs e)
			{
				callback.SelectZoneAtPosition(e.Position);
				et.Text = "";
				et.SetError("", null);
				group.Visibility = ViewStates.Gone;
				addBtn.Visibility = ViewStates.Visible;
				Dismiss();
			};

			SellazaAlertDialogBuilder builder = new SellazaAlertDialogBuilder(Activity, 0);
			builder.SetView(v)
				.SetTitle(Resource.String.configure_zone_dialog_heading)
				.SetNegativeButton(Resource.String.cancel, (object sender, DialogClickEventArgs args) =>
				{
					Dismiss();
				});
			return builder.Create();
		}
	}
}

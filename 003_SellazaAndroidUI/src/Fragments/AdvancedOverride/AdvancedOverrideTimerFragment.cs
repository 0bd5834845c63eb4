/*
 * Sets up a timer override that lasts a chosen number of days plus hours from the moment OK is
 * pressed, and hands the command to the host's CreateOverride. Mode, target and target id are
 * passed through the argument bundle. The hours list is changed in place when the days selection
 * changes, so with zero days a zero-hour timer cannot be chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Common;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Interfaces;
using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Fragments.AdvancedOverride
{
	public class AdvancedOverrideTimerFragment : Android.Support.V4.App.Fragment
	{
		const int ViewResourceId = Android.Resource.Layout.SimpleSpinnerItem;
		const int DropdownViewResourceId = Android.Resource.Layout.SimpleSpinnerItem;
		SellazaArrayAdapter<int> daysAdapter;

		/// <summary>
		/// Holds 0 through 7; index 0 is zero days.
		/// </summary>
		IList<int> daysList;
		Spinner daysSpinner;
		SellazaArrayAdapter<int> hoursAdapter;

		/// <summary>
		/// Holds 1 through 23 at first. daysSpinner_ItemSelected puts a leading 0 in front or takes
		/// it out, so the list holds 23 or 24 entries.
		/// </summary>
		IList<int> hoursList;
		Spinner hoursSpinner;

		IAdvancedOverrideActivity m_callback;

		private OverrideMode m_mode;
		private OverrideTarget m_target;
		private Guid m_targetId;

		public static AdvancedOverrideTimerFragment NewInstance(OverrideMode mode, OverrideTarget target, Guid targetId)
		{
			var f = new AdvancedOverrideTimerFragment();
			Bundle b = new Bundle();
			b.PutInt("mode", (int)mode);
			b.PutInt("target", (int)target);
			b.PutGuid("targetId", targetId);
			f.Arguments = b;
			return f;
		}

		public override void OnAttach(Activity p0)
		{
			base.OnAttach(p0);
			m_callback = (IAdvancedOverrideActivity)p0;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			m_mode = (OverrideMode)Arguments.GetInt("mode");
			m_target = (OverrideTarget)Arguments.GetInt("target");
			m_targetId = Arguments.GetGuid("targetId");

			var rootView = inflater.Inflate(Resource.Layout.AdvancedOverrideTimerLayout, container, false);

			rootView.FindViewById<Button>(Resource.Id.buttonCancel).Click += (o, e) =>
			{
				this.Activity.Finish();
			};

			rootView.FindViewById<Button>(Resource.Id.buttonOK).Click += OnPositiveClick;

			daysSpinner = rootView.FindViewById<Spinner>(Resource.Id.daysSpinner);
			hoursSpinner = rootView.FindViewById<Spinner>(Resource.Id.hoursSpinner);
			daysList = Enumerable.Range(0, 8).ToList();
			hoursList = Enumerable.Range(1, 23).ToList();

			daysAdapter = new SellazaArrayAdapter<int>(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, daysList);
			hoursAdapter = new SellazaArrayAdapter<int>(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, hoursList);

			daysAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
			hoursAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);

			daysSpinner.Adapter = daysAdapter;
			hoursSpinner.Adapter = hoursAdapter;

			// With zero days and the hours list starting at 1, the starting choice is a one-hour
			// timer.
			daysSpinner.SetSelection(0);
			hoursSpinner.SetSelection(0);

			daysSpinner.ItemSelected += daysSpinner_ItemSelected;

			return Util.ChangeFonts(rootView);
		}

		/// <summary>
		/// For zero days it takes the leading 0 hour out, and for more than zero it puts one back.
		/// The check on hoursList[0] stops a 0 from being added twice. A new adapter is built over
		/// the same list each time, so the spinner shows the changed contents.
		/// </summary>
		void daysSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			if (daysAdapter.GetItem(e.Position) == 0)
			{
				if (hoursList[0] == 0)
				{
					hoursList.RemoveAt(0);
				}

				hoursSpinner.Adapter = hoursAdapter = new SellazaArrayAdapter<int>(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, hoursList);
				hoursAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
			}
			else
			{
				if (hoursList[0] != 0)
				{
					hoursList.Insert(0, 0);
				}
				hoursSpinner.Adapter = hoursAdapter = new SellazaArrayAdapter<int>(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, hoursList);
				hoursAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
			}
		}

		private void OnPositiveClick(object sender, EventArgs e)
		{
			DateTime now = System.DateTime.Now;
			// SelectedItem is the boxed int from the adapter's list, so it unboxes directly.
			// Example: 2 days and 0 hours ends the timer 48 hours after now.
			int daysToAdd = (int)daysSpinner.SelectedItem;
			int hoursToAdd = (int)hoursSpinner.SelectedItem;
			DateTime overrideTime = now.AddDays(daysToAdd).AddHours(hoursToAdd);
			var timerOverride = CommandFactory.Override.CreateTimerOverride(m_mode, m_target, m_targetId, overrideTime);
			m_callback.CreateOverride(timerOverride);
		}
	}
}

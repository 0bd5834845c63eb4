/*
 * Lets the user pick a start and an end for a from-to override, each as a date and a time of day,
 * and passes the finished command to the host's CreateOverride. Mode, target and target id travel
 * in the fragment's argument bundle and are read back when the view is built. The four spinners
 * each get their own DateTimeArrayAdapter, but the two date adapters share one list and the two
 * time adapters share another. Selection handlers keep the end-time adapter's FirstValidDateTime
 * in step with the chosen start.
 */
using System;
using System.Collections.Generic;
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
	public class AdvancedOverrideFromToFragment : Android.Support.V4.App.Fragment
	{
		const int ViewResourceId = Android.Resource.Layout.SimpleSpinnerItem;
		const int DropdownViewResourceId = Android.Resource.Layout.SimpleSpinnerItem;
		Sellaza.AndroidUI.Adapters.DateTimeArrayAdapter fromDateAdapter;
		Spinner fromDateSpinner;

		Sellaza.AndroidUI.Adapters.DateTimeArrayAdapter fromTimeAdapter;
		Spinner fromTimeSpinner;

		private Sellaza.AndroidUI.Interfaces.IAdvancedOverrideActivity m_callback;

		private OverrideMode m_mode;
		private OverrideTarget m_target;
		private Guid m_targetId;
		Sellaza.AndroidUI.Adapters.DateTimeArrayAdapter toDateAdapter;
		Spinner toDateSpinner;

		Sellaza.AndroidUI.Adapters.DateTimeArrayAdapter toTimeAdapter;
		Spinner toTimeSpinner;

		/// <summary>
		/// Values go into the argument Bundle so that OnCreateView can read them back. The enums
		/// are stored as ints and cast back there.
		/// </summary>
		public static AdvancedOverrideFromToFragment NewInstance(OverrideMode mode, OverrideTarget target, Guid targetId)
		{
			var f = new AdvancedOverrideFromToFragment();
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
			this.m_callback = (IAdvancedOverrideActivity)p0;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Arguments must have been set by NewInstance; a fragment built any other way has a
			// null Arguments and fails here.
			m_mode = (OverrideMode)Arguments.GetInt("mode");
			m_target = (OverrideTarget)Arguments.GetInt("target");
			m_targetId = Arguments.GetGuid("targetId");

			var rootView = inflater.Inflate(Resource.Layout.AdvancedOverrideFromToLayout, container, false);

			rootView.FindViewById<Button>(Resource.Id.buttonCancel).Click += (o, e) =>
			{
				this.Activity.Finish();
			};

			rootView.FindViewById<Button>(Resource.Id.buttonOK).Click += OnPositiveClick;

			fromDateSpinner = rootView.FindViewById<Spinner>(Resource.Id.fromDateSpinner);
			fromTimeSpinner = rootView.FindViewById<Spinner>(Resource.Id.fromTimeSpinner);
			toDateSpinner = rootView.FindViewById<Spinner>(Resource.Id.toDateSpinner);
			toTimeSpinner = rootView.FindViewById<Spinner>(Resource.Id.toTimeSpinner);
			// set up array of days for the next 30 days
			List<DateTime> datesList = new List<DateTime>();
			// set up array of times from 00:00 to 23:45 in 15 minutes intervals
			List<DateTime> timesList = new List<DateTime>();

			// Both lists are anchored at today's midnight. Only the day part of a date item and
			// the hour and minute of a time item are used later.
			var startDate = DateTime.Today;
			int startTimeIndex = 0;
			for (int i = 0; i < 30; i++)
			{
				var d = startDate.AddDays(i);
				datesList.Add(d);
			}
			// This makes 96 slots. startTimeIndex becomes the first slot at or after now: at 10:07
			// the slots 10:00 (index 40) and 10:15 (index 41) are checked, and 41 is kept. After
			// 23:45 no slot qualifies and it stays 0.
			for (int i = 0; i < (24 * 60) / 15; i++)
			{
				var d = startDate.AddMinutes(i * 15);
				if (startTimeIndex == 0 && d >= DateTime.Now)
				{
					startTimeIndex = i;
				}
				timesList.Add(d);
			}

			// The date adapters wrap one list and the time adapters another; only the format
			// string differs between dates and times.
			fromDateAdapter = new Sellaza.AndroidUI.Adapters.DateTimeArrayAdapter(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, datesList, "dd/MM");
			toDateAdapter = new Sellaza.AndroidUI.Adapters.DateTimeArrayAdapter(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, datesList, "dd/MM");
			fromTimeAdapter = new Sellaza.AndroidUI.Adapters.DateTimeArrayAdapter(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, timesList, "HH:mm");
			toTimeAdapter = new Sellaza.AndroidUI.Adapters.DateTimeArrayAdapter(this.Activity, Android.Resource.Layout.SimpleSpinnerItem, timesList, "HH:mm");

			fromDateAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
			fromTimeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
			toDateAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
			toTimeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);

			fromDateSpinner.Adapter = fromDateAdapter;
			fromTimeSpinner.Adapter = fromTimeAdapter;
			toDateSpinner.Adapter = toDateAdapter;
			toTimeSpinner.Adapter = toTimeAdapter;

			// Start and end both begin at today on the same slot, so before any change the range
			// is empty.
			fromDateSpinner.SetSelection(0);
			fromTimeSpinner.SetSelection(startTimeIndex);
			toDateSpinner.SetSelection(0);
			toTimeSpinner.SetSelection(startTimeIndex);

			// The time handlers depend on both date selections, so they are wired only after all
			// four spinners have an adapter and a selection.
			fromDateSpinner.ItemSelected += fromDateSpinner_ItemSelected;
			fromTimeSpinner.ItemSelected += fromTimeSpinner_ItemSelected;
			toDateSpinner.ItemSelected += toDateSpinner_ItemSelected;

			return Util.ChangeFonts(rootView);
		}

		/// <summary>
		/// Reads the current start time and end date from the other spinners' selected positions,
		/// then passes the new start date to the end-date adapter as its FirstValidDateTime.
		/// </summary>
		private void fromDateSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var fromDate = fromDateAdapter.GetItem(e.Position);
			var fromTime = fromTimeAdapter.GetItem(this.fromTimeSpinner.SelectedItemPosition);
			toDateAdapter.FirstValidDateTime = fromDate;
			// Adding one second makes the earliest valid end time strictly later than the start
			// time. On a later end date, any time is allowed.
			var toDate = toDateAdapter.GetItem(toDateSpinner.SelectedItemPosition);
			toTimeAdapter.FirstValidDateTime = (toDate > fromDate) ? DateTime.MinValue : fromTime.AddSeconds(1);
		}

		/// <summary>
		/// If start and end fall on the same day, the earliest end time is the start plus one
		/// second. With a 10:15 start that is 10:15:01, so 10:30 is the first slot at or after it.
		/// On different days MinValue puts no limit on the end time.
		/// </summary>
		private void fromTimeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var fromTime = fromTimeAdapter.GetItem(e.Position);
			var toDate = toDateAdapter.GetItem(toDateSpinner.SelectedItemPosition);
			var fromDate = fromDateAdapter.GetItem(fromDateSpinner.SelectedItemPosition);
			toTimeAdapter.FirstValidDateTime = (fromDate == toDate) ? fromTime.AddSeconds(1) : DateTime.MinValue;
		}

		/// <summary>
		/// The same rule as on a start-date change, seen from the end date: a later end date clears
		/// the limit, and otherwise the start time plus one second is the floor.
		/// </summary>
		private void toDateSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var toDate = toDateAdapter.GetItem(e.Position);
			var fromDate = fromDateAdapter.GetItem(fromDateSpinner.SelectedItemPosition);
			var fromTime = fromTimeAdapter.GetItem(fromTimeSpinner.SelectedItemPosition);
			toTimeAdapter.FirstValidDateTime = (toDate > fromDate) ? DateTime.MinValue : fromTime.AddSeconds(1);
		}

		/// <summary>
		/// Builds the start and end from the date and time spinners, setting seconds to zero, then
		/// moves a start in the past up to now. Example: choosing 10:15 today at 10:20 gives a
		/// start of 10:20 with the current seconds.
		/// </summary>
		private void OnPositiveClick(object sender, EventArgs eventArgs)
		{
			var fromDates = (DateTimeArrayAdapter)fromDateSpinner.Adapter;
			var fromDate = fromDates.GetItem(fromDateSpinner.SelectedItemPosition);
			var fromTimes = (DateTimeArrayAdapter)fromTimeSpinner.Adapter;
			var fromTime = fromTimes.GetItem(fromTimeSpinner.SelectedItemPosition);

			// check calculated datetime with system time
			DateTime startDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, fromTime.Hour, fromTime.Minute, 0);

			var toDates = (DateTimeArrayAdapter)toDateSpinner.Adapter;
			var toDate = toDates.GetItem(toDateSpinner.SelectedItemPosition);
			var toTimes = (DateTimeArrayAdapter)toTimeSpinner.Adapter;
			var toTime = toTimes.GetItem(toTimeSpinner.SelectedItemPosition);

			DateTime endDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, toTime.Hour, toTime.Minute, 0);

			startDate = (startDate > DateTime.Now) ? startDate : DateTime.Now;

			var fromToOverride = CommandFactory.Override.CreateFromToOverride(m_mode, m_target, m_targetId, startDate, endDate);
			m_callback.CreateOverride(fromToOverride);
		}
	}
}

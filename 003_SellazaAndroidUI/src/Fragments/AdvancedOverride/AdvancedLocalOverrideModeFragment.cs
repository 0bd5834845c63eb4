/*
 * Shows a zone name with three override-mode buttons, Comfort, Eco and Away, and reports the
 * chosen mode to the hosting activity through ChooseMode. The host must implement
 * IAdvancedLocalOverrideActivity, because OnAttach casts it. setZoneName has to be called before
 * the view is created, since OnCreateView copies m_zoneName into the title text once. Cancel ends
 * the whole activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI.Interfaces;
using Android.Support.V4.App;
using Common;

namespace Sellaza.AndroidUI.Fragments.AdvancedOverride
{
	public class AdvancedLocalOverrideModeFragment : Android.Support.V4.App.Fragment
	{
		/// <summary>
		/// Set in OnAttach by casting the host activity; an activity that does not implement the
		/// interface throws InvalidCastException there.
		/// </summary>
		IAdvancedLocalOverrideActivity m_callback;

		/// <summary>
		/// Read only in OnCreateView, so a later setZoneName call does not change a view that is
		/// already built.
		/// </summary>
		String m_zoneName;

		public static AdvancedLocalOverrideModeFragment NewInstance()
		{
			return new AdvancedLocalOverrideModeFragment();
		}

		public override void OnAttach(Activity p0)
		{
			base.OnAttach(p0);
			m_callback = (IAdvancedLocalOverrideActivity)p0;
		}

		public void setZoneName(String zoneName)
		{
			this.m_zoneName = zoneName;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.AdvancedLocalOverrideModeLayout, container, false);
			TextView tv = view.FindViewById<TextView>(Resource.Id.advancedOverrideLocalModeName);
			tv.Text = m_zoneName;

			view.FindViewById<ImageButton>(Resource.Id.advanceOverrideLocalComfort).Click +=
				(sender, args) => m_callback.ChooseMode(OverrideMode.Comfort);
			view.FindViewById<ImageButton>(Resource.Id.advanceOverrideLocalEco).Click +=
				(sender, args) => m_callback.ChooseMode(OverrideMode.Eco); 
			view.FindViewById<ImageButton>(Resource.Id.advanceOverrideLocalAway).Click +=
				(sender, args) => m_callback.ChooseMode(OverrideMode.Away);
			view.FindViewById<Button>(Resource.Id.buttonCancel).Click +=
				(sender, args) => Activity.Finish(); //finish since we don't have a fragment to go back to
			return Util.ChangeFonts(view);
		}
	}

}

/*
 * Offers four kinds of advanced override, constant, now, from-to and timer, and forwards each
 * button press to the matching method of the host activity. The host must implement
 * IAdvancedOverrideActivity, because OnAttach casts it. This screen keeps no state of its own.
 * Cancel finishes the activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI.Interfaces;
using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Fragments.AdvancedOverride
{
	public class AdvancedOverrideMainFragment : Android.Support.V4.App.Fragment
	{
		IAdvancedOverrideActivity m_callback;

		public static AdvancedOverrideMainFragment NewInstance()
		{
			return new AdvancedOverrideMainFragment();
		}

		public override void OnAttach(Activity p0)
		{
			base.OnAttach(p0);
			// A host that does not implement the interface throws InvalidCastException here.
			m_callback = (IAdvancedOverrideActivity)p0;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.AdvancedOverrideMainLayout, container, false);
			view.FindViewById<Button>(Resource.Id.advancedOverrideConstant).Click +=
				(sender, args) => m_callback.OnConstantChosen();
			view.FindViewById<Button>(Resource.Id.advancedOverrideNow).Click +=
				(sender, args) => m_callback.OnNowChosen();
			view.FindViewById<Button>(Resource.Id.advancedOverrideFromTo).Click +=
				(sender, args) => m_callback.OnFromToChosen();
			view.FindViewById<Button>(Resource.Id.advancedOverrideTimer).Click +=
				(sender, args) => m_callback.OnTimerChosen();
			view.FindViewById<Button>(Resource.Id.buttonCancel).Click +=
				(sender, args) => Activity.Finish(); //finish since we don't have a fragment to go back to
			return Util.ChangeFonts(view);
		}
	}

}

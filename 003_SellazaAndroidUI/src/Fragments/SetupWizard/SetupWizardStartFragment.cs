/*
 * First setup wizard screen; its two buttons forward to the host activity, one choosing demo mode
 * and one starting setup.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using Sellaza.AndroidUI.Activities;

namespace Sellaza.AndroidUI.Fragments.SetupWizard
{
	using Fragment = Android.Support.V4.App.Fragment;

	class SetupWizardStartFragment : Fragment
	{
		ISetupWizardActivity callback;

		public static SetupWizardStartFragment NewInstance()
		{
			return new SetupWizardStartFragment();
		}

		#region Fragment life cycle
		public override void OnAttach(Android.App.Activity p0)
		{
			base.OnAttach(p0);

			// A host that does not implement ISetupWizardActivity makes this cast throw
			// InvalidCastException.
			callback = (ISetupWizardActivity)p0;
		}

		public override void OnDetach()
		{
			base.OnDetach();

			callback = null;
		}

		public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			View v = p0.Inflate(Resource.Layout.SetupWizardStartLayout, p1, false);

			// The delegates read callback when clicked, so they call whichever host is attached at
			// that moment.
			v.FindViewById<Button>(Resource.Id.setup_wizard_start_demo_btn).Click += delegate { callback.OnDemoModeSelected(); };
			v.FindViewById<Button>(Resource.Id.setup_wizard_start_start_btn).Click += delegate { callback.OnStartSelected(); };

			return Util.ChangeFonts(v);
		}
		#endregion
	}
}

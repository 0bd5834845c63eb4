/*
 * Shows a static layout for the hub connection step, with a help menu item that opens the system
 * setup guide.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Common;

using BusinessLogic;

using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Fragments.SetupWizard
{
	public class SetupWizardConnectHubFragment : Fragment
	{
		public static SetupWizardConnectHubFragment NewInstance()
		{
			return new SetupWizardConnectHubFragment();
		}

		public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			// Needed for OnCreateOptionsMenu to be called at all.
			HasOptionsMenu = true;

            View v = p0.Inflate(Resource.Layout.SetupWizardConnectHubLayout, p1, false);
			
			return Util.ChangeFonts(v);
		}

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.MenuHelp, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem p0)
        {
            // Returning true consumes the help item; other items go to the base class.
            if (p0.ItemId == Resource.Id.menu_help)
            {
                Intent i = new Intent(Activity, typeof(HelpActivity));
                i.PutExtra("url", SharedUtils.UserGuideUrls.SystemSetup);
                StartActivity(i);
                return true;
            }

            return base.OnOptionsItemSelected(p0);
        }
    }
}

/*
 * Shows a bundled HTML page of open-source license notices in a WebView, and closes the screen
 * when the action bar's home button is pressed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;

namespace Sellaza.AndroidUI.Activities
{
    [Activity]
    public class OssLicensesActivity : SellazaBaseFragmentActivity
    {
        WebView webView;

        protected override void ConditionalOnCreate(Bundle bundle)
        {
            base.ConditionalOnCreate(bundle);

            AddHomeAction();

            SetContentView(Resource.Layout.oss_licenses);

            webView = FindViewById<WebView>(Resource.Id.oss_webview);
            webView.LoadUrl("file:///android_asset/html/OssLicenses.html");
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // The action bar home button reports Android.Resource.Id.Home. Finishing returns to
            // the previous screen, and every other item goes to the base class.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

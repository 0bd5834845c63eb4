/*
 * Drives the Settings screen from the drawer through scripted taps and picks, then checks what the
 * entries do. The away-override length must reach the hub as a single U03 message, and the
 * licences entry must open a page that contains Apache text.
 */
using Android.StandIn;
using Android.Webkit;
using Sellaza.AndroidUI;
using Sellaza.AndroidUI.Activities;
using Xunit;

namespace AppTests
{
    /// <summary>Settings, reached from the drawer.</summary>
    [Collection("Globals")]
    public class SettingsTests
    {
        [Fact]
        public void AwayLengthIsSavedOnHubOncePerOk()
        {
            using (var app = new AppSession())
            {
                app.Play("menu home\ntap Settings\ntap \"Length of away override\"\npick days_spinner 1\npick hours_spinner 2\ntap OK");
                Assert.NotNull(app.Hub.WaitFor("<- U03 102000000042 Hub 1560 "));
                // A second U03 within 1.5 seconds would mean that one OK sent the value twice.
                Assert.Null(app.Hub.WaitFor("<- U03 ", 1500));
            }
        }

        [Fact]
        public void LicencesPageIsShipped()
        {
            using (var app = new AppSession())
            {
                app.Play("menu home\ntap Settings\ntap \"Open source licences\"");
                Assert.True(app.Until(() => Device.Current is OssLicensesActivity));
                Assert.Contains("Apache", app.Ui(() => ((WebView)Program.Find("oss_webview")).Page));
            }
        }
    }
}

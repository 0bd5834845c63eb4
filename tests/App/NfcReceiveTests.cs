using System.IO;
using System.Linq;
using Android.StandIn;
using Android.Support.V7.Preferences;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI;
using Sellaza.AndroidUI.Activities;
using Sellaza.AndroidUI.Classes;
using Sellaza.Tests.Integration;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Another phone's hub reaches the app by NFC, as the host runner's nfc command delivers it,
    /// with the hub stand-in running as its own process.
    /// </summary>
    [Collection("Globals")]
    public class NfcReceiveTests
    {
        [Fact]
        public void AHubThatDoesNotAnswerShowsTheErrorAndOneThatAnswersIsSavedAndOpened()
        {
            Device.DataDir = Directory.CreateTempSubdirectory().FullName;
            Device.HasNfc = true;
            using (new StandIn())
            {
                UiLoop.Start(() =>
                {
                    Device.Launch(typeof(MainApplication).Assembly);
                    ClearSettings();
                });
                try
                {
                    UiLoop.Idle(200);
                    UiLoop.Invoke(() => Device.Dialogs.Single().FindViewById<Button>(Resource.Id.sellaza_dialog_positive_button).PerformClick());
                    UiLoop.Idle(200);

                    // The stand-in refuses a serial that is not its own.
                    UiLoop.Invoke(() => Device.NfcDiscovered("__nobohub__[127.0.0.1,102000000099]"));
                    var error = Device.Application.GetString(Resource.String.add_beam_error_connecting_wireless);
                    Assert.True(StandInSession.Until(() => Device.Current?.FindViewById<TextView>(Resource.Id.componentetHasText)?.Text == error, 10000));
                    Assert.Null(SettingsManager.Instance.GetEndPoint(Device.Application));
                    UiLoop.Invoke(() =>
                    {
                        Assert.Equal(ViewStates.Visible, Device.Current.FindViewById<View>(Resource.Id.buttons_divider_layout).Visibility);
                        Device.Current.FindViewById<Button>(Resource.Id.btn_cancel).PerformClick();
                    });
                    UiLoop.Idle(200);

                    UiLoop.Invoke(() => Device.NfcDiscovered("__nobohub__[127.0.0.1," + StandIn.Serial + "]"));
                    Assert.True(StandInSession.Until(() => Device.Current is MainActivity, 10000));
                    Assert.Equal(StandIn.Serial, SettingsManager.Instance.GetEndPoint(Device.Application).HubSn);
                }
                finally
                {
                    UiLoop.Invoke(ClearSettings);
                    UiLoop.Invoke(Device.FinishAll);
                    UiLoop.Idle(200);
                    UiLoop.Quit();
                }
            }
        }

        /// <summary>
        /// The stand-in keeps the preferences it opened whatever the data folder, and App.Instance
        /// lives on: this test begins, and leaves the next one, with no consent, saved hub or
        /// session.
        /// </summary>
        static void ClearSettings()
        {
            App.Instance.Core.Stop();
            PreferenceManager.GetDefaultSharedPreferences(Device.Application).Edit().Clear().Commit();
        }
    }
}

using System.Linq;
using Android.StandIn;
using Android.Widget;
using Sellaza.AndroidUI;
using Sellaza.AndroidUI.Activities;
using Sellaza.Tests.Integration;
using Xunit;

namespace AppTests
{
    /// <summary>Another phone's hub reaches a new phone by NFC, as the host runner's nfc command delivers it.</summary>
    [Collection("Globals")]
    public class NfcReceiveTests
    {
        [Fact]
        public void SharedHubThatDoesNotAnswerShowsTheErrorAndOneThatAnswersIsSavedAndOpened()
        {
            Device.HasNfc = true;
            try
            {
                using (var app = new AppSession(AppSession.Start.Wizard))
                {
                    // The stand-in refuses a serial that is not its own.
                    app.Play("nfc __nobohub__[127.0.0.1,102000000099]");
                    var error = Device.Application.GetString(Resource.String.add_beam_error_connecting_wireless);
                    Assert.True(app.Until(() => Device.Shown().Any(v => v.Id == Resource.Id.componentetHasText && ((TextView)v).Text == error), 10000));
                    Assert.Null(SettingsManager.Instance.GetEndPoint(Device.Application));
                    app.Play("tap btn_cancel");
                    Assert.True(app.Until(() => Device.Current is SetupWizardActivity));

                    app.Play("nfc __nobohub__[127.0.0.1," + StandIn.Serial + "]");
                    Assert.True(app.Until(() => Device.Current is MainActivity, 10000));
                    Assert.Equal(StandIn.Serial, SettingsManager.Instance.GetEndPoint(Device.Application).HubSn);
                }
            }
            finally { Device.HasNfc = false; }
        }
    }
}

/*
 * Tests receiving a hub shared by NFC. One session beams its hub, and the text of its MIME record
 * goes through the nfc command to a second session that starts at the wizard. With the serial
 * swapped, the hub refuses, so an error shows and nothing is saved. Unchanged, the hub is saved
 * and the main screen opens.
 */
using System.Linq;
using System.Text;
using Android.StandIn;
using Android.Widget;
using Sellaza.AndroidUI;
using Sellaza.AndroidUI.Activities;
using Sellaza.Tests.Integration;
using Xunit;

namespace AppTests
{
    /// <summary>A phone's hub, as it shares it by NFC, reaches a new phone, as the host runner's nfc command delivers it.</summary>
    [Collection("Globals")]
    public class NfcReceiveTests
    {
        [Fact]
        public void SharedHubThatDoesNotAnswerShowsTheErrorAndOneThatAnswersIsSavedAndOpened()
        {
            // Device settings are shared by every test in the Globals collection, so NFC is
            // switched back off in finally even when an assertion fails.
            Device.HasNfc = true;
            try
            {
                string payload;
                // The sending session only produces the payload and is disposed before the
                // receiving session starts.
                using (var phone = new AppSession())
                    payload = phone.Ui(() => Encoding.UTF8.GetString(Device.Beam().GetRecords().First(r => r.Tnf == Android.Nfc.NdefRecord.TnfMimeMedia).GetPayload()));
                using (var app = new AppSession(AppSession.Start.Wizard))
                {
                    // The stand-in refuses a serial that is not its own.
                    app.Play("nfc " + payload.Replace(StandIn.Serial, "102000000099"));
                    var error = Device.Application.GetString(Resource.String.add_beam_error_connecting_wireless);
                    // The connection attempt can take a while, so this waits up to ten seconds for
                    // the error text to appear.
                    Assert.True(app.Until(() => Device.Shown().Any(v => v.Id == Resource.Id.componentetHasText && ((TextView)v).Text == error), 10000));
                    Assert.Null(SettingsManager.Instance.GetEndPoint(Device.Application));
                    app.Play("tap btn_cancel");
                    Assert.True(app.Until(() => Device.Current is SetupWizardActivity));

                    app.Play("nfc " + payload);
                    Assert.True(app.Until(() => Device.Current is MainActivity, 10000));
                    Assert.Equal(StandIn.Serial, SettingsManager.Instance.GetEndPoint(Device.Application).HubSn);
                }
            }
            finally { Device.HasNfc = false; }
        }
    }
}

/*
 * Handles NFC beams carrying the app's MIME type in a dialog-styled, single-instance activity.
 * Each resume parses the first NDEF record for a hub ip and serial number. A beam naming the
 * already active hub opens MainActivity. Any other hub is verified with HubVerifier, saved through
 * SetupWizardActivity.SaveVerifiedHub, and followed by LoadingActivity. A failed verification
 * shows an error with Cancel, which opens the setup wizard, and OK, which retries; navigation is
 * skipped while the activity is paused.
 */
using System;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Views;
using Android.Widget;
using Common;
using Communication;
using System.Net;
using Sellaza.AndroidUI.Classes;
using System.Text.RegularExpressions;
using System.Text;
using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Activities
{
    /// <summary>
    /// SingleInstance routes later beams to OnNewIntent instead of to a new activity.
    /// </summary>
    [Activity(Label = "", Theme = "@style/Sellaza.Theme.Dialog", ExcludeFromRecents = true, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance)]
    [IntentFilter(new string[] { "android.nfc.action.NDEF_DISCOVERED" }, Categories = new string[] { "android.intent.category.DEFAULT" }, DataMimeType = "application/com.sellaza.noboenergy")]
    public class NfcReceiverActivity : FragmentActivity
    {
        ViewGroup m_buttonContainer;
        Button m_cancelButton;
        View m_divider;
        TextView m_infoText;
        Button m_okButton;
        ProgressBar m_progressBar;

        // True between OnPause and the next OnResume; startMain does nothing while it is set.
        bool m_paused;

        // Matches a fixed marker followed by brackets that hold an ip of four dot-separated groups
        // of one to three digits, a comma, and an snr of four three-digit groups, each 000 to 255.
        // The snr is therefore always twelve digits, for example 123045200001.
        static readonly Regex SnrBeamRegex = new Regex(@"__nobohub__\[(?<ip>(([0-9]{1,3}\.){3}[0-9]{1,3})),(?<snr>([0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]){4})\]");

        // Replaced by the ip from a matching beam before it is used.
        string m_ip = "0.0.0.1";
        string m_snr;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_nfc_connect);

            m_infoText = FindViewById<TextView>(Resource.Id.componentetHasText);
            m_buttonContainer = FindViewById<ViewGroup>(Resource.Id.buttons_divider_layout);
            m_divider = FindViewById<View>(Resource.Id.footer_divider);
            m_progressBar = FindViewById<ProgressBar>(Resource.Id.checkClockProgressBar);

            m_cancelButton = FindViewById<Button>(Resource.Id.btn_cancel);
            m_okButton = FindViewById<Button>(Resource.Id.btn_save);

            m_okButton.Click += m_okButton_Click;
            m_cancelButton.Click += m_cancelButton_Click;
        }

        protected override void OnResume()
        {
            base.OnResume();

            App.Instance.ActivityIsInForeground = true;
            App.Instance.LastStartedActivityType = GetType();

            m_paused = false;

            // Every resume re-reads Intent, so a beam delivered through OnNewIntent is handled in
            // the resume that follows it.
            if ("android.nfc.action.NDEF_DISCOVERED" == Intent.Action)
            {
                ProcessIntent(Intent);
            }
        }

        protected override void OnPause()
        {
            m_paused = true;
            App.Instance.ActivityIsInForeground = false;
            base.OnPause();
        }

        protected override void OnNewIntent(Intent intent)
        {

            // Only stores the intent; processing happens in OnResume.
            Intent = intent;
        }

        void ProcessIntent(Intent intent)
        {
            var rawMsgs = intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages);
            // only one message sent during the beam
            var msg = (NdefMessage)rawMsgs[0];
            // record 0 contains the MIME type, record 1 is the AAR, if present
            var serverInfo = Encoding.UTF8.GetString(msg.GetRecords()[0].GetPayload());
            // A payload that does not match closes the activity without a message.
            var match = SnrBeamRegex.Match(serverInfo);
            if (match.Success)
            {
                m_ip = match.Groups["ip"].Value;
                m_snr = match.Groups["snr"].Value;
                // A beam naming the hub that is already active goes straight to MainActivity
                // without verification.
                if (BusinessLogic.Globals.CurrentHubLogic != null && BusinessLogic.Globals.ActiveHub != null && BusinessLogic.Globals.ActiveHub.Snr == m_snr)
                {
                    startMain(typeof(MainActivity));
                }
                else
                {
                    // Any other hub is verified at once, as if OK had been tapped.
                    m_okButton_Click(null, null);
                }
            }
            else
            {
                Finish();
            }
        }



        void m_cancelButton_Click(object sender, System.EventArgs e)
        {
            var intent = new Intent(this, typeof(SetupWizardActivity));
            StartActivity(intent);
            Finish();

        }

        async void m_okButton_Click(object sender, EventArgs e)
        {
            // A serial number that fails the check closes the activity silently.
            if (!m_snr.IsValidSerialNumber())
            {
                Finish();
                return;
            }

            m_buttonContainer.Visibility = ViewStates.Gone;
            m_divider.Visibility = ViewStates.Gone;
            m_progressBar.Visibility = ViewStates.Visible;
            m_infoText.Visibility = ViewStates.Gone;

            try
            {
                // The hub read from the beam is verified as the setup wizard verifies one, saved
                // the same way, and the app starts on it as the wizard's Finish does.
                var verifier = new HubVerifier();
                if (!await verifier.VerifyConnection(IPAddress.Parse(m_ip), m_snr))
                {
                    // Throwing here sends a failed verification to the same catch block as an
                    // error thrown during verification.
                    throw verifier.LastKnownException;
                }
                SetupWizardActivity.SaveVerifiedHub(verifier.EndPoint, null);
                startMain(typeof(LoadingActivity));
            }
            catch
            {
                // The error text and buttons return, so OK retries with the same ip and serial
                // number.
                m_infoText.SetText(Resource.String.add_beam_error_connecting_wireless);
                m_infoText.Visibility = ViewStates.Visible;
                m_buttonContainer.Visibility = ViewStates.Visible;
                m_divider.Visibility = ViewStates.Visible;
                m_progressBar.Visibility = ViewStates.Gone;
            }

        }

        void startMain(Type activityType)
        {
            // A verification that ends after the activity has left the foreground starts nothing
            // and leaves the activity open.
            if (m_paused)
            {
                return;
            }
            var intent = new Intent(this, activityType);
            StartActivity(intent);
            Finish();
        }

    }
}

/*
 * Asks the user to confirm a hub's serial number and IP address, then checks the connection in the
 * background. The dialog has two modes, chosen in OnCreate by whether Arguments exist. The manual
 * mode asks for both values. The argument mode shows the first nine serial digits and asks only
 * for the last three. The positive button validates the input into m_ip and m_snr, shows a child
 * progress dialog and queues connect on the thread pool. connect awaits HubVerifier. On success it
 * passes the endpoint to the host activity and dismisses; on failure it shows an error text. In
 * both cases it then closes the progress dialog.
 */
using System;
using System.Net;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;

using Communication;
using Common;

using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace Sellaza.AndroidUI.Fragments
{
    public class VerifyOrionHubDialogFragment : DialogFragment
    {
        private const string TAG = "SellazaEnergy.VerifyHub";
        /// <summary>
        /// Used both to show the progress dialog and to find it again in ChildFragmentManager, so
        /// the two uses must stay in step.
        /// </summary>
        private const string tag_progress = "tag_progress_dialog_yes";
        private ISetupWizardActivity callback;
        private TextView errorText;
        private string firstSnrDigits;
        private EditText ipET;
        private EditText lastThreeET;
        /// <summary>
        /// m_ip and m_snr are filled by the positive button handler and then passed to connect.
        /// </summary>
        private IPAddress m_ip;
        private string m_snr;
        private bool manuallyAdding;
        private EditText snrET;
        private TextView encLabel;
        private EditText encInput;

        public static VerifyOrionHubDialogFragment NewInstance()
        {
            return new VerifyOrionHubDialogFragment();
        }

        /// <summary>
        /// Any Arguments bundle switches the dialog into the mode that shows only the last three
        /// digits, because OnCreate treats a null bundle as manual adding.
        /// </summary>
        public static VerifyOrionHubDialogFragment NewInstance(string snr, string ip)
        {
            Bundle bundle = new Bundle();
            bundle.PutString("snr", snr);
            bundle.PutString("ip", ip);
            return new VerifyOrionHubDialogFragment() { Arguments = bundle };
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            // The cast throws InvalidCastException if the host activity does not implement
            // ISetupWizardActivity.
            callback = (ISetupWizardActivity)activity;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            callback = null;
        }

        public override void OnCreate(Bundle p0)
        {
            base.OnCreate(p0);
            // The mode is fixed here, before OnCreateDialog, OnResume and the click handler read
            // it.
            manuallyAdding = Arguments == null;
        }

        public override Android.App.Dialog OnCreateDialog(Bundle p0)
        {
            Android.Views.View view = Activity.LayoutInflater.Inflate(Resource.Layout.verifyOrionHubDialogFragment, null);
            lastThreeET = view.FindViewById<EditText>(Resource.Id.verify_hub_lastthree_et);
            ipET = view.FindViewById<EditText>(Resource.Id.verify_hub_ip_et);
            snrET = view.FindViewById<EditText>(Resource.Id.verify_hub_snr_et);
            errorText = view.FindViewById<TextView>(Resource.Id.verify_hub_error_text);
            encLabel = view.FindViewById<TextView>(Resource.Id.verify_hub_enc_key_text);
            encInput = view.FindViewById<EditText>(Resource.Id.verify_hub_enc_key_et);

            // The encryption key label and input are hidden in both modes.
            encLabel.Visibility = encInput.Visibility = ViewStates.Gone;

            //The dialog is used in two ways, with or without arguments.

            //If launched without arguments, the dialog shows a no-hub picture and asks for ip and serial number.
            if (manuallyAdding)
            {
                view.FindViewById<ImageView>(Resource.Id.verify_hub_img).SetImageResource(Resource.Drawable.no_hub);
                view.FindViewById<LinearLayout>(Resource.Id.verify_hub_manual_add_layout).Visibility = ViewStates.Visible;
                view.FindViewById<LinearLayout>(Resource.Id.verify_hub_automatic_add_layout).Visibility = ViewStates.Gone;

            }
            //The other way is to launch with arguments, where it shows a picture of a cloud, shows the first digits
            //of the serial number and asks for the last 3 digits.
            else
            {
                //Image and UI setup
                view.FindViewById<ImageView>(Resource.Id.verify_hub_img).SetImageResource(Resource.Drawable.cloud);
                firstSnrDigits = Arguments.GetStringSafe("snr", "");
                var ipString = Arguments.GetStringSafe("ip", "");
                // Keeps at most nine characters; for example, "123456789012" becomes "123456789".
                // The formatting below needs at least nine, or Substring throws
                // ArgumentOutOfRangeException.
                firstSnrDigits = firstSnrDigits.Length > 9 ? firstSnrDigits.Substring(0, 9) : firstSnrDigits;

                // Parse throws FormatException if the ip argument is missing or invalid.
                m_ip = IPAddress.Parse(ipString);

                Log.Debug(TAG, "firstSnrDigits:" + firstSnrDigits + ", ip:" + m_ip);
                // For example, "123456789" is shown as "123 456 789 ", with a trailing space.
                string partOfSnr = string.Format("{0} {1} {2} ", firstSnrDigits.Substring(0, 3), firstSnrDigits.Substring(3, 3), firstSnrDigits.Substring(6, 3));
                // Disposing releases only the managed wrapper once the text is set.
                using (TextView serialNumberText = view.FindViewById<TextView>(Resource.Id.verify_hub_serialnumber_text))
                {
                    serialNumberText.Text = partOfSnr;
                }
            }

            Android.App.Dialog dialog =
                new SellazaAlertDialogBuilder(Activity, 0)
            .SetTitle(Resource.String.verifyOrionConnection)
            .SetNegativeButton(Resource.String.cancelVerify, delegate
            {
                Dismiss();
            })
            .SetPositiveButton(Resource.String.verifyConnection, positiveBtn_Click)
            .SetView(view).Create();
            // With both flags off, neither the back key nor a touch outside closes the dialog, so
            // only its buttons do.
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            return dialog;
        }

        public override void OnResume()
        {
            base.OnResume();
            if (manuallyAdding)
            {
                ipET.RequestFocus();
            }
            else
            {
                lastThreeET.RequestFocus();
            }
        }

        private void positiveBtn_Click(object sender, DialogClickEventArgs e)
        {


            if (manuallyAdding)
            {
                if (!snrET.Text.IsValidSerialNumber())
                {
                    //Wrong serial number
                    snrET.SetError(Resources.GetString(Resource.String.snEmpty), null);
                    snrET.RequestFocus();
                    return;
                }
                // The text is stored exactly as typed, after the serial check has passed.
                m_snr = snrET.Text;

                // On failure TryParse leaves m_ip null, and the handler returns before connect
                // runs.
                if (!IPAddress.TryParse(ipET.Text, out m_ip))
                {
                    //Wrong IP
                    ipET.SetError(Resources.GetString(Resource.String.ipEmpty), null);
                    ipET.RequestFocus();
                    return;
                }
            }

            else
            {
                string lastThreeDigits = lastThreeET.Text;

                // The length check is on characters, so "42" is rejected even though it is
                // numeric.
                if (lastThreeDigits.Length != 3)
                {
                    lastThreeET.SetError(Resources.GetString(Resource.String.snEmpty), null);
                    lastThreeET.RequestFocus();
                    return;
                }

                //Interval of 0-255 to represent serial number segments
                int lastSegment;
                if (!int.TryParse(lastThreeDigits, out lastSegment))
                {
                    // Text that does not parse, such as "4x2", becomes -1 so that the range check
                    // below rejects it.
                    lastSegment = -1;
                }

                // For example, "042" gives 42 and is accepted, while "300" is rejected.
                if (lastSegment < 0 || 255 < lastSegment)
                {
                    lastThreeET.SetError(Resources.GetString(Resource.String.snEmpty), null);
                    lastThreeET.RequestFocus();
                    return;
                }

                // The typed text is appended rather than the parsed number, so leading zeros stay:
                // "123456789" plus "042" gives "123456789042".
                m_snr = firstSnrDigits + lastThreeDigits;


            }


            var ft = ChildFragmentManager.BeginTransaction();
            ProgressDialogFragment newFragment = ProgressDialogFragment.newInstance(0, Resource.String.VerifyOrionHubDialogFragment_verifying);
            newFragment.Show(ft, tag_progress);

            // connect runs off the UI thread, so each of its view updates goes through
            // RunOnUiThread.
            ThreadPool.QueueUserWorkItem(_ => { connect(m_ip, m_snr); });
            

        }

        

        private bool ValidateEncryptionKey()
        {


            // True only when the text converts to exactly 16 bytes, that is, 32 hex characters.
            return StringToByteArray(encInput.Text).Length == 16;


        }

        /// <summary>
        /// Converts pairs of hex digits into bytes; for example, "0aFF" gives {0x0A, 0xFF}. An odd
        /// length or a non-hex pair throws inside the loop, and the catch returns an empty array.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            try
            {
                int numChars = hex.Length;
                byte[] bytes = new byte[numChars / 2];
                for (int i = 0; i < numChars; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
                return bytes;
            }
            catch
            {
                return new byte[] { };
            }
        }

        /// <summary>
        /// The shown caller passes no key, so encKey is null there and is handed on as null to both
        /// the verifier and the callback.
        /// </summary>
        private async void connect(IPAddress ip, string snr, byte[] encKey = null)
        {
            HubVerifier verifier = new HubVerifier();
            //Making the attempt
            bool succeeded = await verifier.VerifyConnection(ip, snr, encKey);


            if (succeeded)
            {
                // Success hands the verified endpoint and key to the activity, then closes this
                // dialog, on the UI thread.
                Activity.RunOnUiThread(() =>
                {
                    callback.OnHubVerifiedAndConnected(verifier.EndPoint, encKey);
                    Dismiss();
                });
            }
            else
            {
                //showing the error right after connection has failed
                var reason = new FrameworkUnavailableEventArgs(verifier.LastKnownException);
                Activity?.RunOnUiThread(() =>
                {
                    errorText.SetText(Util.GetFrameworkUnavailableStringResourceId(reason.Reason));

                    errorText.Visibility = ViewStates.Visible;
                });

            }

            //Closing the dialog showing that the attempt to connect has finished

            ProgressDialogFragment fragment = (ProgressDialogFragment)ChildFragmentManager.FindFragmentByTag(tag_progress);
            // The progress dialog is looked up by tag after either outcome. The null check covers
            // the case where it is already gone.
            if (fragment != null)
            {
                fragment.Dismiss();
            }

        }

    }
}

/*
 * Supplies the Android Beam NDEF message that shares the saved hub address and the active hub's
 * serial number, and logs when a push completes.
 */
using System;
using Android.Nfc;
using Android.Views;
using Android.Widget;
using Android.OS;
using Java.Lang;
using Android.Util;
using System.Text;

namespace Sellaza.AndroidUI.Classes
{
    public class SellazaNfcManager : Java.Lang.Object, NfcAdapter.ICreateNdefMessageCallback, NfcAdapter.IOnNdefPushCompleteCallback
    {
        const string TAG = "SellazaEnergy.SellazaNfcManager";

        public NdefMessage CreateNdefMessage(NfcEvent e)
        {
            // Returning null gives Android no message to push, so nothing is beamed without an
            // active hub or in demo mode.
            if (BusinessLogic.Globals.ActiveHub == null || App.Instance.DemoMode)
                return null;

            // The saved hub's address and serial, in the form NfcReceiverActivity.SnrBeamRegex reads.
            var endPoint = SettingsManager.Instance.GetEndPoint(Android.App.Application.Context);
            byte[] bytes = Encoding.UTF8.GetBytes(string.Format("__nobohub__[{0},{1}]", endPoint.Address, BusinessLogic.Globals.ActiveHub.Snr));

            Log.Info(TAG, "Creating NdefMessage: " + Encoding.UTF8.GetString(bytes));

            var rec = new NdefRecord(NdefRecord.TnfMimeMedia, Encoding.UTF8.GetBytes("application/com.sellaza.noboenergy"), new byte[0], bytes);
            // The second record is an Android Application Record naming the package, which lets
            // the receiving device route the message to that app.
            return new NdefMessage(new NdefRecord[] { rec, NdefRecord.CreateApplicationRecord("com.sellaza.noboenergy") });
        }

        public void OnNdefPushComplete(NfcEvent e)
        {
            Log.Info(TAG, "OnNdefPushComplete: e=" + e);
        }
    }
}

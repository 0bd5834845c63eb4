/*
 * Creates a zone from a name the user enters, with the default week profile assigned, through the
 * current zone logic. The dialog stays open on an invalid name or a failed create.
 */
namespace Sellaza.AndroidUI.Fragments {
    using System;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Support.V4.App;
    using Android.Views;
    using Android.Widget;
    using BusinessLogic;
    using Common;

    public class NewZoneDialogFragment : Android.Support.V4.App.DialogFragment {

        const string TAG = "SellazaEnergy.NewZoneDialog";

        public static NewZoneDialogFragment newInstance()
        {
            return new NewZoneDialogFragment();
        }

        public override Dialog OnCreateDialog(Bundle p0)
        {
            // The field is styled through a theme wrapper and is 36 dp tall, converted to pixels
            // for the current display.
            EditText et = new EditText(new ContextThemeWrapper(Activity, Resource.Style.EditText)) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, Util.DpToPx(Activity, 36)) };
            et.SetHint(Resource.String.name_for_zone);

            return new SellazaAlertDialogBuilder(Activity)
                    .SetView(Util.ChangeFonts(et))
                    .SetTitle(Resource.String.new_zone_title)
                    .SetPositiveButton(Resource.String.create_zone_confirm, (o, args) => positive_Click(et))
                    .SetNegativeButton(Resource.String.create_zone_cancel, (o, args) =>  Dismiss())
                    .Create();
        }

        async void positive_Click(EditText et)
        {
            if (et.Text.IsValidSellazaName())
            {
                // A new zone starts on the default week profile; only its name is set from the
                // input.
                Common.IZone newZone = CommandFactory.Zone.Create(Globals.CurrentWeekProfileLogic.DefaultWeekProfileId);
                newZone.Name = et.Text;
                try
                {
                    // If Create throws, the catch below keeps the dialog open so the user can try
                    // again.
                    Globals.CurrentZoneLogic.Create(newZone);
                }
                catch (Exception)
                {
                    // The user sees a send error, and the dialog is not dismissed.
                    Toast.MakeText(Activity, Resource.String.error_message_communication_send_error, ToastLength.Short).Show();
					return;
                }
                Dismiss();
            }
            else
                et.SetError(Resources.GetString(Resource.String.missing_name), null);
        }
    }
}

/*
 * Shows a status picker built from an inflated layout with four image buttons: comfort, eco, away
 * and freeze. Tapping a button raises StatusChosen with the matching Status and then closes the
 * dialog. The negative button closes the dialog without raising the event.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Common;

using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace Sellaza.AndroidUI.Fragments
{

    public class TimeBarStatusDialogFragment : DialogFragment
    {

        public static TimeBarStatusDialogFragment newInstance()
        {
            return new TimeBarStatusDialogFragment();
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Android.Views.View view = Activity.LayoutInflater.Inflate(Resource.Layout.timeBarStatusDialog, null);
            ImageButton comfortButton = view.FindViewById<ImageButton>(Resource.Id.status_comfort);
            ImageButton ecoButton = view.FindViewById<ImageButton>(Resource.Id.status_eco);
            ImageButton awayButton = view.FindViewById<ImageButton>(Resource.Id.status_away);
            ImageButton freezeButton = view.FindViewById<ImageButton>(Resource.Id.status_freeze);

            // StatusChosen is invoked without a null check, so a handler must be subscribed before
            // any button is tapped.
            comfortButton.Click += delegate {
                StatusChosen(this, Status.Comfort);
                Dismiss();
            };
            ecoButton.Click += delegate {
                StatusChosen(this, Status.Eco);
                Dismiss();
            };
            awayButton.Click += delegate {
                StatusChosen(this, Status.Away);
                Dismiss();
            };
            // The freeze button reports Status.Off, not a separate freeze value.
            freezeButton.Click += delegate {
                StatusChosen(this, Status.Off);
                Dismiss();
            };

            return new SellazaAlertDialogBuilder(Activity, 0)
            .SetView(view)
            .SetTitle(Resource.String.chooseStatus)
            .SetNegativeButton(Resource.String.noStatusChange, delegate
            {
                Dismiss();
            }).Create();
        }

        public delegate void StatusChosenEventHandler(object sender, Status status);

        public event StatusChosenEventHandler StatusChosen;
    }
}

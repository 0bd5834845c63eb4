/*
 * Asks whether to cancel setup and leaves the outcome to subscribers of PositiveClick and
 * NegativeClick.
 */
namespace Sellaza.AndroidUI.Fragments {
	using System;
	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Support.V4.App;

	class CancelSetupDialogFragment : Android.Support.V4.App.DialogFragment {

		public event EventHandler PositiveClick;
		public event EventHandler NegativeClick;

		public static CancelSetupDialogFragment newInstance ()
		{
			return new CancelSetupDialogFragment ();
		}

		public override Dialog OnCreateDialog (Bundle p0)
		{
			return
				new SellazaAlertDialogBuilder (Activity)
				.SetTitle (Resource.String.cancelSetupDialogTitle)
				.SetMessage (Resource.String.cancelSetupDialogMessage)
				.SetNegativeButton (Resource.String.noButton, (o, args) => {
					// With no subscriber the button does nothing beyond the builder's own default
					// handling.
					if (NegativeClick != null) {
						NegativeClick (this, EventArgs.Empty);
					}
				})
				.SetPositiveButton (Resource.String.yesButton, (o, args) => {
					if (PositiveClick != null) {
						PositiveClick (this, EventArgs.Empty);
					}
				})
				.Create ();
		}
	}
}

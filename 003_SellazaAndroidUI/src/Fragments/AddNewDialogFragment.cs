/*
 * Offers a choice of adding a component, a zone or a week program, and reports the pick to the
 * hosting activity through IAddEntityListener. The listener is captured when the fragment attaches
 * and cleared on detach, so button clicks only reach an attached activity.
 */
namespace Sellaza.AndroidUI.Fragments {
	using System;
	using Android.App;
    using Android.Content;
	using Android.OS;
	using Android.Support.V4.App;
    using Android.Widget;

    public class AddNewDialogFragment : Android.Support.V4.App.DialogFragment {
		IAddEntityListener callback;

		public static AddNewDialogFragment newInstance ()
		{
			return new AddNewDialogFragment ();
		}

		//	Required to make a callback on chosen option.
		public override void OnAttach (Activity p0)
		{
			base.OnAttach (p0);
			// A hard cast, so an activity that does not implement IAddEntityListener makes
			// attaching throw InvalidCastException.
			callback = (IAddEntityListener)p0;
		}

		public override void OnDetach ()
		{
			base.OnDetach ();
			callback = null;
		}

		public override Dialog OnCreateDialog (Bundle p0)
		{
			var view = Activity.LayoutInflater.Inflate (Resource.Layout.dialog_add_new, null);

			//	Component
			Button button = view.FindViewById<Button> (Resource.Id.dan_button_component);
            // Each option button notifies the activity first and then dismisses, so the listener
            // runs while the fragment is still attached.
            button.Click += (a,c) => {
				callback.OnAddComponentChosen ();
				Dismiss ();
			};

			// The same local is reused for each button; every handler was already bound to its own
			// view.
			button = view.FindViewById<Button> (Resource.Id.dan_button_zone);
            button.Click += (a,c) => {
				callback.OnAddZoneChosen ();
				Dismiss ();
			};

			button = view.FindViewById<Button> (Resource.Id.dan_button_week_program);
            button.Click += (a,c) => {
				callback.OnAddWeekProgramChosen ();
				Dismiss ();
			};

			return
				new SellazaAlertDialogBuilder (Activity)
				.AddView (view)
				.SetTitle (Resource.String.newDialogTitle)
				.SetNegativeButton (Resource.String.Cancel, (o, args) => {
					Dismiss ();
				})
				.Create ();
		}
	}
}

/*
 * Collects a name of up to 25 characters and a week profile for a new profile, and hands both to
 * the hosting activity through INewProfileCreator. Week profiles are read from the current week
 * profile logic and sorted by name for the spinner. The profile is created only once the name
 * passes validation.
 */
namespace Sellaza.AndroidUI.Fragments {
	using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.OS;
	using Android.Support.V4.App;
    using Android.Text;
    using Android.Views;
    using Android.Widget;
	using BusinessLogic;
	using Common;
	using Sellaza.AndroidUI.Adapters;
	using Sellaza.AndroidUI.Interfaces;

	public class NewProfileDialogFragment : Android.Support.V4.App.DialogFragment {

		INewProfileCreator callback;

		public static NewProfileDialogFragment NewInstance ()
		{
			return new NewProfileDialogFragment ();
		}

		//	Required to make a callback on chosen option.
		public override void OnAttach (Activity p0)
		{
			base.OnAttach (p0);
			// A hard cast, so an activity that does not implement INewProfileCreator makes
			// attaching throw InvalidCastException.
			callback = (INewProfileCreator)p0;
		}

		public override Dialog OnCreateDialog (Bundle p0)
		{
			LayoutInflater inflater = Activity.LayoutInflater;
			View view = inflater.Inflate (Resource.Layout.dialog_new_profile, null);

			EditText dialogEditText = view.FindViewById<EditText> (Resource.Id.np_edittext);
			//Set a filter for the name to a max 25 characters.
			dialogEditText.SetFilters (new IInputFilter[] { new InputFilterLengthFilter (25) });
			Spinner weekProfileSpinner = view.FindViewById<Spinner> (Resource.Id.np_week_profile_spinner);
			// The adapter holds the sorted list, so spinner positions index into that order, not
			// the store's.
			SellazaArrayAdapter<IWeekProfile> weekProfileAdapter =
			    new SellazaArrayAdapter<IWeekProfile> (Activity, Android.Resource.Layout.SimpleSpinnerItem,
			                                        Globals.CurrentWeekProfileLogic.ItemStore.Items
														.OrderBy ((wp) => wp.Name)
														.ToList ());

			weekProfileAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			weekProfileSpinner.Adapter = weekProfileAdapter;
			Dialog returnValue = new SellazaAlertDialogBuilder (Activity)
				.SetView (view)
				.SetTitle (Resource.String.dNewProfileTitle)
				.SetNegativeButton (Resource.String.dNewProfileNoButton, delegate {
					Dismiss ();
				})
				.SetPositiveButton (Resource.String.dNewProfileYesButton, delegate {
					// An invalid name shows an error and focuses the field without dismissing;
					// nothing is created.
					if (!dialogEditText.Text.IsValidSellazaName ()) {
						dialogEditText.SetError (Resources.GetString (Resource.String.missing_name), null);
						dialogEditText.RequestFocus ();
					} else {
						// The spinner's selected position is looked up in the same adapter to get
						// the chosen profile, whose Id is passed with the name.
						IWeekProfile selectedWeekProfile = weekProfileAdapter.GetItem (weekProfileSpinner.SelectedItemPosition);
						callback.CreateNewProfile (dialogEditText.Text, selectedWeekProfile.Id);
						Dismiss ();
					}
				})
				.Create ();
			view.Dispose();
			return returnValue;
		}
	}
}

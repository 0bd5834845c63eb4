/*
 * Lets the user enter a name of up to 25 characters, with the title, hint and prefill taken from
 * fragment arguments, and passes a valid name to the hosting activity through
 * INameChangeDialogHandler.
 */
namespace Sellaza.AndroidUI.Fragments {
	using Android.App;
	using Android.OS;
	using Android.Support.V4.App;
	using Android.Text;
	using Android.Views;
	using Android.Widget;
	using Common;
	using Sellaza.AndroidUI.Interfaces;


	public class ChangeNameDialogFragment : Android.Support.V4.App.DialogFragment {

		INameChangeDialogHandler callback;

		public static ChangeNameDialogFragment NewInstance (int titleRes, int hintRes, string oldName)
		{
			// Values go into Arguments rather than fields, so they survive the fragment being
			// recreated.
			Bundle args = new Bundle ();
			args.PutInt ("titleRes", titleRes);
			args.PutInt ("hintRes", hintRes);
			args.PutString ("oldName", oldName);
			return new ChangeNameDialogFragment { Arguments = args };
		}

		//	Required to make a callback on chosen option.
		public override void OnAttach (Activity p0)
		{
			base.OnAttach (p0);
			callback = (INameChangeDialogHandler)p0;
		}

		public override void OnDetach ()
		{
			base.OnDetach ();
			callback = null;
		}

		public override Dialog OnCreateDialog (Bundle p0)
		{
			EditText et = new EditText (Activity) { LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
			// A hint of 0 means no hint: only positive resource ids are applied.
			int hint = Arguments.GetInt ("hintRes", 0);
			// A missing or empty old name leaves the field empty.
			string oldName = Arguments.GetStringSafe ("oldName", string.Empty);

			et.SetFilters (new IInputFilter[] { new InputFilterLengthFilter (25) });

			if (hint > 0) {
				et.SetHint (hint);
			}
			if (!string.IsNullOrEmpty (oldName)) {
				et.Text = oldName;
			}
			return
				new SellazaAlertDialogBuilder (Activity)
				.SetView (et)
				.SetTitle (Arguments.GetInt ("titleRes"))
				.SetPositiveButton (Resource.String.ok, (o, args) => {
					// An invalid name shows an error and keeps focus on the field; Dismiss is not
					// called, so the callback fires only for a valid name.
					if (!et.Text.IsValidSellazaName ()) {
						et.SetError (Resources.GetString (Resource.String.missing_name), null);
						et.RequestFocus ();
					} else {
						callback.OnNameEntered (et.Text);
						Activity.HideSoftKeyboard ();
						Dismiss ();
					}
				})
				.SetNegativeButton (Resource.String.cancel, (o, args) => {
					Dismiss ();
				})
				.Create ();

		}
	}
}

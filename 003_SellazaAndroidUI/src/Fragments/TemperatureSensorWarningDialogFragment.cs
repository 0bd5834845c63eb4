/*
 * Shows a warning message about global temperature sensors with an explanatory picture, and closes
 * only through its single negative button.
 */
namespace Sellaza.AndroidUI.Fragments {
	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Support.V4.App;
	using Android.Views;
	using Android.Widget;

	/// <summary>
	/// This dialog is shown to the user to warn the user about global sensors and how to cope with it.
	/// </summary>
	public class TemperatureSensorWarningDialogFragment : Android.Support.V4.App.DialogFragment {
		public static TemperatureSensorWarningDialogFragment NewInstance ()
		{
			return new TemperatureSensorWarningDialogFragment ();
		}

		public override Dialog OnCreateDialog (Bundle p0)
		{
			ImageView globalSensorImage = new ImageView (Activity);
			globalSensorImage.SetImageResource (Resource.Drawable.ic_temperature_sensor_picture);
			// The image fills the dialog area, and CenterInside scales it down to fit while
			// keeping its aspect ratio, without enlarging it.
			globalSensorImage.LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			globalSensorImage.SetScaleType (ImageView.ScaleType.CenterInside);

			return
				new SellazaAlertDialogBuilder (Activity)
				.SetMessage (Resource.String.global_sensor_information)
				.AddView (globalSensorImage)
				.SetNegativeButton (Resource.String.dImportantInformation, (o, args) => {
					Dismiss ();
				})
				.Create ();
		}
	}
}

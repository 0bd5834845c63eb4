/*
 * Builds an alert dialog from arguments written by one of two factories: one stores string
 * resource ids, the other stores literal text. OnCreateDialog reads both sets of keys. For the
 * title, the message and each of the three buttons, a resource id above zero wins, non-empty text
 * comes next, and a part with neither is left out. Each button's handler passes the click on and
 * then dismisses the dialog.
 */
using Sellaza.AndroidUI.Interfaces;


using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

using Android.Support.V4.App;
using Android.Support.V7.App;

namespace Sellaza.AndroidUI.Fragments
{
	/// <summary>
	/// Dialog whose button presses go to the target fragment if it implements
	/// ISellazaAlertDialogClickHandler, otherwise to the host activity. The caller's fragment tag
	/// is passed back so one handler can serve several dialogs.
	/// </summary>
	public class SellazaAlertDialogFragment : AppCompatDialogFragment
	{
		/// <summary>
		/// Activity-side handler, valid only between OnAttach and OnDetach.
		/// </summary>
		ISellazaAlertDialogClickHandler callback;

		/// <summary>
		/// Neutral and negative default to 0, which OnCreateDialog treats as absent, so
		/// NewInstance(title, message, ok) yields a one-button dialog.
		/// </summary>
		public static SellazaAlertDialogFragment NewInstance(int titleRes, int messageRes, int positiveButtonTextRes, int neutralButtonTextRes = 0, int negativeButtonTextRes = 0)
		{
			SellazaAlertDialogFragment f = new SellazaAlertDialogFragment();

			Bundle args = new Bundle();
			args.PutInt("titleRes", titleRes);
			args.PutInt("messageRes", messageRes);
			args.PutInt("positiveButtonTextRes", positiveButtonTextRes);
			args.PutInt("neutralButtonTextRes", neutralButtonTextRes);
			args.PutInt("negativeButtonTextRes", negativeButtonTextRes);
			f.Arguments = args;

			return f;
		}

		/// <summary>
		/// Null or empty text for any part leaves that part off the dialog.
		/// </summary>
		public static SellazaAlertDialogFragment NewInstance(string title, string message, string positiveButtonText, string neutralButtonText, string negativeButtonText)
		{
			SellazaAlertDialogFragment f = new SellazaAlertDialogFragment();

			Bundle args = new Bundle();
			args.PutString("title", title);
			args.PutString("message", message);
			args.PutString("positiveButtonText", positiveButtonText);
			args.PutString("neutralButtonText", neutralButtonText);
			args.PutString("negativeButtonText", negativeButtonText);
			f.Arguments = args;

			return f;
		}

		public override void OnAttach(Activity p0)
		{
			base.OnAttach(p0);

			// The host activity's handler is used when there is no handling target fragment; a
			// host that does not implement ISellazaAlertDialogClickHandler leaves it null.
			callback = p0 as ISellazaAlertDialogClickHandler;
		}

		public override void OnDetach()
		{
			base.OnDetach();

			callback = null;
		}

		public override Dialog OnCreateDialog(Bundle p0)
		{
			SellazaAlertDialogBuilder builder = new SellazaAlertDialogBuilder(Activity, 0);

			// Each factory writes only one set of keys, so the other set reads as 0 or empty and
			// falls through.
			int	titleRes = Arguments.GetInt("titleRes", 0),
				messageRes = Arguments.GetInt("messageRes", 0),
				positiveButtonTextRes = Arguments.GetInt("positiveButtonTextRes", 0),
				neutralButtonTextRes = Arguments.GetInt("neutralButtonTextRes", 0),
				negativeButtonTextRes = Arguments.GetInt("negativeButtonTextRes", 0);

			string	title = Arguments.GetStringSafe("title", ""),
					message = Arguments.GetStringSafe("message", ""),
					positiveButtonText = Arguments.GetStringSafe("positiveButtonText", ""),
					neutralButtonText = Arguments.GetStringSafe("neutralButtonText", ""),
					negativeButtonText = Arguments.GetStringSafe("negativeButtonText", "");

			#region Configure resources
			// Example: with titleRes 0 and a non-empty title, the text is used; with both empty,
			// the dialog has no title.
			if (titleRes > 0)
			{
				builder.SetTitle(titleRes);
			}
			else if (!string.IsNullOrEmpty(title))
			{
				builder.SetTitle(title);
			}

			if (messageRes > 0)
			{
				builder.SetMessage(messageRes);
			}
			else if (!string.IsNullOrEmpty(message))
			{
				builder.SetMessage(message);
			}

			if (positiveButtonTextRes > 0)
			{
				builder.SetPositiveButton(positiveButtonTextRes, positiveButton_Clicked);
			}
			else if (!string.IsNullOrEmpty(positiveButtonText))
			{
				builder.SetPositiveButton(positiveButtonText, positiveButton_Clicked);
			}

			if (neutralButtonTextRes > 0)
			{
				builder.SetNeutralButton(neutralButtonTextRes, neutralButton_Clicked);
			}
			else if (!string.IsNullOrEmpty(neutralButtonText))
			{
				builder.SetNeutralButton(neutralButtonText, neutralButton_Clicked);
			}

			if (negativeButtonTextRes > 0)
			{
				builder.SetNegativeButton(negativeButtonTextRes, negativeButton_Clicked);
			}
			else if (!string.IsNullOrEmpty(negativeButtonText))
			{
				builder.SetNegativeButton(negativeButtonText, negativeButton_Clicked);
			}
			#endregion

			return builder.Create();
		}

		private void negativeButton_Clicked(object sender, DialogClickEventArgs e)
		{
			// The target fragment is looked up at each click, not cached, and it takes priority
			// over the activity.
			var c = TargetFragment as ISellazaAlertDialogClickHandler;

			if (c != null)
			{
				c.OnNegativeClick(this, Tag);
			}
			else
			{
				callback.OnNegativeClick(this, Tag);
			}

			// Dismissed only after the handler returns, so the handler runs while the dialog is
			// still showing.
			Dismiss();
		}

		private void neutralButton_Clicked(object sender, DialogClickEventArgs e)
		{
			var c = TargetFragment as ISellazaAlertDialogClickHandler;

			if (c != null)
			{
				c.OnNeutralClick(this, Tag);
			}
			else
			{
				callback.OnNeutralClick(this, Tag);
			}

			Dismiss();
		}

		private void positiveButton_Clicked(object sender, DialogClickEventArgs e)
		{
			var c = TargetFragment as ISellazaAlertDialogClickHandler;

			if (c != null)
			{
				c.OnPositiveClick(this, Tag);
			}
			else
			{
				callback.OnPositiveClick(this, Tag);
			}

			Dismiss();
		}
	}
}

/*
 * Shows a two-button pop-up from a settings entry and reports the outcome when it closes. Each
 * click builds a fresh dialog with SellazaAlertDialogBuilder, using the entry's title and the
 * stored button texts, and adds the view from OnCreateDialogView when there is one. The dismiss
 * handler clears the dialog field and then calls OnDialogClosed, so subclasses customise it
 * through the three virtual hooks.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V7.Preferences;
using Android.Util;
using Android.Views;

namespace Sellaza.AndroidUI
{
	/// <summary>
	/// Settings entry that opens a SellazaAlertDialogBuilder pop-up and reports through
	/// OnDialogClosed whether positive was chosen.
	/// </summary>
	public class SellazaDialogPreference : Preference
	{
		private Android.App.Dialog dialog;
		private string positiveBtnTxt;
		private string negativeBtnTxt;
		private DialogButtonType whichButtonClicked;
		/// <summary>
		/// 0 means no custom content view, and OnCreateDialogView then returns null.
		/// </summary>
		public int DialogLayoutResource;

		public SellazaDialogPreference(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public SellazaDialogPreference(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public SellazaDialogPreference(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public void SetPositiveButtonText(string text)
		{
			positiveBtnTxt = text;
		}
		public void SetPositiveButtonText(int textId)
		{
			SetPositiveButtonText(Context.Resources.GetString(textId));
		}

		public void SetNegativeButtonText(string text)
		{
			negativeBtnTxt = text;
		}
		public void SetNegativeButtonText(int textId)
		{
			SetNegativeButtonText(Context.Resources.GetString(textId));
		}

		protected override void OnClick()
		{
			// Ignores clicks while a dialog is showing, so one entry never stacks two pop-ups.
			if (dialog != null && dialog.IsShowing)
				return;

			showDialog(null);
		}

		protected void showDialog(Bundle state)
		{
			// Reset to Negative so that a dismiss by back press, outside touch or
			// OnActivityDestroy reports false.
			whichButtonClicked = DialogButtonType.Negative;

			SellazaAlertDialogBuilder builder = new SellazaAlertDialogBuilder(Context, 0)
				.SetTitle(Title)
				.SetPositiveButton(positiveBtnTxt, (sender, args) =>
				{
					// Set before Dismiss so the dismiss handler sees Positive.
					whichButtonClicked = DialogButtonType.Positive;
					dialog.Dismiss();
				})
				.SetNegativeButton(negativeBtnTxt, (sender, args) =>
				{
					whichButtonClicked = DialogButtonType.Negative;
					dialog.Dismiss();
				});

			View contentView = OnCreateDialogView();
			if (contentView != null)
			{
				OnBindDialogView(contentView);
				builder.SetView(contentView);
			}
			else
			{
				builder.SetMessage("asdf");
			}
	
			dialog = builder.Create();
			dialog.DismissEvent += dialog_DismissEvent;

			dialog.Show();
		}

		private void dialog_DismissEvent(object sender, System.EventArgs e)
		{
			// Cleared first so OnClick can open a new dialog, even from within OnDialogClosed.
			dialog = null;
			OnDialogClosed(whichButtonClicked == DialogButtonType.Positive);
		}

		protected virtual void OnDialogClosed(bool positiveResult)
		{
		}

		protected virtual void OnBindDialogView(View v)
		{
		}

		protected virtual View OnCreateDialogView()
		{
			if (DialogLayoutResource == 0)
				return null;

			return LayoutInflater.From(Context).Inflate(DialogLayoutResource, null);
		}

		public void OnActivityDestroy()
		{
			if (dialog == null || !dialog.IsShowing)
				return;
			dialog.Dismiss();
		}
	}
}

/*
 * Builds a custom-styled Android Dialog through chained setters that each return the builder. The
 * constructor inflates one layout and looks up its title bar, content area, three buttons and
 * dividers. The setters then reveal and fill those parts, creating the title and message views
 * lazily on first use. Button handlers get the dialog as sender and the builder's id in the click
 * arguments. Create must come last: it works out divider and button-bar visibility from which
 * buttons were made visible, passes the view tree to Util.ChangeFonts and returns the one Dialog
 * held since construction.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Sellaza.AndroidUI
{
	internal class SellazaAlertDialogBuilder
	{
		private readonly Dialog mDialog;
		/// <summary>
		/// Copied into every DialogClickEventArgs the button handlers receive; defaults to 0.
		/// </summary>
		private readonly int mId;
		/// <summary>
		/// Null until InitTitle runs, so it doubles as the flag that the title lookups have been
		/// done once.
		/// </summary>
		private TextView mTitle;
		private ImageView mIcon;
		/// <summary>
		/// Null until the first SetMessage or SetMessageHtml call; InitMessage creates it only
		/// once.
		/// </summary>
		private TextView mMessage;
		private readonly ViewGroup mMainContainer;
		private readonly LinearLayout mContentContainer;
		private readonly LinearLayout mTitleContainer;
		private readonly LinearLayout mButtonContainer;
		private readonly Button mPositiveButton;
		private readonly Button mNegativeButton;
		private readonly Button mNeutralButton;
		private readonly View mFirstDivider;
		private readonly View mSecondDivider;
		private readonly View mButtonDividerTop;
		/// <summary>
		/// Always 0, so AddView inserts each new view at the top of the content area, ahead of
		/// views added earlier.
		/// </summary>
		private readonly int nextContainerItemIndex;
		private readonly LayoutInflater mInflater;

		public SellazaAlertDialogBuilder(Context context, int id = 0)
		{
			mDialog = new Dialog(context, Resource.Style.SellazaTheme_AlertDialog);
			mId = id;

			// Inflate dialog content
			mInflater = mDialog.LayoutInflater;
			nextContainerItemIndex = 0;
			// Every later lookup goes through this tree, so these ids must exist in the
			// SellazaAlertDialog layout or FindViewById returns null and the matching setters
			// would throw.
			mMainContainer = (ViewGroup)mInflater.Inflate(Resource.Layout.SellazaAlertDialog, null);
			mContentContainer = mMainContainer.FindViewById<LinearLayout>(Resource.Id.sellaza_dialog_content_container);
			mTitleContainer = mMainContainer.FindViewById<LinearLayout>(Resource.Id.sellaza_dialog_title_container);
			mButtonContainer = mMainContainer.FindViewById<LinearLayout>(Resource.Id.sellaza_dialog_button_container);
			mPositiveButton = mMainContainer.FindViewById<Button>(Resource.Id.sellaza_dialog_positive_button);
			mNegativeButton = mMainContainer.FindViewById<Button>(Resource.Id.sellaza_dialog_negative_button);
			mNeutralButton = mMainContainer.FindViewById<Button>(Resource.Id.sellaza_dialog_neutral_button);
			mFirstDivider = mMainContainer.FindViewById<View>(Resource.Id.sellaza_dialog_button_divider_1);
			mSecondDivider = mMainContainer.FindViewById<View>(Resource.Id.sellaza_dialog_button_divider_2);
			mButtonDividerTop = mMainContainer.FindViewById<View>(Resource.Id.sellaza_dialog_button_divider_top);

			mDialog.SetContentView(mMainContainer);
		}

		private void InitTitle()
		{
			if (mTitle != null)
				return;

			mTitle = mTitleContainer.FindViewById<TextView>(Resource.Id.txt_title);
			mIcon = mTitleContainer.FindViewById<ImageView>(Resource.Id.dialog_title_icon);
			// The title container is made visible only here, so a dialog with no SetTitle or
			// SetIcon call keeps whatever state the layout gives it.
			mTitleContainer.Visibility = ViewStates.Visible;
		}

		private void InitMessage()
		{
			if (mMessage != null)
				return;

			// Appended at the end of the content area, so SetView views added later land below it
			// while AddView views land above it.
			mMessage = (TextView)mInflater.Inflate(Resource.Layout.SellazaAlertDialogContentText, null);
			// Lets long messages scroll inside the TextView; SetMessageHtml swaps this for link
			// handling.
			mMessage.MovementMethod = new ScrollingMovementMethod();
			mContentContainer.AddView(mMessage);
		}

		private void InitPositiveButton(System.EventHandler<DialogClickEventArgs> handler)
		{
			mPositiveButton.Visibility = ViewStates.Visible;
			// The wrapper drops the button's own sender and args and passes the dialog plus mId,
			// so handlers can tell dialogs apart by id; nothing here dismisses the dialog, so the
			// handler must do it.
			mPositiveButton.Click += (sender, args) => handler(mDialog, new DialogClickEventArgs(mId));
		}

		private void InitNegativeButton(System.EventHandler<DialogClickEventArgs> handler)
		{
			mNegativeButton.Visibility = ViewStates.Visible;
			mNegativeButton.Click += (sender, args) => handler(mDialog, new DialogClickEventArgs(mId));
		}
		private void InitNeutralButton(System.EventHandler<DialogClickEventArgs> handler)
		{
			mNeutralButton.Visibility = ViewStates.Visible;
			mNeutralButton.Click += (sender, args) => handler(mDialog, new DialogClickEventArgs(mId));
		}

		public SellazaAlertDialogBuilder AddView(View view)
		{
			mContentContainer.AddView(view, nextContainerItemIndex);
			return this;
		}

		public SellazaAlertDialogBuilder SetPositiveButton(int textId, System.EventHandler<DialogClickEventArgs> handler)
		{
			// The visibility set in InitPositiveButton is what Create reads later, so a button
			// counts as present only after one of its setters has run.
			InitPositiveButton(handler);
			mPositiveButton.SetText(textId);
			return this;
		}

		public SellazaAlertDialogBuilder SetPositiveButton(string text, System.EventHandler<DialogClickEventArgs> handler)
		{
			InitPositiveButton(handler);
			mPositiveButton.Text = text;
			return this;
		}

		public SellazaAlertDialogBuilder SetNegativeButton(int textId, System.EventHandler<DialogClickEventArgs> handler)
		{
			InitNegativeButton(handler);
			mNegativeButton.SetText(textId);
			return this;
		}

		public SellazaAlertDialogBuilder SetNegativeButton(string text, System.EventHandler<DialogClickEventArgs> handler)
		{
			InitNegativeButton(handler);
			mNegativeButton.Text = text;
			return this;
		}

		public SellazaAlertDialogBuilder SetNeutralButton(int textId, System.EventHandler<DialogClickEventArgs> handler)
		{
			InitNeutralButton(handler);
			mNeutralButton.SetText(textId);
			return this;
		}

		public SellazaAlertDialogBuilder SetNeutralButton(string text, System.EventHandler<DialogClickEventArgs> handler)
		{
			InitNeutralButton(handler);
			mNeutralButton.Text = text;
			return this;
		}

		public SellazaAlertDialogBuilder SetTitle(int textResId)
		{
			InitTitle();
			mTitle.SetText(textResId);
			return this;
		}

		public SellazaAlertDialogBuilder SetTitle(string title)
		{
			InitTitle();
			mTitle.Text = title;
			return this;
		}

		public SellazaAlertDialogBuilder SetMessage(int textResId)
		{
			InitMessage();
			mMessage.SetText(textResId);
			return this;
		}

		public SellazaAlertDialogBuilder SetMessage(string message)
		{
			InitMessage();
			mMessage.Text = message;
			return this;
		}

		public SellazaAlertDialogBuilder SetMessageHtml(string htmlMessage)
		{
			InitMessage();
			mMessage.TextFormatted = Html.FromHtml(htmlMessage);
			// Makes anchors in the HTML clickable, replacing the scrolling method set in
			// InitMessage.
			mMessage.MovementMethod = LinkMovementMethod.Instance;
			return this;
		}

		public SellazaAlertDialogBuilder SetIcon(int drawableResId)
		{
			// mIcon is only assigned by InitTitle, which shows the title bar the icon sits in.
			InitTitle();
			mIcon.SetImageResource(drawableResId);
			return this;
		}

		public SellazaAlertDialogBuilder SetIcon(Drawable icon)
		{
			InitTitle();
			mIcon.SetImageDrawable(icon);
			return this;
		}

		public SellazaAlertDialogBuilder SetView(View v)
		{
			// Appends at the end, unlike AddView, which inserts at index 0; for example,
			// SetView(a) then AddView(b) shows b above a.
			mContentContainer.AddView(v);
			return this;
		}

		public SellazaAlertDialogBuilder SetCanceledOnTouchOutside(bool canceledOnTouchOutside)
		{
			mDialog.SetCanceledOnTouchOutside(canceledOnTouchOutside);
			return this;
		}

		public SellazaAlertDialogBuilder SetCancelableByBackPress(bool cancelable)
		{
			mDialog.SetCancelable(cancelable);
			return this;
		}

		public Dialog Create()
		{
			// Reads back the visibility left by the button setters, so Create must be called after
			// all of them.
			bool showPositiveButton = mPositiveButton.Visibility == ViewStates.Visible;
			bool showNegativeButton = mNegativeButton.Visibility == ViewStates.Visible;
			bool showNeutralButton = mNeutralButton.Visibility == ViewStates.Visible;

			// Show dividers between buttons
			if (showNegativeButton && (showNeutralButton || showPositiveButton))
				mFirstDivider.Visibility = ViewStates.Visible;
			// Examples: negative and positive show the first divider only; neutral and positive
			// show the second only; all three show both; any single button shows neither.
			if (showNeutralButton && showPositiveButton)
				mSecondDivider.Visibility = ViewStates.Visible;

			// Hide button container if no buttons is shown
			if (!(showPositiveButton || showNegativeButton || showNeutralButton))
			{
				// Gone removes the bar and its top divider from layout, so they take no space.
				mButtonContainer.Visibility = ViewStates.Gone;
				mButtonDividerTop.Visibility = ViewStates.Gone;
			}

			Util.ChangeFonts(mMainContainer);
			// Returns the same Dialog instance on every call; dividers switched on are never
			// switched off again.
			return mDialog;
		}
	}
}

/*
 * Makes app start-up wait for GDPR consent, then drives a LoadingHelper that reports back through
 * the ILoader methods to open the main screen or the setup wizard. If consent is missing, creation
 * shows a consent dialog that cannot be cancelled. Otherwise it initialises the helper and shows
 * the loading layout. The helper is started on each resume once consent is stored and stopped on
 * each pause; accepting consent runs the same init and start path.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using BusinessLogic;
using Communication;
using Sellaza.AndroidUI.Classes;
using Sellaza.AndroidUI.Fragments;
using Sellaza.AndroidUI.Interfaces;

namespace Sellaza.AndroidUI {
	/// <summary>
	/// MainLauncher makes this the entry activity; NoHistory keeps it off the back stack, so coming
	/// back always creates a new instance.
	/// </summary>
	[Activity(Label = "@string/app_title", NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, MainLauncher = true)]
	public class LoadingActivity : SellazaBaseFragmentActivity, ISellazaAlertDialogClickHandler, ILoader {
		const string TAG = "SellazaEnergy.Loading";
		const string ConnectionUnavailableTag = "connection_unavailable_frag";
		const string NotOnWifiTag = "frag_not_on_wifi";

		LoadingHelper helper;
		/// <summary>
		/// Set before the helper's first Init, so Init runs once, from creation or from the accept
		/// button; it stays true even when Init fails.
		/// </summary>
		bool helperInitHasBeenCalled;
		Dialog gdprDialog;

		protected override void ConditionalOnCreate(Bundle bundle) {
			base.ConditionalOnCreate(bundle);

			bool hasAcceptedGdprTerms = SettingsManager.Instance.GetHasAcceptedGdprTerms(ApplicationContext);
			helper = new LoadingHelper(30000, this, App.Instance.Core);
			if (!hasAcceptedGdprTerms) {
				gdprDialog = new SellazaAlertDialogBuilder(this, 0)
					.SetTitle(Resource.String.gdpr_title)
					.SetMessage(Resource.String.gdpr_content)
					.SetPositiveButton(Resource.String.gdpr_accept, gdprAcceptedClick)
					.SetNeutralButton(Resource.String.privacy_policy, gdprPrivacyPolicyClick)
					.SetNegativeButton(Resource.String.gdpr_decline, gdprRejectedClick)
					.SetCancelableByBackPress(false)
					.SetCanceledOnTouchOutside(false)
					.Create();
				gdprDialog.Show();
				// Start-up now waits for a dialog button; resume does not start the core because
				// consent is not stored yet.
				return;
			}

			helperInitHasBeenCalled = true;
			if (!helper.Init()) {
				return;
			}

			showLoadingLayout();
		}

		void showLoadingLayout() {
			SetContentView(Resource.Layout.loading);
			updateText(Resource.String.start_check_wifi);
			Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));
		}

		public void gdprAcceptedClick(object sender, EventArgs e) {
			((Dialog)sender).Dismiss();
			gdprDialog = null;
			SettingsManager.Instance.SetHasAcceptedGdprTerms(ApplicationContext);

			// On a first run, creation returned before Init, so Init is done here.
			if (!helperInitHasBeenCalled) {
				if (!helper.Init()) {
					return;
				}
				showLoadingLayout();
			}

			// Needed because the resume that followed creation skipped the core while consent was
			// missing.
			startAppCore();
		}

		public void gdprPrivacyPolicyClick(object sender, EventArgs e) {
			((Dialog)sender).Dismiss();
			gdprDialog = null;

			// The consent dialog is gone when HelpActivity opens, and this no-history activity is
			// dropped; a new one under HelpActivity asks for consent again when the user comes back.
			var intent = new Intent(this, typeof(HelpActivity));
			intent.PutExtra("url", SharedUtils.UserGuideUrls.PrivacyPolicy);
			StartActivities(new[] { new Intent(this, typeof(LoadingActivity)), intent });
		}

		public void gdprRejectedClick(object sender, EventArgs e) {
			((Dialog)sender).Dismiss();
			gdprDialog = null;
			// FinishAffinity closes this activity and the activities below it in the task that
			// share its affinity.
			this.FinishAffinity();
		}

		protected override void ConditionalOnResume() {
			base.ConditionalOnResume();
			if (SettingsManager.Instance.GetHasAcceptedGdprTerms(ApplicationContext)) {
				startAppCore();
			}
		}

		private void startAppCore() {
			if (!helper.Start()) {
				return;
			}

			// A flag on the launching intent shows the error dialog right after the helper starts,
			// with a code taken from the core's last exception.
			if (Intent.GetBooleanExtra("show_error_dialog_immediately", false)) {
				var lastException = Sellaza.AndroidUI.Classes.App.Instance.Core.LastException;

				ShowConnectionErrorDialog(BusinessLogicUtils.GetErrorCodeFromException(lastException));
			}
		}

		protected override void OnPause() {
			base.OnPause();
			// Pairs with the start on resume, so the helper runs only while this activity is in
			// front.
			helper.Stop();
		}

		protected override void OnStop() {
			base.OnStop();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			// Dismissed so the dialog does not outlive the destroyed activity.
			if (gdprDialog != null) {
				gdprDialog.Dismiss();
				gdprDialog = null;
			}
		}

		// *** Methods from ILoader ***

		public void StartMain() {
			var intent = new Intent(this, typeof(MainActivity));
			StartActivity(intent);
			Finish();
		}

		public void StartWizard() {
			var intent = new Intent(this, typeof(Sellaza.AndroidUI.Activities.SetupWizardActivity));
			StartActivity(intent);
			Finish();
		}

		public Common.EndPoint GetEndPoint() {
			return SettingsManager.Instance.GetEndPoint(this);
		}

		public void SetEndPoint(Common.EndPoint endPoint) {
			SettingsManager.Instance.SetEndPoint(this, endPoint);
		}

		public void ShowConnectionErrorDialog(int errorCode) {
			try {
				var resources = Resources;

				string message;
				// Code 3 gets its own message with no number; any other code, e.g. 7, gives the
				// could_not_connect text followed by " (7)".
				if (errorCode == 3) {
					message = resources.GetString(Resource.String.not_connected_to_router);
				} else {
					message = resources.GetString(Resource.String.could_not_connect) + " (" + errorCode + ")";
				}

				var fragmentManager = SupportFragmentManager;
				var ft = fragmentManager.BeginTransaction();

				// Reuses a dialog already registered under the tag, and one already added is left
				// alone, so repeated errors do not stack dialogs.
				var frag = fragmentManager.FindFragmentByTag(ConnectionUnavailableTag) as SellazaAlertDialogFragment ??
					SellazaAlertDialogFragment.NewInstance(resources.GetString(Resource.String.not_connected_title), message,
						resources.GetString(Resource.String.wifi_settings), "", resources.GetString(Resource.String.close));

				if (frag.IsAdded) {
					return;
				}

				frag.Cancelable = false;
				frag.Show(ft, ConnectionUnavailableTag);
			} catch (Exception) {
				Console.Write("Something went very very wrong");
			}
		}

		public byte[] GetClientKey() {
			return SettingsManager.Instance.GetClientKey(this);
		}

		void updateText(int resId) {
			updateText(Resources.GetString(resId));
		}

		void updateText(string text) {
			// Posted to the UI thread so callers on other threads can update the status; the using
			// block disposes the managed TextView wrapper after the text is set.
			RunOnUiThread(() => {
				using (var status = FindViewById<TextView>(Resource.Id.status)) {
					status.Text = text;
				}
			});
		}

		// *** Methods from ISellazaAlertDialogClickHandler ***

		public void OnPositiveClick(SellazaAlertDialogFragment sender, string tag) {
			// Only the connection-unavailable dialog's positive button, labelled wifi_settings,
			// hands off to the helper's wizard path.
			if (tag != NotOnWifiTag && tag == ConnectionUnavailableTag) {
				helper.StartWizard();
			}
		}

		public void OnNegativeClick(SellazaAlertDialogFragment sender, string tag) {
			// The negative button of any dialog sends the helper back to waiting for a session.
			helper.BeginWaitForSessionInit();
		}

		public void OnNeutralClick(SellazaAlertDialogFragment sender, string tag) {
		}
	}
}

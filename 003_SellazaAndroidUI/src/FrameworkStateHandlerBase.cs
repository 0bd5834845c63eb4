/*
 * Per-activity helper that activities call from their lifecycle callbacks to keep shared App and
 * Core state in step and to drive an action-bar spinner for network activity. OnStart subscribes
 * to the hub's network-activity events, which feed a NetworkActivityIndicator. The indicator's
 * callbacks invalidate the options menu on the UI thread, and OnCreateOptionsMenu then shows or
 * hides the rotating spinner according to IsNetworkIndicatorVisible. OnResume and OnPause start
 * and stop the indicator and toggle App.Instance.ActivityIsInForeground; OnStop unsubscribes and
 * clears the spinner. The bool hooks tell the caller whether to continue, and this base returns
 * true from each.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Communication;
using Sellaza.AndroidUI.Classes;

namespace Sellaza.AndroidUI
{
	public class FrameworkStateHandlerBase
    {
		protected readonly Activity activity;
		private NetworkActivityIndicator networkActivityIndicator;
        /// <summary>
        /// The spinner view and its animation are created lazily on the first menu build and reused
        /// on every later rebuild.
        /// </summary>
        private volatile ImageView spinnerImageView;
		private volatile IMenuItem menuSpinnerItem;
        private volatile Android.Views.Animations.Animation spinnerAnimation;

		public FrameworkStateHandlerBase(Activity activity)
		{
			// Both callbacks read this.activity when they run, not when the lambdas are created,
			// so assigning the field after building the indicator works.
			networkActivityIndicator = new NetworkActivityIndicator(
				() => callInvalidateOptionsMenu(this.activity),
				() => callInvalidateOptionsMenu(this.activity),
				1000);

			this.activity = activity;
		}

		public void StartLoadingActivity(bool showErrorDialogImmediately = false)
		{
			// ClearTop drops any activities above an existing LoadingActivity in the task.
			// Finishing this activity keeps it off the back stack.
			var loadingIntent = new Intent(activity, typeof(LoadingActivity)).
				AddFlags(ActivityFlags.ClearTop);

            loadingIntent.PutExtra("show_error_dialog_immediately", showErrorDialogImmediately);

			activity.StartActivity(loadingIntent);
			activity.Finish();
		}

		/// <summary>
		/// The first thing to happen in lifecycle.
		/// </summary>
		public virtual bool OnCreate()
		{
			return true;
		}

		/// <summary>
		/// This one is the second thing to happen in the lifecycle.
		/// Used by the activity subclass in some cases!
		/// </summary>
		public virtual void OnStart()
		{
			var hub = App.Instance.Core.Hub;
			if (hub != null)
			{
				hub.OnNetworkActivityStarted += onShowNetworkActivityIndicator;
				hub.OnNetworkActivityStopped += onHideNetworkActivityIndicator;

				// Traffic that started before this subscription raised its started event earlier,
				// so the indicator is shown directly.
				if (hub.IsNetworkActivity) onShowNetworkActivityIndicator(null, null);
			}
		}

		/// <summary>
		/// Resume is the 3rd thing to happen in the lifecycle.
		/// </summary>
        public virtual bool OnResume()
        {
			networkActivityIndicator.Start();

			App.Instance.ActivityIsInForeground = true;
			App.Instance.LastStartedActivityType = activity.GetType();

            ((Android.App.NotificationManager)Application.Context.GetSystemService(Context.NotificationService)).Cancel(0);

            // In demo mode, returning from the background clears the endpoint and stops the core
            // before the paused-connected check below.
            if (App.Instance.DemoMode)
            {
                if (App.Instance.AppHasBeenInBackground)
                {
                    SettingsManager.Instance.SetEndPoint(activity, null);
                    App.Instance.Core.Stop();
                }
            }
            // Only a paused session that still has its connection is resumed here; other states
            // are left as they are.
            if (App.Instance.Core.State == AppCoreState.SessionPausedConnected)
            {
                App.Instance.Core.Resume();
            }
            return true;
        }

		/// <summary>
		/// Invoked when we leave the activity.
		/// </summary>
        public virtual void OnPause()
        {
            App.Instance.ActivityIsInForeground = false;

			networkActivityIndicator.Stop();
        }

		/// <summary>
		/// Used by the activity subclass in some cases!
		/// </summary>
        public virtual void OnStop()
        {
			var hub = App.Instance.Core.Hub;
			if (hub != null)
			{
				hub.OnNetworkActivityStarted -= onShowNetworkActivityIndicator;
				hub.OnNetworkActivityStopped -= onHideNetworkActivityIndicator;
			}

			stopAnimationIfRunning();
				
            networkActivityIndicator.Stop();
        }

        public virtual void OnDestroy()
        {

        }

        public void OnCreateOptionsMenu(IMenu menu)
        {
			// Clearing any running spinner first makes every menu rebuild start hidden and without
			// animation.
			stopAnimationIfRunning();

			menuSpinnerItem = menu.FindItem(Resource.Id.menu_spinner);

			if (menuSpinnerItem != null)
			{
				// Honeycomb was the first release with MenuItemCompat-friendly ActionProviders.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
				{
					if (spinnerImageView == null)
					{
                        LayoutInflater inflater = (LayoutInflater)activity.GetSystemService(Context.LayoutInflaterService);
                        spinnerImageView = (ImageView)inflater.Inflate(Resource.Layout.view_refreshaction, null);
					}
                    if (spinnerAnimation == null)
					{
                        spinnerAnimation = AnimationUtils.LoadAnimation(activity, Resource.Animation.rotate);
                        spinnerAnimation.RepeatCount = Animation.Infinite;
					}

					// The same ImageView is animated and set as the action view on each rebuild
					// while the indicator is visible. Otherwise any existing action view loses its
					// animation and is removed.
					if (networkActivityIndicator.IsNetworkIndicatorVisible)
					{
                        System.Console.WriteLine("Start spinner");
                        spinnerImageView.StartAnimation(spinnerAnimation);
						menuSpinnerItem.SetActionView(spinnerImageView);
					}
                    else if (menuSpinnerItem.ActionView != null)
					{
                        System.Console.WriteLine("Stop spinner");
						menuSpinnerItem.ActionView.ClearAnimation();
                        menuSpinnerItem.SetActionView(null);
					}

					menuSpinnerItem.SetVisible( networkActivityIndicator.IsNetworkIndicatorVisible );
				}
				else
				{
					menuSpinnerItem.SetVisible(false);
				}
			}
        }

		private void onShowNetworkActivityIndicator(object sender, EventArgs e)
		{
			networkActivityIndicator.Show();
		}

		private void onHideNetworkActivityIndicator(object sender, EventArgs e)
		{
			networkActivityIndicator.Hide();
		}

		/// <summary>
		/// Runs on the UI thread so it can be called from any thread. Pre-Honeycomb devices go
		/// through ActivityCompat.
		/// </summary>
		public void callInvalidateOptionsMenu(Activity activity)
		{
            activity.RunOnUiThread(() =>
           {
			   if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
				   activity.InvalidateOptionsMenu();
			   else
				   ActivityCompat.InvalidateOptionsMenu(activity);
		   });
		}

		private void stopAnimationIfRunning()
		{
			// Does nothing until a menu with the spinner item has been built and given an action
			// view.
			if (menuSpinnerItem != null && menuSpinnerItem.ActionView != null)
			{
				menuSpinnerItem.ActionView.ClearAnimation();
				menuSpinnerItem.SetActionView(null);
				menuSpinnerItem.SetVisible(false);
			}
		}
	}
}

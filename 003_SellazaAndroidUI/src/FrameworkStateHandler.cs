using Android.App;
using System;
using Sellaza.AndroidUI.Classes;

namespace Sellaza.AndroidUI
{
	/// <summary>
	/// Adds the session checks that send the user back to the loading screen when the hub
	/// connection is gone.
	/// </summary>
	public class FrameworkStateHandler : FrameworkStateHandlerBase
    {
        public FrameworkStateHandler(Activity activity) : base(activity)
        {
        }

		/// <summary>
		/// The first thing to happen in lifecycle. Check if we are still connected to a hub if someone interupts the app!
		/// </summary>
        public override bool OnCreate()
        {
            if (!base.OnCreate())
                return false;

            return isOkToContinueFromCurrentState();
        }

		/// <summary>
		/// Resume is the 3rd thing to happen in the lifecycle. Check if we are in background and check if hub connection is dead etc.
		/// </summary>
        public override bool OnResume()
        {
            if (!base.OnResume())
                return false;

            // Subscribed on resume and removed in OnPause, so only the foreground activity reacts
            // to the framework going away.
            App.Instance.FrameworkBecameUnavailable += OnFrameworkBecameUnavailable;

            return isOkToContinueFromCurrentState();
        }

		private bool isOkToContinueFromCurrentState()
		{
            // Order matters: the expiry check also clears the background flag, so it must run
            // before the state checks.
            if (IsHubSessionExpired())
            {
                Console.WriteLine("App resuming and session is probably no longer valid. Going to LoadingActivity!");
                // The core is stopped first so the loading screen starts a fresh connection
                // instead of reusing a stale session.
                App.Instance.Core.Stop();
                StartLoadingActivity();
                return false;
            }

			if (App.Instance.Core.State == Communication.AppCoreState.SessionRestartingAfterTimeout)
			{
				// A connection error asks the loading screen to show its error dialog straight
				// away.
				StartLoadingActivity(true);
				return false;
			}

			if (App.Instance.Core.State == Communication.AppCoreState.SessionStopped)
			{
				StartLoadingActivity();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Invoked when we leave the activity. Make sure we cleanup events etc.
		/// </summary>
        public override void OnPause()
        {
            base.OnPause();

            App.Instance.FrameworkBecameUnavailable -= OnFrameworkBecameUnavailable;
        }

		private bool IsHubSessionExpired()
		{
            if (App.Instance.AppHasBeenInBackground)
			{
                Console.WriteLine("App resuming from being in the background.");
                // Cleared here so the session check runs once per return from the background.
                App.Instance.AppHasBeenInBackground = false;

                if (App.Instance.Core.State == Communication.AppCoreState.SessionStopped || App.Instance.Core.State == Communication.AppCoreState.SessionPausedDisconnected || !App.Instance.Core.Hub.IsSessionProbablyValid)
                {
                    return true;
                }
            }

			return false;
		}

		private void OnFrameworkBecameUnavailable(object sender, EventArgs e)
		{
            // The event may arrive off the UI thread; starting an activity must happen on it.
            activity.RunOnUiThread(() =>
            {
                StartLoadingActivity(true);
            });
        }
	}
}

/*
 * Activity base that uses FrameworkStateHandler for its lifecycle checks and runs OnFrameworkReady
 * once per resume. Each resume queues a thread-pool item; if the app is in the foreground and the
 * hook has not run since the last pause, that item posts OnFrameworkReady to the UI thread.
 * OnPause resets the flag. The default hook dismisses a visible connection-unavailable dialog, and
 * the alert-dialog click handlers are empty hooks for subclasses.
 */
using Android.OS;
using Sellaza.AndroidUI.Fragments;
using System;
using System.Threading;
using Android.Support.V4.App;
using Android.Util;
using Sellaza.AndroidUI.Interfaces;
using Sellaza.AndroidUI.Classes;

namespace Sellaza.AndroidUI
{
    public class SellazaFragmentActivity : SellazaBaseFragmentActivity, ISellazaAlertDialogClickHandler
    {
        protected const string FragConnectionUnavailable = "connection_unavailable_frag";
		protected const string FragNotOnWifi = "no_on_wifi_frag";
        const string TAG = "SellazaEnergy.Base2";
        const string TagLoadingFragment = "frag_loading";
        protected static bool frameworkAvailable;
        bool m_frameworkReadyHasBeenCalled;

        protected override void ConditionalOnResume()
        {
			base.ConditionalOnResume();

			ThreadPool.QueueUserWorkItem(a =>
            {
                callOnFrameworkReady();
            });
        }

        protected override void OnPause()
        {
            base.OnPause();
            m_frameworkReadyHasBeenCalled = false;
        }

        /// <summary>
        /// Subclasses can override this method to do stuff before calling the other OnFrameworkReady method!
        /// </summary>
        protected virtual void OnFrameworkReady()
        {
            var connectionErrorFragment = SupportFragmentManager.FindFragmentByTag(FragConnectionUnavailable) as SellazaAlertDialogFragment;
            if (connectionErrorFragment != null && connectionErrorFragment.IsVisible)
                connectionErrorFragment.Dismiss();
        }

        void callOnFrameworkReady()
        {
			// ActivityIsInForeground is set in the handler's OnResume, which runs before
			// ConditionalOnResume. It reads false here only if the activity paused before the work
			// item ran.
			if (m_frameworkReadyHasBeenCalled || !App.Instance.ActivityIsInForeground) return;

            RunOnUiThread(OnFrameworkReady);
            // The flag is set on the pool thread right after posting, so a second resume-queued
            // call is skipped until OnPause clears it.
            m_frameworkReadyHasBeenCalled = true;
        }

        protected void showLoadingFragment()
        {
            FragmentTransaction frag_tx = SupportFragmentManager.BeginTransaction();
			// Reuses a loading fragment already registered under the tag, or creates one. Replace
			// puts it in content_frame, which the current layout must contain.
			LoadingFragment frag = (SupportFragmentManager.FindFragmentByTag(TagLoadingFragment) as LoadingFragment) ?? LoadingFragment.NewInstance();
            frag_tx.Replace(Resource.Id.content_frame, frag, TagLoadingFragment);
            frag_tx.Commit();
        }

		protected override FrameworkStateHandlerBase CreateFrameworkStateHandler()
		{
			return new FrameworkStateHandler(this);
		}

		#region ISellazaAlertDialogClickHandler implementation
		public virtual void OnPositiveClick(SellazaAlertDialogFragment sender, string tag)
		{
		}

		public virtual void OnNeutralClick(SellazaAlertDialogFragment sender, string tag)
		{
		}

		public virtual void OnNegativeClick(SellazaAlertDialogFragment sender, string tag)
		{
		}
		#endregion
	}
}

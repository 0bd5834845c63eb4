/*
 * Runs a portrait-only, four-page setup wizard in which the user finds, verifies and stores a hub
 * connection, or switches to demo mode. Each page is a fragment in a pager, and each has a title
 * string that the back and continue handlers switch on. Through the ISetupWizardActivity
 * callbacks, a chosen discovery result opens a verify dialog. A verified hub's endpoint and key
 * are then parked on the connected fragment until continue saves them. Both saving and demo mode
 * reset the stored settings and stop the core, then start LoadingActivity and finish the wizard.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using BusinessLogic;
using Common;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Classes;
using Sellaza.AndroidUI.Fragments;
using Sellaza.AndroidUI.Fragments.SetupWizard;
using Sellaza.AndroidUI.Interfaces;
using Sellaza.AndroidUI.Widgets;
using Fragment = Android.Support.V4.App.Fragment;

namespace Sellaza.AndroidUI.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SetupWizardActivity : SellazaBaseFragmentActivity, ISetupWizardActivity, ISellazaAlertDialogClickHandler
    {
        /// <summary>
        /// These tags name the cancel and verify dialogs in the fragment manager. The four page
        /// tags also serve as pager titles, which the navigation logic compares against.
        /// </summary>
        private const string tag_verify = "tag_verify";
        private const string tag_cancel = "tag_cancel";
        private const string tag_start = "frag_start";
        private const string tag_connect = "tag_connect";
        private const string tag_searching = "tag_searching";
        private const string tag_connected = "tag_connected";
        private const string TAG = "SellazaEnergy.SetupWizard";

        /// <summary>
        /// OnDiscoverResultSelected sets this field. While it is null, continue on the searching
        /// page does nothing.
        /// </summary>
        private BonGiornoDiscoverResult SelectedDiscoverResult;
        private LinearLayout buttonContainer;
        private Button cancelBtn;
        private Button continueBtn;
        private NonScrollableViewPager m_pager;
        private SellazaViewPagerAdapter m_pagerAdapter;

        protected override void ConditionalOnCreate(Bundle savedInstanceState)
        {
            base.ConditionalOnCreate(savedInstanceState);

            SetContentView(2130903152);
            SetActionBarTitle(2131165231);

            continueBtn = FindViewById<Button>(2131099776);
            cancelBtn = FindViewById<Button>(2131099775);
            continueBtn.Click += continueBtn_Click;
            cancelBtn.Click += cancelBtn_Click;

            buttonContainer = FindViewById<LinearLayout>(2131099774);
            m_pager = FindViewById<NonScrollableViewPager>(2131099777);

            // Continue and back move by one index, so list order is walk order: start, connect,
            // searching, connected. The titles must line up with the fragments index for index.
            var fragments = new List<Fragment>
            {
                SetupWizardStartFragment.NewInstance(),
                SetupWizardConnectHubFragment.NewInstance(),
                SetupWizardHubSearchingFragment.NewInstance(),
                SetupWizardHubConnectedFragment.NewInstance()
            };
            var titles = new List<string>
            {
                tag_start,
                tag_connect,
                tag_searching,
                tag_connected
            };

            m_pagerAdapter = new SellazaViewPagerAdapter(SupportFragmentManager, fragments, titles);
            m_pager.Adapter = m_pagerAdapter;
            // The button row is hidden on the start page (index 0) and shown on every other page.
            // Invisible still keeps its layout space.
            m_pager.PageSelected += (o, e) =>
            {
                buttonContainer.Visibility = m_pager.CurrentItem == 0 ? ViewStates.Invisible : ViewStates.Visible;
            };

            Util.ChangeFonts(buttonContainer);
        }

        protected override void ConditionalOnResume()
        {
            base.ConditionalOnResume();

            // If the app comes back from the background with an endpoint already stored, the
            // wizard is dropped in favour of the loading activity. The flag is cleared first, so
            // this happens once per trip to the background.
            if (App.Instance.AppHasBeenInBackground && SettingsManager.Instance.GetEndPoint(this) != null)
            {
                Console.WriteLine("Stopping Setup Wizard after being in background and having a valid EndPoint.");
                App.Instance.AppHasBeenInBackground = false;
                frameworkStateHandler.StartLoadingActivity(false);
            }
        }

        public override void OnBackPressed()
        {
            // On the connected page, back asks for cancel confirmation instead of stepping back.
            // Elsewhere it steps one page back, and it leaves the activity only from the first
            // page.
            if (m_pagerAdapter.GetTitle(m_pager.CurrentItem) == tag_connected)
            {
                showCancelDialog();
                return;
            }
            if (m_pager.CurrentItem > 0)
            {
                m_pager.SetCurrentItem(m_pager.CurrentItem - 1, true);
                return;
            }
            base.OnBackPressed();
        }

        private void showCancelDialog()
        {
            var transaction = SupportFragmentManager.BeginTransaction();
            // An existing dialog under tag_cancel is looked up before a new one is created.
            var dialog = (SupportFragmentManager.FindFragmentByTag(tag_cancel) as SellazaAlertDialogFragment)
                ?? SellazaAlertDialogFragment.NewInstance(2131165280, 2131165281, 2131165268, 0, 2131165269);
            dialog.Show(transaction, tag_cancel);
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            showCancelDialog();
        }

        private void continueBtn_Click(object sender, EventArgs e)
        {
            string title = m_pagerAdapter.GetTitle(m_pager.CurrentItem);
            // On the connected page, continue saves the hub and opens the loading screen. On the
            // searching page, it reopens the verify dialog for the selected result, or does
            // nothing if no result is selected. On any other page, it advances one page.
            switch (title)
            {
                case tag_connected:
                    var connectedFragment = (SetupWizardHubConnectedFragment)m_pagerAdapter.GetFragmentByTag(tag_connected);
                    SaveVerifiedHub(connectedFragment.EndPoint, connectedFragment.EncKey);
                    startMain();
                    return;
                case tag_searching:
                    if (SelectedDiscoverResult == null)
                        break;
                    var transaction = SupportFragmentManager.BeginTransaction();
                    // Substring(0, 9) passes the first nine characters of the serial, and it
                    // throws if the serial is shorter.
                    VerifyOrionHubDialogFragment.NewInstance(SelectedDiscoverResult.Hub.Snr.Substring(0, 9), SelectedDiscoverResult.IpAddress.ToString()).Show(transaction, tag_verify);
                    return;
                default:
                    m_pager.SetCurrentItem(m_pager.CurrentItem + 1, true);
                    break;
            }
        }

        /// <summary>
        /// Persists the verified hub, clears any queued commands and id mapping from a previous
        /// hub, and stops the core so the loading screen restarts it with the new settings. A
        /// hub shared by NFC is saved the same way.
        /// </summary>
        public static void SaveVerifiedHub(EndPoint endPoint, byte[] encKey)
        {
            Context context = Application.Context;
            SettingsManager.Instance.SetEndPoint(context, endPoint);
            // A null key is replaced with a new 16-byte array, the same key length that demo mode
            // stores.
            SettingsManager.Instance.SetClientKey(context, encKey ?? new byte[16]);
            SettingsManager.Instance.SetMessageQueue((ConcurrentQueue<HubCommand>)null);
            SettingsManager.Instance.SetIdMapping((IIdMapper<EntityType>)null);
            App.Instance.Core.Stop();
        }

        private void startMain()
        {
            // Finishing right after starting LoadingActivity removes the wizard from the back
            // stack.
            var intent = new Intent(this, typeof(LoadingActivity));
            StartActivity(intent);
            Finish();
        }

        public void OnStartSelected()
        {
            m_pager.SetCurrentItem(m_pager.CurrentItem + 1, true);
        }

        public void OnDemoModeSelected()
        {
            Toast.MakeText(this, 2131165284, ToastLength.Short).Show();
            enableDemoMode();
            startMain();
        }

        /// <summary>
        /// Unlike SaveVerifiedHub, this stops the core before changing settings. It also stores a
        /// DemoModeEndPoint instead of a real hub endpoint.
        /// </summary>
        private void enableDemoMode()
        {
            App.Instance.Core.Stop();
            SettingsManager.Instance.SetClientKey(this, new byte[16]);
            SettingsManager.Instance.SetMessageQueue((ConcurrentQueue<HubCommand>)null);
            SettingsManager.Instance.SetIdMapping((IIdMapper<EntityType>)null);
            SettingsManager.Instance.SetEndPoint(this, new DemoModeEndPoint());
        }

        public void OnDiscoverResultSelected(BonGiornoDiscoverResult result)
        {
            SelectedDiscoverResult = result;
            // Enabling the button is posted to the UI thread, so this callback is expected to be
            // able to arrive on another thread.
            RunOnUiThread(() =>
            {
                continueBtn.Enabled = true;
            });

            var transaction = SupportFragmentManager.BeginTransaction();
            VerifyOrionHubDialogFragment.NewInstance(SelectedDiscoverResult.Hub.Snr.Substring(0, 9), SelectedDiscoverResult.IpAddress.ToString()).Show(transaction, tag_verify);
        }

        public void OnHubVerifiedAndConnected(EndPoint endPoint, byte[] encKey)
        {
            // The endpoint and key wait on the connected fragment until continue on that page
            // reads them back and saves them.
            var connectedFragment = (SetupWizardHubConnectedFragment)m_pagerAdapter.GetFragmentByTag(tag_connected);
            connectedFragment.EndPoint = endPoint;
            connectedFragment.EncKey = encKey;

            // Continue gets a new label and cancel is hidden before the pager moves to the
            // connected page. From that page on, back brings up the cancel dialog.
            RunOnUiThread(() =>
            {
                continueBtn.Enabled = true;
                continueBtn.SetText(2131165267);
                cancelBtn.Visibility = ViewStates.Gone;
                m_pager.SetCurrentItem(m_pager.CurrentItem + 1, true);
            });
        }

        public void OnPositiveClick(SellazaAlertDialogFragment sender, string tag)
        {
            // Confirming cancel on the connected page closes the wizard without saving. On any
            // other page, the wizard finishes and restarts itself with its own intent, so it
            // begins again.
            if (m_pagerAdapter.GetTitle(m_pager.CurrentItem) == tag_connected)
            {
                Finish();
                return;
            }
            Finish();
            StartActivity(Intent);
        }

        /// <summary>
        /// Declining the cancel dialog leaves the wizard on its current page.
        /// </summary>
        public void OnNegativeClick(SellazaAlertDialogFragment sender, string tag)
        {
        }

        public void OnNeutralClick(SellazaAlertDialogFragment sender, string tag)
        {
        }
    }
}

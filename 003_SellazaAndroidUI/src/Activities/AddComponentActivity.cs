/*
 * Collects serial numbers of new components on a four-page pager that the user cannot swipe. The
 * pages are a start page that chooses the method, manual entry, automatic search, and a loading
 * page shown while the hub is busy. The public SerialNumbers list and its DataSetObserver drive
 * the Continue button, which is enabled only while the list holds entries. Choosing automatic
 * search subscribes startAutosearch to two hub events and shows the loading page until one of them
 * fires; stopWaitingForHub removes both handlers on back, on finish and when the search starts.
 * Continue passes the list to ConfigureComponentsFragmentActivity for a result, and an Ok result
 * closes this activity as well.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Widget;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Widgets;
using Sellaza.AndroidUI.Fragments.AddComponent;
using Android.Views;
using Sellaza.AndroidUI.Fragments;
using Android.Runtime;
using Android.Content.PM;
using Communication;
using Sellaza.AndroidUI.Classes;

namespace Sellaza.AndroidUI.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class AddComponentActivity : SellazaFragmentActivity, AddComponentStartFragment.IOnAddMethodChosenListener
    {
        /// <summary>
        /// Page tags. Their order in m_tags sets each fragment's page index, and the code finds
        /// pages with m_tags.IndexOf rather than with fixed numbers.
        /// </summary>
        const string tag_manual_add = "tag_manual_add";
        const string tag_searching = "tag_searching";
        const string tag_start = "tag_start";
        const string tag_cancel_dialog = "tag_cancel_dialog";
        const string frag_loading = "loadingFragment";

        /// <summary>
        /// Matched in OnActivityResult to recognise the result of the configure activity started in
        /// openConfigureActivity.
        /// </summary>
        const int requestCodeConfigure = 12;

        const string TAG = "SellazaEnergy.AddComponent";

        /// <summary>
        /// Read at creation and forwarded unchanged to the configure activity under the same
        /// "initialZoneId" key.
        /// </summary>
        Guid initialZoneId = Guid.Empty;

        public SerialNumberDataSetObserver DataSetObserver;
        /// <summary>
        /// Serial numbers gathered so far. Continue is enabled only while the list is non-empty, a
        /// non-empty list turns Back on the start page into the cancel dialog, and Finish empties
        /// it.
        /// </summary>
        public JavaList<string> SerialNumbers;

        Button m_continueButton;
        Button m_cancelButton;

        /// <summary>
        /// m_fragments and m_tags are parallel lists: entry i of each belongs to page i.
        /// </summary>
        IList<Android.Support.V4.App.Fragment> m_fragments;
        LinearLayout m_buttonContainer;
        NonScrollableViewPager m_pager;
        SellazaViewPagerAdapter m_pagerAdapter;

        AddComponentManualAddFragment m_manualAddFragment;
        AddComponentSearchingForReceiversFragment m_autosearchFragment;
        LoadingFragment m_loadingFragment;

        IList<string> m_tags;

        protected override void ConditionalOnCreate(Bundle savedInstanceState)
        {
            base.ConditionalOnCreate(savedInstanceState);

            // Saved state wins over the launching intent; with neither, initialZoneId stays
            // Guid.Empty.
            if (savedInstanceState != null)
            {
                initialZoneId = savedInstanceState.GetGuid("initialZoneId");
            }
            else if (Intent != null)
            {
                initialZoneId = Intent.GetGuidExtra("initialZoneId");
            }

            // Setup content view
            SerialNumbers = new JavaList<string>();
            DataSetObserver = new SerialNumberDataSetObserver(this);
            SetContentView(Resource.Layout.activity_add_new_component);

            // Setup action bar
            SetActionBarTitle(Resource.String.label_activity_component_add);
            AddHomeAction();

            // Setup bottom buttons
            m_continueButton = FindViewById<Button>(Resource.Id.btn_next);
            m_continueButton.Click += continueBtn_Click;

            m_cancelButton = FindViewById<Button>(Resource.Id.btn_cancel);
            m_cancelButton.Click += cancelBtn_Click;

            m_buttonContainer = FindViewById<LinearLayout>(Resource.Id.footer_buttons);

            // Setup NonScrollableViewPager
            m_pager = FindViewById<NonScrollableViewPager>(Resource.Id.pager);

            // Page order is start 0, manual entry 1, search 2, loading 3, matching m_tags. The
            // inline assignments keep direct references that are later used for the
            // OnBecomingActive and OnBecomingInactive calls.
            m_fragments = new List<Android.Support.V4.App.Fragment>(4)
            {
                AddComponentStartFragment.NewInstance(),
                (m_manualAddFragment = AddComponentManualAddFragment.NewInstance()),
                (m_autosearchFragment = AddComponentSearchingForReceiversFragment.NewInstance()),
                (m_loadingFragment = new LoadingFragment())
            };

            m_tags = new List<string>(4)
            {
                tag_start,
                tag_manual_add,
                tag_searching,
                frag_loading
            };

            m_pagerAdapter = new SellazaViewPagerAdapter(SupportFragmentManager, m_fragments, m_tags);

            m_pager.Adapter = m_pagerAdapter;

            // The footer buttons are hidden on the start and loading pages and shown on the two
            // entry pages. For example, selecting page 3 makes them invisible and selecting page 1
            // makes them visible; Invisible keeps their layout space.
            m_pager.PageSelected += (o, e) =>
            {
                if (m_pager.CurrentItem == m_tags.IndexOf(tag_start) || m_pager.CurrentItem == m_tags.IndexOf(frag_loading))
                {
                    m_buttonContainer.Visibility = ViewStates.Invisible;
                }
                else
                {
                    m_buttonContainer.Visibility = ViewStates.Visible;
                }
            };

            Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));
        }

        public override void OnBackPressed()
        {
            // From any page after the start page, Back deactivates the page being left and returns
            // to page 0; leaving the loading page only drops the hub wait.
            if (m_pager.CurrentItem > 0)
            {
                // A search still waiting for the hub does not start once its page is left.
                stopWaitingForHub();
                if (m_pager.CurrentItem == m_tags.IndexOf(tag_manual_add))
                {
                    m_manualAddFragment.OnBecomingInactive();
                }
                else if (m_pager.CurrentItem == m_tags.IndexOf(tag_searching))
                {
                    m_autosearchFragment.OnBecomingInactive();
                }

                m_pager.SetCurrentItem(m_tags.IndexOf(tag_start), true);
            }
            else if (SerialNumbers.Count > 0)
            {
                // On the start page, a non-empty list asks before discarding; an empty list leaves
                // through the default back handling.
                showCancelDialog();
            }
            else
            {
                base.OnBackPressed();
            }

            // Runs after every branch, so the Continue button matches the list count again.
            OnSerialNumberAddedOrRemoved();
        }

        void showCancelDialog()
        {
            var ft = SupportFragmentManager.BeginTransaction();
            // A dialog already registered under the tag is reused, so repeated taps do not create
            // a second instance.
            var dialog = (SellazaAlertDialogFragment)SupportFragmentManager.FindFragmentByTag(tag_cancel_dialog) ?? SellazaAlertDialogFragment.NewInstance(Resource.String.add_comp_cancel_title, Resource.String.add_comp_cancel_message, Resource.String.dialog_button_yes, 0, Resource.String.dialog_button_no);
            dialog.Show(ft, tag_cancel_dialog);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // ConfigureComponentsFragmentActivity sets Result.Ok both after saving its last
            // component and from its own cancel dialog, so either way this screen closes too.
            // Other results go to the base class.
            if(requestCode == requestCodeConfigure && resultCode == Result.Ok)
            {
                Finish();
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        public override void Finish()
        {
            // The active page's work is stopped before closing, so a search or manual entry does
            // not keep running after finish, and a search still waiting for the hub never starts.
            stopWaitingForHub();
            if (m_pager.CurrentItem == m_tags.IndexOf(tag_manual_add))
            {
                m_manualAddFragment.OnBecomingInactive();
            }
            else if (m_pager.CurrentItem == m_tags.IndexOf(tag_searching))
            {
                m_autosearchFragment.OnBecomingInactive();
            }

            // The collected serial numbers are dropped on every finish, whether it comes from
            // cancel, an Ok result or startMain.
            SerialNumbers.Clear();
            base.Finish();
        }

        public void OnSerialNumberAddedOrRemoved()
        {
            // Called from the observer on every change or invalidation, and after each Back press.
            m_continueButton.Enabled = SerialNumbers.Count > 0;
        }

        void startMain()
        {
            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
            Finish();
        }

        void cancelBtn_Click(object sender, EventArgs e)
        {
            showCancelDialog();
        }


        void continueBtn_Click(object sender, EventArgs e)
        {
            // The page index maps to its tag through m_tags. Only the manual and search pages act;
            // on the start and loading pages, where the footer is hidden, nothing is done.
            var currentTag = m_tags[m_pager.CurrentItem];
            if (currentTag == tag_manual_add)
            {
                var manualAddFragment = (AddComponentManualAddFragment)m_pagerAdapter.GetItem(m_pager.CurrentItem);
                // Manual entry continues only once the fragment reports IsDone; otherwise the tap
                // is ignored.
                if (manualAddFragment != null && manualAddFragment.IsDone())
                {
                    manualAddFragment.OnBecomingInactive();
                    openConfigureActivity();
                }
            }
            else if (currentTag == tag_searching)
            {
                // The search page continues without a completion check, and the search is
                // deactivated first.
                var autosearchFragment = (AddComponentSearchingForReceiversFragment)m_pagerAdapter.GetItem(m_pager.CurrentItem);
                autosearchFragment.OnBecomingInactive();
                openConfigureActivity();
            }
        }

        void openConfigureActivity()
        {
            // With no serial numbers, the flow goes to MainActivity and closes. Otherwise the list
            // and zone id are sent under "snrs" and "initialZoneId", the keys
            // ConfigureComponentsFragmentActivity reads.
            if (SerialNumbers.Count == 0)
            {
                startMain();
            }
            else
            {
                var intent = new Intent(this, typeof(ConfigureComponentsFragmentActivity));
                intent.PutStringArrayListExtra("snrs", SerialNumbers);
                intent.PutExtra("initialZoneId", initialZoneId);
                StartActivityForResult(intent, requestCodeConfigure);
            }

        }

        public void OnAutoSearchChosen()
        {
            // Both handlers are attached before the state check, so an event raised right after
            // the check still starts the search. Whichever event fires first removes both
            // handlers, so the search starts once.
            var hub = App.Instance.Core.Hub;
            
            // Wait for network and session setup to finish before performing netscans
            hub.OnNetworkActivityStopped += startAutosearch;
            hub.OnSessionInitFinished += startAutosearch;

            // A hub with network activity, or one that is not connected, makes the search wait for
            // one of the two events.
            if (hub.IsNetworkActivity || !hub.IsConnected)
            {
                // Show loading spinner where user can cancel hub communication
                var pos = m_tags.IndexOf(frag_loading);
                m_pager.SetCurrentItem(pos, true);
            }
            else
            {
                // We didn't have to wait
                startAutosearch(null, null);
            }
        }

        /// <summary>
        /// Used on back, on finish and at search start. Removing both handlers means the event that
        /// did not fire cannot start a second search later.
        /// </summary>
        void stopWaitingForHub()
        {
            App.Instance.Core.Hub.OnNetworkActivityStopped -= startAutosearch;
            App.Instance.Core.Hub.OnSessionInitFinished -= startAutosearch;
        }

        void startAutosearch(object sender, EventArgs e)
        {
            // Unsubscribing first keeps the other hub event from calling this method again.
            stopWaitingForHub();

            // The pager and the fragment are touched on the UI thread because this method can run
            // from a hub event callback.
            RunOnUiThread(() =>
            {
                var pos = m_tags.IndexOf(tag_searching);
                m_pager.SetCurrentItem(pos, true);
                m_autosearchFragment.OnBecomingActive();
            });
            
        }

        public void OnManualAddChosen()
        {
            var pos = m_tags.IndexOf(tag_manual_add);

            // The fragment is activated before the page switch; leaving the page through Back,
            // Continue or Finish calls OnBecomingInactive.
            m_manualAddFragment.OnBecomingActive();
            m_pager.SetCurrentItem(pos, true);
        }

        /// <summary>
        /// Forwards list change notifications to the activity, so the Continue button follows the
        /// serial number count.
        /// </summary>
        public class SerialNumberDataSetObserver : Android.Database.DataSetObserver
        {
            readonly AddComponentActivity activity;

            public SerialNumberDataSetObserver(AddComponentActivity activity)
            {
                this.activity = activity;
            }

            public override void OnChanged()
            {
                base.OnChanged();
                activity.OnSerialNumberAddedOrRemoved();
            }

            public override void OnInvalidated()
            {
                base.OnInvalidated();
                activity.OnSerialNumberAddedOrRemoved();
            }
        }

        #region Dialog click handlers

        public override void OnPositiveClick(SellazaAlertDialogFragment sender, string tag)
        {
            // Only the cancel dialog is handled here; dialogs under other tags go to the base
            // handlers.
            if (tag != tag_cancel_dialog)
            {
                base.OnPositiveClick(sender, tag);
                return;
            }

            // Yes on the cancel dialog closes the screen, which stops the active page and drops
            // the collected numbers.
            Finish();
        }

        public override void OnNeutralClick(SellazaAlertDialogFragment sender, string tag)
        {
            // Neutral on the cancel dialog leaves the flow where it was.
            if (tag != tag_cancel_dialog)
            {
                base.OnNeutralClick(sender, tag);
                return;
            }

        }

        public override void OnNegativeClick(SellazaAlertDialogFragment sender, string tag)
        {
            // No on the cancel dialog leaves the flow where it was.
            if (tag != tag_cancel_dialog)
            {
                base.OnNegativeClick(sender, tag);
                return;
            }

        }
        #endregion
    }
}

/*
 * Configures each component named in a received serial number list, with one pager page per
 * component followed by a final save page. The list comes from saved state or from the launching
 * intent under "snrs"; without either, the app returns to the main activity. Next validates the
 * current component page through TrySave, may show an extra info dialog, and then jumps to the
 * save page. Selecting the save page saves the component at m_currentComponentIndex, then moves on
 * to the next component's page or finishes with Result.Ok. A zone adapter built from the current
 * zone store is kept in step with store events while the activity is resumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using System.Threading.Tasks;
using Sellaza.AndroidUI.Fragments;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Sellaza.AndroidUI.Adapters;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using Sellaza.AndroidUI.Fragments.ConfigureComponents;
using Sellaza.AndroidUI.Widgets;
using static Android.Support.V4.View.ViewPager;

namespace Sellaza.AndroidUI.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ConfigureComponentsFragmentActivity : SellazaFragmentActivity, IConfigureComponentActivity
    {

        const string TAG = "SellazaEnergy.ConfigureComponents";

        /// <summary>
        /// Each item page is tagged with this prefix plus its index. The save page's tag is how
        /// PageSelected recognises it, through the adapter's page title.
        /// </summary>
        const string tag_frag_prefix = "tag_frag_prefix";
        const string tag_save_units = "tag_save_units";
        const string tag_cancel_dialog = "tag_cancel_dialog";

        Guid initialZoneId = Guid.Empty;

        /// <summary>
        /// Holds one component per received serial number, in the same order, so component i
        /// belongs to page i.
        /// </summary>
        JavaList<Common.IComponent> components;
        /// <summary>
        /// Zone list adapter exposed through this property. Its data is replaced whenever the zone
        /// store reports a change while the activity is resumed.
        /// </summary>
        public SellazaArrayAdapter<Common.IZone> Adapter { get; private set; }

        NonScrollableViewPager m_pager;
        SellazaViewPagerAdapter m_pagerAdapter;
        /// <summary>
        /// Index of the component now being configured. It equals that component's page index and
        /// advances only after a successful save.
        /// </summary>
        int m_currentComponentIndex;

        protected override void ConditionalOnCreate(Bundle savedInstanceState)
        {
            base.ConditionalOnCreate(savedInstanceState);
            components = new JavaList<Common.IComponent>();

            IList<string> serialNumberStrings;

            // Restore started activity
            if (savedInstanceState != null)
            {
                serialNumberStrings = savedInstanceState.GetStringArrayList("snrs");
                initialZoneId = savedInstanceState.GetGuid("initialZoneId");
            }
            else if (Intent != null)
            {
                serialNumberStrings = Intent.GetStringArrayListExtra("snrs");
                initialZoneId = Intent.GetGuidExtra("initialZoneId");
            }

            // No arguments supplied
            else
            {
                Android.Util.Log.Info(TAG, "A list of serial numbers ('snrs') has to be provided");
                StartMainActivity();
                return;
            }

            // Serial numbers are not deduplicated: each entry gets its own component and its own
            // page.
            foreach (string snr in serialNumberStrings)
                components.Add(Common.CommandFactory.Component.Create(snr));


            Adapter = new SellazaArrayAdapter<Common.IZone>(this, Android.Resource.Layout.SimpleListItem1, BusinessLogic.Globals.CurrentZoneLogic.ItemStore.Items);

            SetContentView(Resource.Layout.configure_components_activity);

            SetActionBarTitle(Resource.String.label_activity_configure);
            Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));



            FindViewById<Button>(Resource.Id.btn_cancel).Click += cancelBtn_Click;
            FindViewById<Button>(Resource.Id.btn_next).Click += saveBtn_Click;

            m_pager = FindViewById<NonScrollableViewPager>(Resource.Id.pager);

            m_pager.PageSelected += m_pager_PageSelected;

            m_currentComponentIndex = 0;

            // With an initial zone id, every item page starts on the adapter position of the first
            // zone in the store with that id; otherwise position 0 is used. For example, if that
            // zone is third in the list, 2 is passed to each item fragment.
            var initiallySelectedZonePosition = initialZoneId != Guid.Empty ? Adapter.GetPosition(BusinessLogic.Globals.CurrentZoneLogic.ItemStore.GetItems(z => z.Id == initialZoneId)
                                                                          .FirstOrDefault()) : 0;


            // The pages are the component pages plus one save page. Three serial numbers give
            // pages 0 to 2, tagged tag_frag_prefix0 to tag_frag_prefix2, and page 3, tagged
            // tag_save_units.
            var fragments = new List<Android.Support.V4.App.Fragment>(components.Count);
            var fragmentTags = new List<string>(components.Count);

            for (var i = 0; i < components.Count; i++)
            {

                // Each item fragment gets its own index, the component count and the starting zone
                // position.
                var itemFragment = ConfigureComponentsItemFragment.NewInstance(i, components.Count, initiallySelectedZonePosition);
                var tag = tag_frag_prefix + i;
                fragments.Add(itemFragment);
                fragmentTags.Add(tag);
            }

            fragments.Add(SaveUnitsFragment.NewInstance());
            fragmentTags.Add(tag_save_units);

            m_pagerAdapter = new SellazaViewPagerAdapter(SupportFragmentManager, fragments, fragmentTags);

            m_pager.Adapter = m_pagerAdapter;

            Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));
        }

        protected override void ConditionalOnResume()
        {
            base.ConditionalOnResume();
            // Subscriptions added here are removed in OnPause, so the adapter is refreshed only
            // while the activity is in front.
            BusinessLogic.Globals.CurrentZoneLogic.ItemStore.ItemsAdded += ZoneLogic_ItemEventHandler;
            BusinessLogic.Globals.CurrentZoneLogic.ItemStore.ItemsPopulated += ZoneLogic_ItemEventHandler;
            BusinessLogic.Globals.CurrentZoneLogic.ItemStore.ItemsRemoved += ZoneLogic_ItemEventHandler;
            BusinessLogic.Globals.CurrentZoneLogic.ItemStore.ItemUpdated += ZoneLogic_ItemEventHandler;
        }

        protected override void OnPause()
        {
            base.OnPause();
            BusinessLogic.Globals.CurrentZoneLogic.ItemStore.ItemsAdded -= ZoneLogic_ItemEventHandler;
            BusinessLogic.Globals.CurrentZoneLogic.ItemStore.ItemsPopulated -= ZoneLogic_ItemEventHandler;
            BusinessLogic.Globals.CurrentZoneLogic.ItemStore.ItemsRemoved -= ZoneLogic_ItemEventHandler;
            BusinessLogic.Globals.CurrentZoneLogic.ItemStore.ItemUpdated -= ZoneLogic_ItemEventHandler;
        }

        void ZoneLogic_ItemEventHandler(object sender, Common.DataStoreEventArgs<Common.IZone> e)
        {
            // Any add, populate, remove or update event reloads the full item list rather than
            // applying the single change.
            Adapter.SetData(BusinessLogic.Globals.CurrentZoneLogic.ItemStore.Items);
        }


        /// <summary>
        /// Selecting the save page is what triggers a save. With two components: Next on page 0
        /// jumps to page 2, component 0 is saved, the index becomes 1 and page 1 is shown. Next
        /// there jumps to page 2 again and component 1 is saved; since 1 equals Count-1, the
        /// activity finishes with Ok.
        /// </summary>
        async void m_pager_PageSelected(object sender, PageSelectedEventArgs e)
        {
            Android.Util.Log.Info(TAG, "m_pager_PageSelected: position==" + e.Position);
            var buttons = FindViewById<LinearLayout>(Resource.Id.footer_buttons);
            if (m_pagerAdapter.GetTitle(e.Position) == tag_save_units)
            {
                // The footer is hidden while the save page is showing.
                buttons.Visibility = ViewStates.Invisible;
                // Page indices 0..Count-1 map one-to-one to components, so the current component
                // index doubles as the page to return to.
                // A failed save goes back to the component's page, where Next saves it again.
                if (!await saveComponent(m_currentComponentIndex))
                {
                    m_pager.SetCurrentItem(m_currentComponentIndex, true);
                    return;
                }
                // If this was the last one finish activity
                if (m_currentComponentIndex == components.Count - 1)
                {
                    // Ok is the result AddComponentActivity waits for before closing itself as
                    // well.
                    SetResult(Result.Ok);
                    Finish();
                    return;
                }
                else
                {
                    m_currentComponentIndex++;
                    m_pager.SetCurrentItem(m_currentComponentIndex, true);
                }

            }
            else
                buttons.Visibility = ViewStates.Visible;
        }


        /// <summary>
        /// Saves through the fragment on the save page, found by its tag. Any exception is logged,
        /// shown as a short toast and turned into false, so callers see only success or failure.
        /// </summary>
        async Task<bool> saveComponent(int componentIndex)
        {
            try
            {
                var frag = (SaveUnitsFragment)m_pagerAdapter.GetFragmentByTag(tag_save_units);
                Android.Util.Log.Info(TAG, "Awaiting frag.SaveComponents " + componentIndex);
                // A failed save is shown and reported to the page flow, which does not go on.
                await frag.SaveComponent(components[componentIndex]);
                Android.Util.Log.Info(TAG, "frag.SaveComponents done. Setting result ok and finishing " + componentIndex);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Toast.MakeText(this, Resource.String.ErrorSaveData, ToastLength.Short).Show();
                return false;
            }
        }

        public override void OnBackPressed()
        {
            // The index moves back with the page, so after Back from page 1 to page 0 the next
            // save targets component 0.
            m_currentComponentIndex--;

            // On the first page, the default back handling leaves the activity.
            if (m_pager.CurrentItem == 0)
            {
                base.OnBackPressed();
            }

            else
                m_pager.SetCurrentItem(m_pager.CurrentItem - 1, true);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Stores the serial numbers and zone id under the keys ConditionalOnCreate reads back,
            // so recreation rebuilds the same pages.
            outState.PutStringArrayList("snrs", components.Select(c => c.Snr).ToList());
            outState.PutGuid("initialZoneId", initialZoneId);
        }

        void cancelBtn_Click(object sender, EventArgs args)
        {
            var ft = SupportFragmentManager.BeginTransaction();
            // A cancel dialog already registered under the tag is reused instead of a second one
            // being created.
            var dialog = (SellazaAlertDialogFragment)SupportFragmentManager.FindFragmentByTag(tag_cancel_dialog) ?? SellazaAlertDialogFragment.NewInstance(Resource.String.add_comp_cancel_title, Resource.String.add_comp_cancel_message, Resource.String.dialog_button_yes, 0, Resource.String.dialog_button_no);
            dialog.Show(ft, tag_cancel_dialog);
        }


        async void saveBtn_Click(object sender, EventArgs e)
        {
            // The as cast yields null on the save page, where validation is skipped.
            var frag = m_pagerAdapter.GetItem(m_pager.CurrentItem) as ConfigureComponentsItemFragment;
            if (frag != null)
            {
                var ft = SupportFragmentManager.BeginTransaction();
                // Only Ok goes on. Naming errors show a notice, while read-only, offline or any
                // other result stops silently on the same page.
                switch (frag.TrySave())
                {
                    case Common.Enums.SaveComponentResult.Ok:
                        break;
                    case Common.Enums.SaveComponentResult.OutsideChangableRange:
                        // A notice already registered under this tag is shown again rather than a
                        // new one being created; both naming errors use the same tag.
                        var dialog = (SellazaAlertDialogFragment)SupportFragmentManager.FindFragmentByTag("frag_readonly_notice")
                                                             ?? SellazaAlertDialogFragment.NewInstance(0, Resource.String.component_naming_error, Resource.String.ok_button);

                        dialog.Show(ft, "frag_readonly_notice");
                        return;
                    case Common.Enums.SaveComponentResult.TooLong:
                        var tooLongDialog = (SellazaAlertDialogFragment)SupportFragmentManager.FindFragmentByTag("frag_readonly_notice")
                                                             ?? SellazaAlertDialogFragment.NewInstance(0, Resource.String.component_naming_too_long, Resource.String.ok_button);

                        tooLongDialog.Show(ft, "frag_readonly_notice");
                        return;
                    case Common.Enums.SaveComponentResult.DeviceReadOnly:
                    case Common.Enums.SaveComponentResult.DeviceOffline:
                    default:
                        return;
                }
            }

            Android.Util.Log.Info(TAG, "saveBtn_Click");
            // The page index equals the component index, so this checks the component of the page
            // being left.
            await Util.ShowComponentExtraInfoDialogIfNeeded(this, components[m_pager.CurrentItem]);
            // The last page is the save page, and selecting it starts the save in
            // m_pager_PageSelected.
            m_pager.SetCurrentItem(m_pagerAdapter.Count - 1, true);
        }

        void cancel()
        {
            // Cancel also reports Ok, so AddComponentActivity closes along with this one.
            SetResult(Result.Ok);
            this.Finish();
        }

        #region public methods

        /// <summary>
        /// Positions are page indices, matching the order of the components list.
        /// </summary>
        public Common.IComponent GetComponent(int position)
        {
            return components[position];
        }

        public void SelectZoneAtPosition(int pos)
        {
            // Requires a component page to be current, because the save page is not a
            // ConfigureComponentsItemFragment.
            var frag = (ConfigureComponentsItemFragment)m_pagerAdapter.GetItem(m_pager.CurrentItem);
            frag.SelectZoneAtPosition(pos);

        }

        #endregion

        #region Dialog click handlers
        public override void OnPositiveClick(SellazaAlertDialogFragment sender, string tag)
        {
            // Only the cancel dialog is handled here; other tags go to the base handlers.
            if (tag != tag_cancel_dialog)
            {
                base.OnPositiveClick(sender, tag);
                return;
            }

            // Yes closes the activity with Ok, and components not yet saved are dropped.
            cancel();
        }

        public override void OnNeutralClick(SellazaAlertDialogFragment sender, string tag)
        {
            // Neutral on the cancel dialog leaves the page as it was.
            if (tag != tag_cancel_dialog)
            {
                base.OnNeutralClick(sender, tag);
                return;
            }

        }

        public override void OnNegativeClick(SellazaAlertDialogFragment sender, string tag)
        {
            // No on the cancel dialog leaves the page as it was.
            if (tag != tag_cancel_dialog)
            {
                base.OnNegativeClick(sender, tag);
                return;
            }

        }
        #endregion
    }
}

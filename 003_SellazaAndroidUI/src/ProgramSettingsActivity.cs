/*
 * Lets the user view and edit week programs, one at a time, with the program picked from a list in
 * the action bar. Creation reads the program id from the intent. Once the framework is ready, the
 * stored programs are loaded sorted by name into the list adapter. Picking an entry saves the
 * outgoing editor's changes, swaps in a new editor fragment and reports the picked id as the
 * activity result. The editor fragment is taken over in OnAttachFragment and shared by saving,
 * renaming, back handling and the selection action mode, which the fragment starts through
 * BeginSelecting. Changes are also saved on every pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Fragments;
using SharedUtils;
using static SharedUtils.Shared;
using Sellaza.AndroidUI.Interfaces;
using static BusinessLogic.Globals;
using ActionBar = Android.Support.V7.App.ActionBar;
using ActionMode = Android.Support.V7.View.ActionMode;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace Sellaza.AndroidUI
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class ProgramSettingsActivity : SellazaFragmentActivity, ActionBar.IOnNavigationListener, INameChangeDialogHandler, IProgramSettingsActivity, INewProfileCreator
    {
        #region Member variables

        private const string TAG = "SellazaEnergy.ProgramSettings";
        /// <summary>
        /// Tag of the read-only notice dialog, so a notice already held by the fragment manager is
        /// shown again instead of a second one being created.
        /// </summary>
        private const string frag_tag_readonly_notice = "frag_readonly_notice";

        /// <summary>
        /// Id of the program in the editor; Guid.Empty means creation returned early, which OnPause
        /// checks before saving.
        /// </summary>
        private Guid m_currentProgramId;
        /// <summary>
        /// Set only in OnAttachFragment, not where the fragment is created, so it points to the old
        /// editor until a new one attaches.
        /// </summary>
        private ProgramEditorFragment m_programEditorFragment;
        /// <summary>
        /// Sorted by name once in OnFrameworkReady; the adapter is built on this list.
        /// </summary>
        private IList<IWeekProfile> m_weekProfiles;
        /// <summary>
        /// Adapter positions match the action bar list items; GetWeekProfile and
        /// OnNavigationItemSelected read profiles by position.
        /// </summary>
        private SellazaArrayAdapter<IWeekProfile> navigationSpinnerAdapter;
        /// <summary>
        /// Non-null only while the selection action mode is open; OnSelectionChanged uses it to
        /// decide whether the title can be updated.
        /// </summary>
        private ActionMode currentActionMode;
        private ActionMode.ICallback selectionActionModeCallback;
        /// <summary>
        /// Title view inside the action mode's custom view, replaced each time the action mode is
        /// created.
        /// </summary>
        private TextView titleView;
        private Guid zoneId;

        #endregion

        #region Activity creation

        protected override void ConditionalOnCreate(Bundle savedInstanceState)
        {
            base.ConditionalOnCreate(savedInstanceState);

            // Without a program id there is nothing to edit, so the main activity is started and
            // the rest of setup is skipped.
            m_currentProgramId = Intent.GetGuidExtra("weekProfileId");
            if (m_currentProgramId == Guid.Empty)
            {
                StartMainActivity(false);
                return;
            }

            zoneId = Intent.GetGuidExtra("zoneId");

            MenuId = Resource.Menu.customprogramslist;
            // Inflating the layout can run out of Java memory; the views under the content root
            // are then removed and a collection forced before one retry, and a second failure is
            // not caught.
            try
            {
                SetContentView(Resource.Layout.programsettingslayout);
            }
            catch (Java.Lang.OutOfMemoryError)
            {
                Log.Info(TAG, "Ran out of memory. Forcing GC collect.");
                ((ViewGroup)FindViewById(Android.Resource.Id.Content).RootView).RemoveAllViews();
                System.GC.Collect();
                SetContentView(Resource.Layout.programsettingslayout);
            }

            // Built once here and reused every time selection mode starts.
            createSelectionActionModeCallback();

            Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));
        }

        #endregion

        protected override void ConditionalOnResume()
        {
            base.ConditionalOnResume();
        }

        /// <summary>
        /// Saving happens on every pause, so changes are written however the screen is left: back,
        /// home button, help page or another app. An empty id means creation stopped early, and
        /// no editor means the program list was not loaded; then there is no editor to save.
        /// </summary>
        protected override void OnPause()
        {
            if (m_currentProgramId != Guid.Empty && m_programEditorFragment != null)
            {
                save();
            }

            base.OnPause();
        }

        /// <summary>
        /// Handles a pick in the action bar list: the outgoing editor's pending changes are
        /// written, the editor is disposed, and a new editor for the picked program replaces it in
        /// fragment_place.
        /// </summary>
        public bool OnNavigationItemSelected(int itemPosition, long itemId)
        {
            if (m_programEditorFragment != null)
            {
                // The profile is written only when SaveChanges returns true; otherwise the editor
                // is just disposed.
                if (m_programEditorFragment.SaveChanges())
                {
                    // A profile with an empty id is not written; an exception is thrown instead.
                    if (m_programEditorFragment.WeekProfile.Id == Guid.Empty)
                    {
                        throw new InvalidOperationException("Trying to save changes to a week profile with Id < 0");
                    }

                    saveProfile();
                }
                m_programEditorFragment.Dispose();
            }
            // The adapter position gives the new id, e.g. position 1 in [A, B] selects B.
            m_currentProgramId = navigationSpinnerAdapter[itemPosition].Id;
            var programEditorFragment = ProgramEditorFragment.NewInstance(m_currentProgramId);
            var fragmentTransaction = SupportFragmentManager.BeginTransaction();
            fragmentTransaction.SetTransition(FragmentTransaction.TransitFragmentOpen);
            fragmentTransaction.Replace(Resource.Id.fragment_place, programEditorFragment);
            // Commit is asynchronous, so the new fragment attaches later and reaches
            // m_programEditorFragment through OnAttachFragment.
            fragmentTransaction.Commit();
            // Each pick replaces the previous result, so the caller receives the id of the last
            // program shown.
            Intent returnIntent = new Intent();

            returnIntent.PutExtra("selectedProfileId", m_currentProgramId);
            SetResult(Result.Ok, returnIntent);
            return true;
        }
       
        /// <summary>
        /// Programs are loaded here rather than at creation. An empty store or a missing requested
        /// program shows an error and closes the screen.
        /// </summary>
        protected override void OnFrameworkReady()
        {
            base.OnFrameworkReady();

            // Sorting means the requested program's position must be looked up: stored [B, A] with
            // B requested becomes [A, B] and index 1.
            m_weekProfiles = CurrentWeekProfileLogic.ItemStore.Items.OrderBy(wp => wp.Name).ToList();
            var selectedWeekProfile = m_weekProfiles.FirstOrDefault(wp => wp.Id == m_currentProgramId);

            if (m_weekProfiles.Count == 0 || selectedWeekProfile == null)
            {
                Toast.MakeText(this, Resource.String.ErrorLoadingData, ToastLength.Short).Show();
                Finish();
                return;
            }

            AddHomeAction(onHomeBtnClick);

            // The title is blanked; the list navigation takes its place.
            SupportActionBar.Title = "";
            SupportActionBar.NavigationMode = ActionBar.NavigationModeList;

            navigationSpinnerAdapter = new SellazaArrayAdapter<IWeekProfile>(this, Android.Resource.Layout.SimpleSpinnerItem, m_weekProfiles);

            navigationSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            SupportActionBar.SetListNavigationCallbacks(navigationSpinnerAdapter, this);
            SupportActionBar.SetSelectedNavigationItem(m_weekProfiles.IndexOf(selectedWeekProfile));
        }

        /// <summary>
        /// Only editor fragments are kept; other attached fragments, such as dialogs, leave the
        /// field unchanged.
        /// </summary>
        public override void OnAttachFragment(Fragment p0)
        {
            base.OnAttachFragment(p0);
            var programEditorFragment = p0 as ProgramEditorFragment;
            if (programEditorFragment != null)
            {
                m_programEditorFragment = programEditorFragment;
            }
        }

        /// <summary>
        /// Back while items are selected cancels the selection instead of leaving the screen.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_programEditorFragment.IsSelecting)
            {
                m_programEditorFragment.EndSelecting(cancelled: true);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Both the new-program and rename dialogs are shown under the tag "dialog_fragment".
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem p0)
        {
            FragmentTransaction transaction;
            switch (p0.ItemId)
            {
                case Resource.Id.menu_custom_save_as_new_program:
                    transaction = SupportFragmentManager.BeginTransaction();
                    var newProfileDialogFragment = NewProfileDialogFragment.NewInstance();
                    newProfileDialogFragment.Show(transaction, "dialog_fragment");
                    return true;
                case Resource.Id.menu_cusrom_save_as_name:
                    // Read-only programs cannot be renamed; the notice is shown instead.
                    if (m_programEditorFragment.IsReadOnly)
                    {
                        ShowIsReadOnlyNotice();
                    }
                    else
                    {
                        transaction = SupportFragmentManager.BeginTransaction();
                        string weekProfileName;
                        // With an empty id the name comes from the editor; otherwise the stored
                        // profile is looked up, and if it is gone an error is shown and no dialog
                        // opens.
                        if (m_currentProgramId == Guid.Empty)
                        {
                            weekProfileName = m_programEditorFragment.WeekProfile.Name;
                        }
                        else
                        {
                            var weekProfile = CurrentWeekProfileLogic.ItemStore.Items.FirstOrDefault(wp => wp.Id == m_currentProgramId);
                            if (weekProfile == null)
                            {
                                Toast.MakeText(this, Resource.String.ErrorUpdateSingleData, ToastLength.Short).Show();
                                return true;
                            }
                            weekProfileName = weekProfile.Name;
                        }
                        var renameProgramFragment = ChangeNameDialogFragment.NewInstance(Resource.String.renameProfile, Resource.String.NameProfile, weekProfileName);
                        renameProgramFragment.Show(transaction, "dialog_fragment");
                    }
                    return true;
                case Resource.Id.menu_help:
                    var helpIntent = new Intent(this, typeof(HelpActivity));
                    helpIntent.PutExtra("url", UserGuideUrls.WeekProgram);
                    StartActivity(helpIntent);
                    return true;
            }

            return base.OnOptionsItemSelected(p0);
        }

        /// <summary>
        /// Builds the callback for selection mode: create shows a custom title with the selected
        /// count and inflates the delete menu, prepare reports no menu change, clicked handles
        /// delete, and destroy ends selection on the editor.
        /// </summary>
        private void createSelectionActionModeCallback()
        {
            // This flag is shared by all uses of the callback. It starts as "cancelled" and flips
            // only when delete is pressed, so closing the action mode any other way ends selection
            // as a cancel. It is reset to true when a selection ends.
            bool actionModeCancelled = true;

            selectionActionModeCallback = new ActionModeCallback
            (
                create: (actionMode, menu) =>
                {
                    View multiSelectionView = LayoutInflater.Inflate(Resource.Layout.program_multiselction_title_layout, null);
                    titleView = multiSelectionView.FindViewById<TextView>(Resource.Id.title);
                    Util.ChangeFonts(multiSelectionView);
                    actionMode.CustomView = multiSelectionView;
                    // The resource string is formatted with the editor's SelectedChildrenCount,
                    // e.g. 3.
                    titleView.Text = string.Format(Resources.GetString(Resource.String.NumberOfItemsSelected), m_programEditorFragment.SelectedChildrenCount);
                    this.MenuInflater.Inflate(Resource.Menu.menu_month_action_mode, menu);
                    return true;
                },
                prepare: (a, c) => false,
                clicked: (actionMode, menuItem) =>
                {
                    // Delete marks the mode as not cancelled before finishing it, so destroy ends
                    // selection as a confirmed delete; other items are left unhandled.
                    if (menuItem.ItemId == Resource.Id.menu_delete_selects)
                    {
                        actionModeCancelled = false;
                        actionMode.Finish();
                        return true;
                    }
                    return false;
                },
                destroy: a =>
                {
                    m_programEditorFragment.EndSelecting(actionModeCancelled);
                    actionModeCancelled = true;
                    // Cleared so OnSelectionChanged stops updating the closed mode's title.
                    currentActionMode = null;
                }
            );
        }

        /// <summary>
        /// Merges added profiles into the list. An existing entry with the same name takes the
        /// added profile's id, and any entry with that id prevents a duplicate. Example: "Night"
        /// listed with id X and "Night" added with id Y leaves one "Night" with id Y; an added
        /// "Day" with a new id is appended.
        /// </summary>
        private void ItemStore_ItemsAdded(object sender, DataStoreEventArgs<IWeekProfile> e)
        {
            foreach (var weekProfile in e.Items)
            {
                bool add = true;
                for (int i = 0; i < navigationSpinnerAdapter.Count; i++)
                {
                    IWeekProfile item = navigationSpinnerAdapter.GetItem(i);
                    if (item.Name == weekProfile.Name)
                    {
                        item.Id = weekProfile.Id;
                    }

                    if (item.Id == weekProfile.Id)
                    {
                        add = false;
                        break;
                    }
                }

                if (add)
                    navigationSpinnerAdapter.Add(weekProfile);
            }
            // The list view is refreshed on the UI thread.
            RunOnUiThread(() =>
            {
                navigationSpinnerAdapter.NotifyDataSetChanged();
            });
        }

        #region handlers

        /// <summary>
        /// Finishing triggers OnPause, which saves the current program.
        /// </summary>
        private void onHomeBtnClick()
        {
            Finish();
        }

        /// <summary>
        /// Writes the editor's changes when SaveChanges reports any; an empty profile id throws
        /// before anything is written.
        /// </summary>
        private async void save()
        {
            var profile = m_programEditorFragment.WeekProfile;
            if (profile != null && profile.Id == Guid.Empty)
            {
                throw new InvalidOperationException("Trying to save changes to a week profile with Id < 0");
            }

            if (!m_programEditorFragment.SaveChanges())
            {
                return;
            }

            await saveProfile();
        }

        /// <summary>
        /// Writes the editor's profile through the program logic; on failure an error toast is
        /// shown and the exception rethrown.
        /// </summary>
        private async Task saveProfile()
        {
            try
            {
                CurrentWeekProfileLogic.Save(m_programEditorFragment.WeekProfile);
            }
            catch (Exception)
            {
                Toast.MakeText(ApplicationContext, Resource.String.ErrorUpdateSingleData, ToastLength.Short).Show();
                throw;
            }
        }

        #endregion

        #region INameChangeDialogHandler implementation

        /// <summary>
        /// The editor applies the new name; the adapter is then refreshed so the list shows it.
        /// </summary>
        public void OnNameEntered(string name)
        {
            m_programEditorFragment.ChangeProfileName(name);
            navigationSpinnerAdapter.NotifyDataSetChanged();
        }

        #endregion

        #region IProgramSettingsActivity Implementation

        /// <summary>
        /// Kept so OnSelectionChanged can tell whether the mode is open.
        /// </summary>
        public void BeginSelecting()
        {
            currentActionMode = StartSupportActionMode(selectionActionModeCallback);
        }

        public void OnSelectionChanged()
        {
            if (currentActionMode != null)
            {
                titleView.Text = string.Format(Resources.GetString(Resource.String.NumberOfItemsSelected), m_programEditorFragment.SelectedChildrenCount);
            }
        }

        /// <summary>
        /// Returns the profile at the action bar's selected position.
        /// </summary>
        public IWeekProfile GetWeekProfile()
        {
            return navigationSpinnerAdapter.GetItem(SupportActionBar.SelectedNavigationIndex);
        }

        #endregion

        /// <summary>
        /// An existing notice fragment found under the tag is reused; otherwise a new one is
        /// created.
        /// </summary>
        public void ShowIsReadOnlyNotice()
        {
            var ft = base.SupportFragmentManager.BeginTransaction();
            var noticeDlg = SupportFragmentManager.FindFragmentByTag(frag_tag_readonly_notice) as SellazaAlertDialogFragment ??
                            SellazaAlertDialogFragment.NewInstance(Resource.String.ProfileIsReadOnlyNotice,
                                                                Resource.String.ProfileIsReadOnlyNoticeFurtherInfoHeader,
                                                                Resource.String.ProfileIsReadOnlyNoticeFurtherInfo,
                                                                0,
                                                                0);

            noticeDlg.Show(ft, frag_tag_readonly_notice);
        }

        /// <summary>
        /// Copies the program with id basedOnId under the new name, creates it through the program
        /// logic, appends it to the list and selects it. It is added at the end, so the list is no
        /// longer in name order. On failure an error toast is shown and the exception rethrown.
        /// </summary>
        public async void CreateNewProfile(string name, Guid basedOnId)
        {
            var weekProfile = CurrentWeekProfileLogic.ItemStore.Items.FirstOrDefault(wp => wp.Id == basedOnId);
            var copy = weekProfile.CreateCopyWithName(name);
            try
            {
                CurrentWeekProfileLogic.Create(copy);

                navigationSpinnerAdapter.Add(copy);
                var index = navigationSpinnerAdapter.GetPosition(copy);

                SupportActionBar.SetSelectedNavigationItem(index);
            }
            catch (Exception)
            {
                Toast.MakeText(this, Resource.String.ErrorUpdateSingleData, ToastLength.Short).Show();
                throw;
            }
        }
    }
}

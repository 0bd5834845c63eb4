/*
 * Edits a week profile as seven day tabs, each holding a ProgramEditor that is loaded from and
 * later read back into one day of the profile. Tab taps either switch days, open a popup on the
 * current tab, or, in selection mode, toggle target days. The popup starts selection mode;
 * EndSelecting then copies the source day onto the checked days. Tapping a time bar opens a status
 * dialog whose choice is written to that bar. SaveChanges writes every editor back into the
 * profile and reports whether the name or command structure now differs from a clone taken when
 * the fragment was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI.Interfaces;
using Plugin.CurrentActivity;
using Android.Support.V4.App;
using BusinessLogic;
using Android.Util;
using Sellaza.AndroidUI.Widgets;
using Common;

namespace Sellaza.AndroidUI.Fragments
{
    public class ProgramEditorFragment : Android.Support.V4.App.Fragment
    {
        #region Constants

        private static readonly string TAG = "SellazaEnergy.ProgramEditor";

        #endregion

        #region Fields

        /// <summary>
        /// Host activity, set in OnAttach and cleared in OnDetach; OnCreate depends on it as a
        /// fallback source for the profile, so attach must come first.
        /// </summary>
        private IProgramSettingsActivity callback;
        /// <summary>
        /// Remembers the bar tapped in editor_TimeBarClick so the dialog's StatusChosen handler
        /// knows which bar to update.
        /// </summary>
        private ProgramEditor.TimeBar clickedTimeBar;
        private TextView explanationTxt;
        private readonly Dictionary<WeekDay, int> dayViewId;
        /// <summary>
        /// Clone taken in OnCreate before any edits; SaveChanges compares against it to decide
        /// whether anything changed.
        /// </summary>
        private IWeekProfile m_originalWeekProfile;
        private IWeekProfile m_weekProfile;
        private PopupWindow popup;
        /// <summary>
        /// Tab indexes picked in selection mode; index 0 is always the source tab added by
        /// popup_Click, and the rest are copy targets.
        /// </summary>
        private List<int> selectedChildren;
        private TabHost tabHost;

        #endregion

        #region Properties

        public bool IsSelecting { get; private set; }

        /// <summary>
        /// Excludes the source entry, so a source plus Tuesday and Friday gives 3 entries and a
        /// count of 2 targets.
        /// </summary>
        public int SelectedChildrenCount => selectedChildren.Count - 1;

        public bool IsReadOnly { get; set; }

        public IWeekProfile WeekProfile => m_weekProfile;

        #endregion

        #region Constructor
        public ProgramEditorFragment()
        {
            // Maps each day to the layout id of its ProgramEditor; OnCreateView and SaveChanges
            // walk this map to reach every editor.
            dayViewId = new Dictionary<WeekDay, int>
            {
                { WeekDay.Monday, Resource.Id.profileMonday },
                { WeekDay.Tuesday, Resource.Id.profileTuesday },
                { WeekDay.Wednesday, Resource.Id.profileWednesday },
                { WeekDay.Thursday, Resource.Id.profileThursday },
                { WeekDay.Friday, Resource.Id.profileFriday },
                { WeekDay.Saturday, Resource.Id.profileSaturday },
                { WeekDay.Sunday, Resource.Id.profileSunday }
            };
        }
        #endregion

        #region Java Binding constructor
        /// <summary>
        /// Binding constructor used when the runtime wraps an existing Java object; it fills the
        /// same day map, because other constructors are not run in that case.
        /// </summary>
        public ProgramEditorFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            dayViewId = new Dictionary<WeekDay, int>
            {
                { WeekDay.Monday, Resource.Id.profileMonday },
                { WeekDay.Tuesday, Resource.Id.profileTuesday },
                { WeekDay.Wednesday, Resource.Id.profileWednesday },
                { WeekDay.Thursday, Resource.Id.profileThursday },
                { WeekDay.Friday, Resource.Id.profileFriday },
                { WeekDay.Saturday, Resource.Id.profileSaturday },
                { WeekDay.Sunday, Resource.Id.profileSunday }
            };
        }
        #endregion

        #region Life cycle events

        public static ProgramEditorFragment NewInstance(Guid programId)
        {
            var bundle = new Bundle();
            // Passing the id through Arguments lets the fragment recover it in OnCreate after
            // Android recreates it.
            bundle.PutGuid("programId", programId);
            return new ProgramEditorFragment
            {
                Arguments = bundle
            };
        }

        public override void OnAttach(Activity p0)
        {
            base.OnAttach(p0);
            callback = (IProgramSettingsActivity)p0;
        }

        public override void OnDetach()
        {
           base.OnDetach();
            callback = null;
        }

        public override void OnCreate(Bundle extras)
        {
            base.OnCreate(extras);

            Guid programId = Arguments.GetGuid("programId");
            // Looks the program up in the shared store by id and falls back to the host activity's
            // profile when no stored item matches.
            m_weekProfile = Globals.CurrentWeekProfileLogic.ItemStore.Items.FirstOrDefault(wp => wp.Id == programId)
                          ?? callback.GetWeekProfile();
            m_originalWeekProfile = (IWeekProfile)m_weekProfile.Clone();
            // Read-only state comes from the profile and later drives the hint text, editors
            // showing only time bars, and early returns in ChangeProfileName and SaveChanges.
            IsReadOnly = m_weekProfile.IsReadOnly;

            IsSelecting = false;
            selectedChildren = new List<int>();

            // The popup is built once per fragment, not per view, and its click starts selection
            // mode in popup_Click.
            View popupView = GetLayoutInflater(extras).Inflate(Resource.Layout.program_editor_select_popup, null);
            popupView.Click += popup_Click;

            Util.ChangeFonts(popupView);

            popup = new PopupWindow(popupView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            popup.OutsideTouchable = true;
            popup.SetWindowLayoutMode(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            popup.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.menu_dropdown_panel_holo_dark));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup parent, Bundle extras)
        {
            var rootView = inflater.Inflate(Resource.Layout.program_editor_fragment, parent, false);

            explanationTxt = rootView.FindViewById<TextView>(Resource.Id.explanationTxt);
            if (IsReadOnly)
            {
                explanationTxt.SetText(Resource.String.ReadOnlyDayProfileHint);
                explanationTxt.Visibility = ViewStates.Visible;
            }

            tabHost = rootView.FindViewById<TabHost>(Resource.Id.tabHost);
            tabHost.Setup();

            tabHost.TabWidget.BringToFront();
            tabHost.TabWidget.SetDividerDrawable(null);

            var dayNames = new[] {
                Resources.GetString(Resource.String.Monday),
                Resources.GetString(Resource.String.Tuesday),
                Resources.GetString(Resource.String.Wednesday),
                Resources.GetString(Resource.String.Thursday),
                Resources.GetString(Resource.String.Friday),
                Resources.GetString(Resource.String.Saturday),
                Resources.GetString(Resource.String.Sunday) };

            foreach (var kvp in dayViewId)
            {
                int viewId = kvp.Value;
                // Indexing by the enum value assumes Monday through Sunday map to 0 through 6,
                // matching the order of dayNames.
                var tabName = dayNames[(int)kvp.Key];
                TabHost.TabSpec tabSpec = tabHost.NewTabSpec(tabName);
                
                var editor = rootView.FindViewById<ProgramEditor>(viewId);
                editor.ShowOnlyTimeBars = IsReadOnly;
                editor.SetProfile(m_weekProfile.Profile[kvp.Key]);
                editor.TimeBarClick += editor_TimeBarClick;

                View tabIndicator = inflater.Inflate(Resource.Layout.program_editor_tab, tabHost.TabWidget, false);
                tabIndicator.FindViewById<TextView>(Resource.Id.programEditorTabLabel).Text = tabName;
                CheckBox checkBox = tabIndicator.FindViewById<CheckBox>(Resource.Id.programEditorSelectableCheckBox);
                // Taps are not handled by the checkbox itself; its checked state is set only by
                // selectChild and popup_Click.
                checkBox.Clickable = false;

                tabSpec.SetIndicator(tabIndicator).SetContent(viewId);
                tabHost.AddTab(tabSpec);

                // Uses the day's enum value as the tab's child index, so tab order must match the
                // enum order for clicks to reach the right tab.
                tabHost.TabWidget.GetChildAt((int)kvp.Key).Click += tab_click;
            }

            return Util.ChangeFonts(rootView);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            clickedTimeBar?.Dispose();
            explanationTxt?.Dispose();
            tabHost?.Dispose();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The popup is built in OnCreate, so it lives as long as the fragment, not its view.
            popup?.Dispose();
        }
        #endregion

        #region Public methods

        public void ChangeProfileName(string name)
        {
            if (IsReadOnly)
            {
                return;
            }

            m_weekProfile.Name = name;
        }

        /// <summary>
        /// Returns false when read-only or when the view or any editor is missing, otherwise true
        /// on a name change or a changed command structure. Editors are copied into the profile in
        /// map order, so an early false can leave only some days written.
        /// </summary>
        public bool SaveChanges()
        {
            if (IsReadOnly)
            {
                return false;
            }

            foreach (var dayProfilePair in dayViewId)
            {
                if (View == null || View.FindViewById(dayProfilePair.Value) == null)
                {
                    return false;
                }
                m_weekProfile.Profile[dayProfilePair.Key] = View.FindViewById<ProgramEditor>(dayProfilePair.Value).GetDayProfile();
            }

            // A name change alone returns true and skips the structure comparison and its logging.
            bool nameChanged = m_weekProfile.Name != m_originalWeekProfile.Name;
            if (nameChanged)
            {
                return true;
            }

            bool structureChanged = m_originalWeekProfile.GetProfileCommandStructure() != m_weekProfile.GetProfileCommandStructure();

            Log.Info(ProgramEditorFragment.TAG, "originalProfileCommandStructure");
            Log.Info(ProgramEditorFragment.TAG, m_originalWeekProfile.GetProfileCommandStructure());
            Log.Info(ProgramEditorFragment.TAG, "newProfileCommandStructure");
            Log.Info(ProgramEditorFragment.TAG, m_weekProfile.GetProfileCommandStructure());

            return structureChanged;
        }

        public void EndSelecting(bool cancelled)
        {
            // Source is always entry 0, and tab_click ignores taps on the current tab while
            // selecting, so it cannot be removed; callers must only call this during selection
            // mode.
            var sourceTabIndex = selectedChildren[0];

            if (!cancelled)
            {
                // The source editor's day profile is handed to every checked target; a cancelled
                // call skips copying but still leaves selection mode.
                var selectedDay = ((ProgramEditor)tabHost.TabContentView.GetChildAt(sourceTabIndex)).GetDayProfile();
                for (int i = 1; i < selectedChildren.Count; i++)
                {
                    ((ProgramEditor)tabHost.TabContentView.GetChildAt(selectedChildren[i])).SetProfile(selectedDay);
                }
            }

            // The source tab must be current before setIsSelecting, because that method toggles
            // time-bar-only mode on whichever editor is current.
            tabHost.CurrentTab = sourceTabIndex;
            setIsSelecting(false);

            tabHost.CurrentTab = sourceTabIndex;

            // Hides every tab's checkbox, including the source one, so the tab strip returns to
            // normal.
            for (int i = 0; i < tabHost.TabWidget.TabCount; i++)
            {
                using (CheckBox checkBox = tabHost.TabWidget.GetChildAt(i).FindViewById<CheckBox>(Resource.Id.programEditorSelectableCheckBox))
                {
                    checkBox.Visibility = ViewStates.Gone;
                }
            }
        }

        #endregion

        #region Private methods

        private void tab_click(object sender, EventArgs e)
        {
            var tabView = sender as View;
            int index = getIndexOfTab(tabView);

            // In selection mode the source tab is current, so a tap on it is ignored to keep it
            // selected.
            if (IsSelecting && index == tabHost.CurrentTab)
            {
                return;
            }

            if (IsSelecting)
            {
                selectChild(tabView);
            }
            else if (tabHost.CurrentTab == index && !IsReadOnly)
            {
                if (popup.IsShowing)
                {
                    popup.Dismiss();
                }
                else
                {
                    var currentTabView = tabHost.TabWidget.GetChildTabViewAt(index);
                    popup.ShowAsDropDown(currentTabView, Util.DpToPx(this.Activity, 5), Util.DpToPx(this.Activity, -5));
                }
            }
            else
            {
                tabHost.CurrentTab = index;
            }
        }

        private void popup_Click(object sender, EventArgs e)
        {
            if (!this.IsSelecting)
            {
                // Enters selection mode before adding the source, so the current editor switches
                // to time-bar-only display.
                this.setIsSelecting(true);
                this.selectedChildren.Clear();

                // show an unchecked selectable checkbox for every child except the current one
                for (int i = 0; i < this.tabHost.TabWidget.TabCount; i++)
                {
                    if (i != this.tabHost.CurrentTab)
                    {
                        using (CheckBox checkBox = tabHost.TabWidget.GetChildAt(i).FindViewById<CheckBox>(Resource.Id.programEditorSelectableCheckBox))
                        {
                            checkBox.Checked = false;
                            checkBox.Visibility = ViewStates.Visible;
                        }
                    }
                }

                // Adds the current tab as entry 0 of the list; the loop above left its checkbox
                // hidden.
                this.selectChild(this.tabHost.CurrentTabView);

                this.callback.BeginSelecting();
            }

            this.popup.Dismiss();
        }

        private void selectChild(View v)
        {
            var index = getIndexOfTab(v);
            // Toggling: an index already in the list is removed and unchecked, and a new one is
            // appended and checked, so the list never holds duplicates.
            var existingItemIndex = this.selectedChildren.FindIndex(item => item == index);
            var checkbox = v.FindViewById<CheckBox>(Resource.Id.programEditorSelectableCheckBox);

            if (existingItemIndex >= 0)
            {
                this.selectedChildren.RemoveAt(existingItemIndex);
                checkbox.Checked = false;
            }
            else
            {
                this.selectedChildren.Add(index);
                checkbox.Checked = true;
            }

            this.callback.OnSelectionChanged();
        }

        private void setIsSelecting(bool selecting)
        {
            // Repeated calls with the same value do nothing, which keeps display state from being
            // toggled twice.
            if (this.IsSelecting == selecting)
            {
                return;
            }

            this.IsSelecting = selecting;
            ((ProgramEditor)tabHost.CurrentView).ShowOnlyTimeBars = selecting;
            this.explanationTxt.Visibility = selecting ? ViewStates.Visible : ViewStates.Gone;
        }

        private int getIndexOfTab(View v)
        {
            // Returns -1 when the view is not a child of the tab strip.
            return this.tabHost.TabWidget.IndexOfChild(v);
        }

        private void editor_TimeBarClick(object sender, EventArgs e)
        {
            // Kept in a field because the dialog answers later, through
            // dialogFragment_StatusChosen.
            clickedTimeBar = sender as ProgramEditor.TimeBar;

            Android.Support.V4.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
            var dialogFragment = TimeBarStatusDialogFragment.newInstance();
            dialogFragment.StatusChosen += dialogFragment_StatusChosen;
            dialogFragment.Show(ft, "dialog_fragment");
        }

        private void dialogFragment_StatusChosen(object sender, Status status)
        {
            (sender as TimeBarStatusDialogFragment).StatusChosen -= dialogFragment_StatusChosen;

            clickedTimeBar.Status = status;
        }
        #endregion
    }
}

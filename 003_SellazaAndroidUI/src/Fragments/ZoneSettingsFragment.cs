/*
 * Shows and edits one zone's settings: its comfort and eco set points, its active week profile and
 * whether override is allowed, next to a grid of the zone's components and its temperature sensor.
 * OnCreateView binds the widgets and wires their handlers. OnResume subscribes to the global zone,
 * component and week-profile stores, looks the zone up again by the id passed through NewInstance,
 * and calls populateViews; OnPause removes those subscriptions. Store events that arrive while the
 * fragment is resumed refresh the affected views on the UI thread. SaveSettings compares the
 * widgets with the zone, writes any differences onto the shared zone object and saves it,
 * restoring the old values if the save throws. The profile button saves first and then opens the
 * program screen; the profile id that screen returns is kept and preferred over the zone's own
 * profile whenever the spinner selection is set again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using BusinessLogic;
using Common;
using Common.Enums;
using Sellaza.AndroidUI.Activities;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Widgets;

namespace Sellaza.AndroidUI.Fragments
{
    public class ZoneSettingsFragment : Fragment
    {
        /// <summary>
        /// Id of the profile chosen on the program screen. Guid.Empty means there is none, and the
        /// zone's own ActiveWeekProfileId is selected instead. profileBtn_Click resets it to Empty
        /// before it opens that screen.
        /// </summary>
        private Guid m_returnedWeekProfileId = Guid.Empty;
        private const string TAG = "SellazaEnergy.ZoneSettings";

        private TextView m_comfortExtraText;
        private HorizontalNumberPicker m_comfortPicker;
        private UberGrid m_componentGrid;
        private ComponentGridAdapter m_componentGridAdapter;
        /// <summary>
        /// Components whose ZoneId matches this zone. populateViews sorts them by name, and
        /// componentGridItemClick indexes them by grid position.
        /// </summary>
        private List<IComponent> m_components;
        private TextView m_ecoExtraText;
        private HorizontalNumberPicker m_ecoPicker;
        /// <summary>
        /// Links the result in OnActivityResult to the program screen started by profileBtn_Click.
        /// </summary>
        private const int RequestCodeProgramSettings = 4123;
        /// <summary>
        /// Set to 9 in OnCreateView. componentGridItemClick treats a click on position 8 (9 - 1) as
        /// the overflow cell, which opens the full component list.
        /// </summary>
        private int m_numItemsToShowBeforeOverflow;
        private CheckBox m_overrideCheckBox;
        private SellazaArrayAdapter<IWeekProfile> m_profileAdapter;
        private ImageButton m_profileBtn;
        private Spinner m_profileSpinner;
        private ViewGroup m_tempSensorContainer;
        private TextView m_tempSensorNameTxt;
        private View m_tempSensorSeparator;
        private TextView m_tempSensorValueTxt;
        /// <summary>
        /// Stays false until populateViews has first set the checkbox from the zone. Because of
        /// this, the one-time override hint reacts to a check made by the user and not to that
        /// first programmatic Checked assignment.
        /// </summary>
        private bool m_checkBoxPopulated;
        private IZone m_zone;
        private Guid m_zoneId;
        private string m_zoneName;

        /// <summary>
        /// OnCreateView reads the zone id back from the arguments bundle under the same "zoneId"
        /// key. Arguments are kept when the framework re-creates the fragment.
        /// </summary>
        public static ZoneSettingsFragment NewInstance(Guid zoneId)
        {
            var bundle = new Bundle();
            bundle.PutGuid("zoneId", zoneId);
            return new ZoneSettingsFragment {Arguments = bundle};
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup root, Bundle p2)
        {
            // Reset on every new view, so the first Checked assignment in populateViews for that
            // view shows no hint toast.
            m_checkBoxPopulated = false;
            m_zoneId = Arguments.GetGuid("zoneId");

            var v = inflater.Inflate(Resource.Layout.ZoneSettings, root, false);
            m_componentGrid = v.FindViewById<UberGrid>(Resource.Id.componentGrid);
            m_profileSpinner = v.FindViewById<Spinner>(Resource.Id.profile_spinner);
            m_overrideCheckBox = v.FindViewById<CheckBox>(Resource.Id.settings_zone_override);
            m_comfortPicker = v.FindViewById<HorizontalNumberPicker>(Resource.Id.comfort_number_picker);
            m_comfortExtraText = v.FindViewById<TextView>(Resource.Id.comfort_extra_text);
            m_ecoPicker = v.FindViewById<HorizontalNumberPicker>(Resource.Id.eco_number_picker);
            m_ecoExtraText = v.FindViewById<TextView>(Resource.Id.eco_extra_text);
            m_profileBtn = v.FindViewById<ImageButton>(Resource.Id.profile_setting_button);
            m_tempSensorContainer = v.FindViewById<RelativeLayout>(Resource.Id.temp_sensor_container);
            m_tempSensorSeparator = v.FindViewById<View>(Resource.Id.temp_sensor_separator);
            m_tempSensorNameTxt = v.FindViewById<TextView>(Resource.Id.temp_sensor_name_txt);
            m_tempSensorValueTxt = v.FindViewById<TextView>(Resource.Id.temp_sensor_value_txt);

            // This may be null if the id is not in the store, and the set-point calls below
            // receive it as it is. OnResume repeats the lookup and finishes the activity when the
            // zone is missing.
            m_zone = Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_zoneId);
            // Both pickers take their lower bound from ZoneMinSetPointEco; only their upper bounds
            // differ. The default values set here are replaced by the zone's own temperatures in
            // populateViews.
            m_comfortPicker.Min = Globals.CurrentZoneLogic.ZoneMinSetPointEco(m_zone);
            m_comfortPicker.Max = Globals.CurrentZoneLogic.ZoneMaxSetPointComfort(m_zone);
            m_ecoPicker.Min = Globals.CurrentZoneLogic.ZoneMinSetPointEco(m_zone);
            m_ecoPicker.Max = Globals.CurrentZoneLogic.ZoneMaxSetPointEco(m_zone);
            m_ecoPicker.Value = Globals.CurrentZoneLogic.GetDefaultEcoSetPoint();
            m_comfortPicker.Value = Globals.CurrentZoneLogic.GetDefaultComfortSetPoint();

            // The save button is visible only while the box is checked. The hint toast appears
            // only if the settings flag says it has not been seen, population has already run and
            // the box is now checked; after that the flag is set so the toast does not come again.
            m_overrideCheckBox.CheckedChange += (a, c) =>
            {
                using (var saveButton = v.FindViewById<ImageView>(Resource.Id.saveButton))
                    saveButton.Visibility = m_overrideCheckBox.Checked ? ViewStates.Visible : ViewStates.Invisible;

                if (!SettingsManager.Instance.GetSeenOverrideToastBefore(Activity) && m_checkBoxPopulated &&
                    m_overrideCheckBox.Checked)
                {
                    Toast.MakeText(Activity, Resources.GetString(Resource.String.OverrideHelpText), ToastLength.Long)
                        .Show();
                    SettingsManager.Instance.SetSeenOverrideToastBefore(Activity);
                }
            };

            m_numItemsToShowBeforeOverflow = 9;
            m_componentGrid.ItemClick += componentGridItemClick;
            m_comfortPicker.ValueChanged += numberPicker_ValueChanged;
            m_ecoPicker.ValueChanged += numberPicker_ValueChanged;
            m_profileBtn.Click += profileBtn_Click;
            m_tempSensorContainer.Click += m_tempSensorContainer_Click;
            return v.ChangeFonts();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Each subscription here is matched by a removal in OnPause, so these handlers run
            // only while the fragment is resumed. All four component event kinds share one
            // handler, and so do all four profile event kinds.
            Globals.CurrentZoneLogic.ItemStore.ItemUpdated += ZoneLogic_ItemUpdated;
            Globals.CurrentComponentLogic.ItemStore.ItemsPopulated += ComponentLogic_ItemStoreEventHandler;
            Globals.CurrentComponentLogic.ItemStore.ItemsRemoved += ComponentLogic_ItemStoreEventHandler;
            Globals.CurrentComponentLogic.ItemStore.ItemUpdated += ComponentLogic_ItemStoreEventHandler;
            Globals.CurrentComponentLogic.ItemStore.ItemsAdded += ComponentLogic_ItemStoreEventHandler;
            Globals.CurrentWeekProfileLogic.ItemStore.ItemsPopulated += WeekProfileLogic_ItemStoreEventHandler;
            Globals.CurrentWeekProfileLogic.ItemStore.ItemsRemoved += WeekProfileLogic_ItemStoreEventHandler;
            Globals.CurrentWeekProfileLogic.ItemStore.ItemUpdated += WeekProfileLogic_ItemStoreEventHandler;
            Globals.CurrentWeekProfileLogic.ItemStore.ItemsAdded += WeekProfileLogic_ItemStoreEventHandler;

            // The zone is looked up again on every resume because the store can change while the
            // fragment is paused. If the zone is gone, a toast is shown and the host activity is
            // finished, and populateViews is skipped.
            m_zone = Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_zoneId);
            if (m_zone == null)
            {
                Toast.MakeText(Activity, Resource.String.zone_not_found_on_gateway, ToastLength.Short).Show();
                Activity.Finish();
                return;
            }

            // m_zoneName is the name that SaveSettings writes. It is reset to the stored name on
            // each resume and is otherwise changed only through ChangeName.
            m_zoneName = m_zone.Name;
            populateViews();
        }

        public override void OnPause()
        {
            Globals.CurrentZoneLogic.ItemStore.ItemUpdated -= ZoneLogic_ItemUpdated;
            Globals.CurrentComponentLogic.ItemStore.ItemsPopulated -= ComponentLogic_ItemStoreEventHandler;
            Globals.CurrentComponentLogic.ItemStore.ItemsRemoved -= ComponentLogic_ItemStoreEventHandler;
            Globals.CurrentComponentLogic.ItemStore.ItemUpdated -= ComponentLogic_ItemStoreEventHandler;
            Globals.CurrentComponentLogic.ItemStore.ItemsAdded -= ComponentLogic_ItemStoreEventHandler;
            Globals.CurrentWeekProfileLogic.ItemStore.ItemsPopulated -= WeekProfileLogic_ItemStoreEventHandler;
            Globals.CurrentWeekProfileLogic.ItemStore.ItemsRemoved -= WeekProfileLogic_ItemStoreEventHandler;
            Globals.CurrentWeekProfileLogic.ItemStore.ItemUpdated -= WeekProfileLogic_ItemStoreEventHandler;
            Globals.CurrentWeekProfileLogic.ItemStore.ItemsAdded -= WeekProfileLogic_ItemStoreEventHandler;
            base.OnPause();
        }

        public override void OnDestroyView()
        {
            // OnPause has already removed the store subscriptions. These lines detach the picker
            // and button handlers from views that are about to be discarded.
            m_profileBtn.Click -= profileBtn_Click;
            m_ecoPicker.ValueChanged -= numberPicker_ValueChanged;
            m_comfortPicker.ValueChanged -= numberPicker_ValueChanged;
            base.OnDestroyView();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // This only records the profile id chosen on the program screen. OnResume, which
            // follows the result, repopulates the views and applies it. A cancelled result has no
            // data.
            if (requestCode == RequestCodeProgramSettings && resultCode == (int)Android.App.Result.Ok)
            {
                m_returnedWeekProfileId = data.GetGuidExtra("selectedProfileId");
            }
            else
                base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Rebuilds every view from the stores and from m_zone, and is called by OnResume and by
        /// zone-update events. It returns early when the view has not been created (m_profileBtn is
        /// null) or the fragment is detached (Activity is null), because the adapters need the
        /// activity as their context.
        /// </summary>
        private void populateViews()
        {
            if(m_profileBtn == null || Activity == null)
                return;

            m_components =
                Globals.CurrentComponentLogic.ItemStore.Items.Where(c => c.ZoneId == m_zoneId)
                    .OrderBy(c => c.Name)
                    .ToList();
            m_componentGridAdapter = new ComponentGridAdapter(Activity, m_zoneId, m_components, m_numItemsToShowBeforeOverflow);
            m_componentGrid.Adapter = m_componentGridAdapter;

            // The sensor is found by TemperatureSensorForZoneId, separately from the ZoneId filter
            // above. The separator between the sensor and the grid is shown only when the grid has
            // components.
            var tempSensor = Globals.CurrentComponentLogic.ItemStore.Items.FirstOrDefault(c => c.TemperatureSensorForZoneId == m_zoneId);
            if (tempSensor != null)
            {
                m_tempSensorContainer.Visibility = ViewStates.Visible;
                var hasComponents = m_components.Count > 0;
                m_tempSensorSeparator.Visibility = hasComponents ? ViewStates.Visible : ViewStates.Gone;
                m_tempSensorNameTxt.Text = tempSensor.Name;
                m_tempSensorValueTxt.Text = tempSensor.Temperature;
            }
            else
                m_tempSensorContainer.Visibility = ViewStates.Gone;
            
            // The spinner lists every week profile in the store, sorted by name.
            m_profileAdapter = new SellazaArrayAdapter<IWeekProfile>(Activity, Android.Resource.Layout.SimpleSpinnerItem,
                Globals.CurrentWeekProfileLogic.ItemStore.Items.OrderBy(wp => wp.Name).ToList());
            m_profileAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            m_profileSpinner.Adapter = m_profileAdapter;

            // Example: the zone uses profile A and the program screen returned profile B. B stays
            // selected until the next profile-button click clears the returned id.
            var selectedProfileId = (m_returnedWeekProfileId != Guid.Empty)?m_returnedWeekProfileId:m_zone.ActiveWeekProfileId;
            var selectedProfile =
                Globals.CurrentWeekProfileLogic.ItemStore.Items.FirstOrDefault(
                    wp => wp != null && wp.Id == selectedProfileId);
            m_profileSpinner.SetSelection(m_profileAdapter.GetPosition(selectedProfile));
            // The checkbox shows the inverse of AllowOverride: checked means override is not
            // allowed. SaveSettings applies the same inversion when it writes the value back.
            m_overrideCheckBox.Checked = !m_zone.AllowOverride;
            // This is set only after the assignment above. On the first population after
            // OnCreateView, any CheckedChange that the assignment raises still finds the flag
            // false.
            m_checkBoxPopulated = true;

            // These capabilities decide per picker: CanSetForAllComponents shows the picker
            // without a note. CanSetForNoComponents hides the picker. CanSetForSomeComponents
            // shows the picker plus the names of the components that cannot take the value.
            var comfortTempSetting = m_components.GetComfortTemperatureCapabilities();
            var ecoTempSetting = m_components.GetEcoTemperatureCapabilities();

            // Both values are set before visibility is decided. A hidden picker therefore still
            // holds the zone's value, and SaveSettings sees no change there.
            m_comfortPicker.Value = m_zone.ComfortTemperature;
            m_ecoPicker.Value = m_zone.EcoTemperature;
            switch (comfortTempSetting)
            {
                case TemperatureSettingCapabilities.CanSetForAllComponents:
                    m_comfortPicker.Visibility = ViewStates.Visible;
                    m_comfortExtraText.Visibility = ViewStates.Gone;
                    break;
                case TemperatureSettingCapabilities.CanSetForNoComponents:
                    m_comfortPicker.Visibility = ViewStates.Gone;
                    m_comfortExtraText.Visibility = ViewStates.Visible;
                    m_comfortExtraText.SetText(Resource.String.zonesettings_comfort_none_available);
                    break;
                case TemperatureSettingCapabilities.CanSetForSomeComponents:
                    m_comfortPicker.Visibility = ViewStates.Visible;
                    m_comfortExtraText.Visibility = ViewStates.Visible;
                    var componentsThatCannotSetComfort = m_components.GetComponentsThatCannotSetComfort();
                    var formatString = Resources.GetString(Resource.String.zonesettings_comfort_space_not_set);
                    var extraText = string.Format(formatString,
                        string.Join(", ", componentsThatCannotSetComfort.Select(c => c.Name)));
                    m_comfortExtraText.Text = extraText;
                    break;
                default:
                    // Any capability value outside the three cases handled above throws here.
                    // populateViews runs inside OnResume or a UI-thread callback, so the exception
                    // surfaces there.
                    throw new ArgumentOutOfRangeException();
            }

            // Handles the same three cases as the comfort picker, using the eco strings and
            // GetComponentsThatCannotSetEco.
            switch (ecoTempSetting)
            {
                case TemperatureSettingCapabilities.CanSetForAllComponents:
                    m_ecoPicker.Visibility = ViewStates.Visible;
                    m_ecoExtraText.Visibility = ViewStates.Gone;
                    break;
                case TemperatureSettingCapabilities.CanSetForNoComponents:
                    m_ecoPicker.Visibility = ViewStates.Gone;
                    m_ecoExtraText.Visibility = ViewStates.Visible;
                    m_ecoExtraText.SetText(Resource.String.zonesettings_eco_none_available);
                    break;
                case TemperatureSettingCapabilities.CanSetForSomeComponents:
                    m_ecoPicker.Visibility = ViewStates.Visible;
                    m_ecoExtraText.Visibility = ViewStates.Visible;
                    var componentsThatCannotSetEco = m_components.GetComponentsThatCannotSetEco();
                    var formatString = Resources.GetString(Resource.String.zonesettings_eco_space_not_set);
                    var extraText = string.Format(formatString,
                        string.Join(", ", componentsThatCannotSetEco.Select(c => c.Name)));
                    m_ecoExtraText.Text = extraText;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Position 8 opens ComponentListActivity for the whole zone. Any other position indexes
        /// m_components directly, so the grid's order has to match that list. For example, position
        /// 2 opens the receiver screen for the third component, identified by its Snr.
        /// </summary>
        private void componentGridItemClick(object sender, UberGrid.ItemClickEventArgs e)
        {
            if (e.Position == m_numItemsToShowBeforeOverflow - 1)
            {
                var intent = new Intent(Activity, typeof(ComponentListActivity));
                intent.PutExtra("zoneId", m_zoneId);
                StartActivity(intent);
                return;
            }
            var clickedComponent = m_components[e.Position];

            var i = new Intent(Activity, typeof(ReceiverInfoFragmentActivity));
            i.PutExtra("snr", clickedComponent.Snr);
            i.PutExtra("zoneId", m_zone.Id);
            StartActivity(i);
        }

        /// <summary>
        /// Opens the same receiver screen as a grid tap, for the component that serves as this
        /// zone's sensor. First expects such a component to exist; the container is visible only
        /// when populateViews found one.
        /// </summary>
        private void m_tempSensorContainer_Click(object sender, EventArgs e)
        {
            //the one that we use as our temp sensor
            var tempSensor = Globals.CurrentComponentLogic.ItemStore.Items.First(c => c.TemperatureSensorForZoneId == m_zoneId);

            var i = new Intent(Activity, typeof(ReceiverInfoFragmentActivity));
            i.PutExtra("snr", tempSensor.Snr);
            i.PutExtra("zoneId", m_zone.Id);
            StartActivity(i);
        }

        /// <summary>
        /// On the UI thread, redraws the spinner after any change to the profile store and applies
        /// the selection again. It uses the same rule as populateViews: the returned id if there is
        /// one, otherwise the zone's active profile.
        /// </summary>
        private void WeekProfileLogic_ItemStoreEventHandler(object sender, DataStoreEventArgs<IWeekProfile> e)
        {
            Activity.RunOnUiThread(() =>
            {
                m_profileAdapter.NotifyDataSetChanged();
                var selectedProfileId = m_returnedWeekProfileId != Guid.Empty ? m_returnedWeekProfileId : m_zone.ActiveWeekProfileId;
                var selectedProfile =
                    Globals.CurrentWeekProfileLogic.ItemStore.Items.FirstOrDefault(
                        wp => wp.Id == selectedProfileId);
                m_profileSpinner.SetSelection(m_profileAdapter.GetPosition(selectedProfile));
            });
        }

        /// <summary>
        /// Only updates whose items contain this fragment's zone object trigger a repopulate,
        /// judged by the equality that Contains uses for IZone. The Activity check skips updates
        /// that arrive while the fragment is detached.
        /// </summary>
        private void ZoneLogic_ItemUpdated(object sender, DataStoreEventArgs<IZone> e)
        {
            if (e.Items.Contains(m_zone) && Activity != null)
            {
                Activity.RunOnUiThread(populateViews);
            }
        }

        private void ComponentLogic_ItemStoreEventHandler(object sender, DataStoreEventArgs<IComponent> e)
        {
            // The list is rebuilt here without the name ordering that populateViews applies. Grid
            // positions can therefore differ after a component event. Store events can arrive off
            // the UI thread, so the grid's adapter is changed on it.
            m_components =
                Globals.CurrentComponentLogic.ItemStore.Items.Where(c => c.ZoneId == m_zoneId)
                    .ToList();
            Activity.RunOnUiThread(() => m_componentGridAdapter.SetData(m_components));
        }

        /// <summary>
        /// When the zone cannot set the two temperatures independently, this keeps eco at or below
        /// comfort. Raising eco from 18 to 22 while comfort is 21 lifts comfort to 22; lowering
        /// comfort to 17 while eco is 18 pulls eco down to 17. When the temperatures are
        /// independent, the pickers do not affect each other.
        /// </summary>
        private void numberPicker_ValueChanged(object sender, HorizontalNumberPicker.ValueChangeEventArgs e)
        {
            if (!Globals.CurrentZoneLogic.CanSetEcoAndComfortTempIndependentlyForZone(m_zone))
            {
                if (e.Picker == m_ecoPicker)
                    m_comfortPicker.Value = Math.Max(m_ecoPicker.Value, m_comfortPicker.Value);

                if(e.Picker == m_comfortPicker)
                    m_ecoPicker.Value = Math.Min(m_ecoPicker.Value, m_comfortPicker.Value);
            }
        }

        /// <summary>
        /// As an async void handler, this method is the only place that catches a failure of
        /// SaveSettings. The item currently selected in the spinner is sent as the profile to edit,
        /// together with the zone id.
        /// </summary>
        private async void profileBtn_Click(object sender, EventArgs e)
        {
            // Pending changes are saved before the program screen opens, so the week program it
            // edits belongs to a zone that is already up to date. If the save throws, the screen
            // is never opened; SaveSettings has shown the error.
            try
            {
                await SaveSettings();
            }
            catch (Exception)
            {
                return;
            }
            // Cleared before the program screen opens. If that screen returns without an Ok
            // result, the spinner falls back to the zone's ActiveWeekProfileId, which the save has
            // just set from the spinner.
            m_returnedWeekProfileId = Guid.Empty;
            var intent = new Intent(Activity, typeof (ProgramSettingsActivity));
            var selectedProfile =((SellazaArrayAdapter<IWeekProfile>) m_profileSpinner.Adapter).GetItem(m_profileSpinner.SelectedItemPosition);
            var selectedProfileId = selectedProfile.Id;
            intent.PutExtra("weekProfileId", selectedProfileId);
            intent.PutExtra("zoneId", m_zone.Id);
            StartActivityForResult(intent, RequestCodeProgramSettings);
        }

        /// <summary>
        /// Only records the new name. It reaches the zone on the next SaveSettings call, which
        /// compares it with m_zone.Name.
        /// </summary>
        public void ChangeName(string name)
        {
            m_zoneName = name;
        }

        /// <summary>
        /// Returns without saving when all five values already match the zone. Example: if only the
        /// eco picker moved from 18 to 17, the check fails, all five fields are written and Save is
        /// called once.
        /// </summary>
        public async Task SaveSettings()
        {
            // The spinner's current item is taken as the chosen profile. If the spinner holds no
            // selection, the adapter lookup gets the position it reports for that state, and
            // chosenProfile.Id below depends on an item coming back.
            var chosenProfile = ((SellazaArrayAdapter<IWeekProfile>) m_profileSpinner.Adapter).GetItem(m_profileSpinner.SelectedItemPosition);

            if (m_zone.Name == m_zoneName &&
                m_zone.ComfortTemperature == m_comfortPicker.Value &&
                m_zone.EcoTemperature == m_ecoPicker.Value &&
                m_zone.ActiveWeekProfileId == chosenProfile.Id &&
                m_zone.AllowOverride == !m_overrideCheckBox.Checked)
                return;
            
            // All five fields are written onto the shared zone object before Save runs. If Save
            // throws, they are set back, so the next save sees the changes again.
            var savedZone = (IZone)m_zone.Copy();
            m_zone.ComfortTemperature = m_comfortPicker.Value;
            m_zone.EcoTemperature = m_ecoPicker.Value;
            m_zone.ActiveWeekProfileId = chosenProfile.Id;
            m_zone.Name = m_zoneName;
            m_zone.AllowOverride = !m_overrideCheckBox.Checked;
            
            try
            {
                // Because the method is async, the exception rethrown below faults the returned
                // Task, and the await in profileBtn_Click observes it.
                Globals.CurrentZoneLogic.Save(m_zone);
            }
            catch(Exception)
            {
                m_zone.ComfortTemperature = savedZone.ComfortTemperature;
                m_zone.EcoTemperature = savedZone.EcoTemperature;
                m_zone.ActiveWeekProfileId = savedZone.ActiveWeekProfileId;
                m_zone.Name = savedZone.Name;
                m_zone.AllowOverride = savedZone.AllowOverride;
                // The toast is shown before the rethrow, so callers do not need to report the
                // failure themselves.
                Toast.MakeText(Activity, Resource.String.failure_communicating_with_sellaza, ToastLength.Short).Show();
                throw;
            }
        }
    }
}

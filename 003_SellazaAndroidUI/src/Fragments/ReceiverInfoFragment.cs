/*
 * Shows and edits one receiver component, found by the serial number passed to NewInstance, and
 * writes changes back through the zone and component logic. OnCreateView fills in the name and
 * temperature and sets up to three zone spinners. The spinners share one name-sorted adapter and
 * use this fragment as their selection listener. OnItemSelected checks each picked zone with
 * CanAddComponentToZone: a rejected pick is reverted, and an accepted one moves all three spinners
 * to the same position, so m_zoneSpinner tracks the last accepted choice. For switch products a
 * radio group toggles between global and local mode, tracked in m_isSwitchLocal, and SaveSettings,
 * called from outside, saves the zone assignment and the component only when something changed.
 */
using System;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI.Adapters;
using AlertDialogBuilder = Android.App.AlertDialog.Builder;
using BusinessLogic;
using Common;
using Common.Enums;
using Android.Support.V4.Widget;
using Android.Animation;

namespace Sellaza.AndroidUI.Fragments
{
    public class ReceiverInfoFragment : Fragment, AdapterView.IOnItemSelectedListener
    {
        const string TAG = "SellazaEnergy.ReceiverInfo";
        /// <summary>
        /// One adapter is shared by every spinner, so the same position means the same zone in each
        /// of them.
        /// </summary>
        private SellazaArrayAdapter<IZone> m_adapter;
        private IComponent m_component;
        /// <summary>
        /// Set only by ChangeName; it makes SaveSettings save even when no zone or setting changed.
        /// </summary>
        private bool m_nameChanged;
        private TextView m_nameTxt;
        private TextView m_temperatureTxt;
        private CheckBox m_reverseOnOffCheckBox;
        private Spinner m_zoneSpinner;
        private TextView m_zoneTxt;
        private RadioButton m_globalControlRadioBtn;
        private RadioButton m_localControlRadioBtn;
        private LinearLayout m_globalLayout;
        private LinearLayout m_localLayout;
        private Spinner m_globalSwitchZoneSpinner;
        private Spinner m_localSwitchZoneSpinner;
        private CheckBox m_globalTempChkBox;
        private CheckBox m_localTempChkBox;
        /// <summary>
        /// True when the switch is in local mode; it is set from the stored ZoneId in OnCreateView
        /// and by the radio group handler, and it is passed to TryAddComponentToZone.
        /// </summary>
        private bool m_isSwitchLocal;

        /// <summary>
        /// The serial number is kept in the fragment arguments, which Android restores when the
        /// fragment is re-created, and OnCreateView reads it back from there.
        /// </summary>
        public static ReceiverInfoFragment NewInstance(string snr)
        {
            var receiverInfoFragment = new ReceiverInfoFragment();
            var args = new Bundle();
            args.PutString("snr", snr);

            receiverInfoFragment.Arguments = args;
            return receiverInfoFragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup parent, Bundle p2)
        {
            m_isSwitchLocal = false;
            var snr = Arguments.GetStringSafe("snr", string.Empty);
            // First throws when no component in the store has this serial number.
            m_component = Globals.CurrentComponentLogic.ItemStore.Items.First(c => c.Snr == snr);
            // The zone the component is a temperature sensor for wins over its own ZoneId;
            // FirstOrDefault yields null when the chosen id matches no stored zone.
            var selectedZone = m_component.TemperatureSensorForZoneId != Guid.Empty ?
                Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_component.TemperatureSensorForZoneId) :
                Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_component.ZoneId);

            var v = inflater.Inflate(Resource.Layout.component_info, parent, false);
            v.FindViewById<ImageView>(Resource.Id.compInfo_image).SetImageResource(m_component.GetImage());
            v.FindViewById<TextView>(Resource.Id.compInfo_serialnummerTV).Text = string.Format(Resources.GetString(Resource.String.componentInfo_serialNoText), Common.Extensions.GetFormattedSerialNumber(m_component.Snr));
            m_zoneSpinner = v.FindViewById<Spinner>(Resource.Id.zoneSpinner);
            m_nameTxt = v.FindViewById<TextView>(Resource.Id.name);
            m_zoneTxt = v.FindViewById<TextView>(Resource.Id.zoneTxt);
            m_temperatureTxt = v.FindViewById<TextView>(Resource.Id.compInfo_currentTemperatureTV);
            m_nameTxt.Text = string.Format(Resources.GetString(Resource.String.deviceInfo_namePlaceholder), m_component.Name);
            // Only temperature readers get a temperature line; the label is lowercased and then
            // title-cased with invariant culture rules, so for example "ROOM TEMP" becomes "Room
            // Temp".
            m_temperatureTxt.Text = m_component.IsTemperatureReader ? CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Resources.GetString(Resource.String.heatingBasedOnTemperature).ToLower()) + ": " + m_component.Temperature : "";
            // Built from a name-sorted snapshot of the zone store; ZoneLogic_DataChanged replaces
            // this data when zones change.
            m_adapter = new SellazaArrayAdapter<IZone>(Activity, Android.Resource.Layout.SimpleSpinnerItem, Globals.CurrentZoneLogic.ItemStore.Items.OrderBy(z => z.Name).ToList());
            m_adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            m_globalSwitchZoneSpinner = v.FindViewById<Spinner>(Resource.Id.compInfo_globalTempSensor_spinner);
            m_localSwitchZoneSpinner = v.FindViewById<Spinner>(Resource.Id.compInfo_localTempSensor_spinner);
            var switchRadioContainer = v.FindViewById<RadioGroup>(Resource.Id.compInfo_switchRadioContainer);
            m_globalControlRadioBtn = v.FindViewById<RadioButton>(Resource.Id.compInfo_globalControlRadioBtn);
            m_localControlRadioBtn = v.FindViewById<RadioButton>(Resource.Id.compInfo_localControlRadioBtn);
            m_globalLayout = v.FindViewById<LinearLayout>(Resource.Id.compInfo_globalTempSensor_linlay);
            m_localLayout = v.FindViewById<LinearLayout>(Resource.Id.compInfo_localTempSensor_linlay);
            m_globalTempChkBox = v.FindViewById<CheckBox>(Resource.Id.compInfo_globalCheckBox);
            m_localTempChkBox = v.FindViewById<CheckBox>(Resource.Id.compInfo_localCheckBox);

            // The plain zone spinner is wired for every product; for switches it is hidden further
            // down, but SaveSettings still reads its position.
            populateSpinner(m_zoneSpinner, selectedZone);

            // Only Nobox receivers look up and show the reverse checkbox; for other types
            // m_reverseOnOffCheckBox is never assigned, and SaveSettings checks the type before
            // reading it.
            if (m_component.Type == ComponentType.Nobox)
            {
                m_reverseOnOffCheckBox = v.FindViewById<CheckBox>(Resource.Id.reversesOnOffCheckbox);
                m_reverseOnOffCheckBox.Visibility = ViewStates.Visible;
                m_reverseOnOffCheckBox.Checked = m_component.ReverseOnOff;
            }

            if (m_component.ProductName == ComponentProductName.Switch)
            {
                switchRadioContainer.Visibility = ViewStates.Visible;
                // These handlers are attached before the radio buttons and the checkbox are set
                // below. Setting them therefore runs the handlers whenever the value changes,
                // which also updates the layouts, m_isSwitchLocal and the global spinner's look.
                switchRadioContainer.CheckedChange += toggleBetweenLocalAndGlobalRadioButton;
                m_globalTempChkBox.CheckedChange += useAsTempInZoneCheckBoxChanged;

                populateSpinner(m_globalSwitchZoneSpinner, selectedZone);
                populateSpinner(m_localSwitchZoneSpinner, selectedZone);

                // An empty ZoneId means the switch is stored in global mode; a set ZoneId means
                // local mode.
                if (m_component.ZoneId == Guid.Empty)
                {
                    m_globalLayout.Visibility = ViewStates.Visible;
                    m_globalControlRadioBtn.Checked = true;
                    if (m_component.TemperatureSensorForZoneId != Guid.Empty)
                    {
                        // Removing before adding keeps this line from stacking a second
                        // subscription of the same handler.
                        m_globalSwitchZoneSpinner.Touch -= touchDisabled;
                        m_globalSwitchZoneSpinner.Touch += touchDisabled;
                        m_globalTempChkBox.Checked = true;
                    }
                    else
                    {
                        m_globalTempChkBox.Checked = false;
                    }
                    m_isSwitchLocal = false;
                }
                else
                {
                    // In local mode the global spinner is dimmed even though its layout is not
                    // shown.
                    m_globalSwitchZoneSpinner.Alpha = 0.3f;
                    m_isSwitchLocal = true;
                    m_localLayout.Visibility = ViewStates.Visible;
                    m_localControlRadioBtn.Checked = true;
                    m_localTempChkBox.Checked = m_component.TemperatureSensorForZoneId != Guid.Empty;
                }
            m_zoneSpinner.Visibility = ViewStates.Gone;
            m_zoneTxt.Visibility = ViewStates.Gone;
            }
            return v.ChangeFonts();
        }

        /// <summary>
        /// Each spinner gets the shared adapter and this fragment as its listener, and its first
        /// selection is the index of the given zone in the sorted list.
        /// </summary>
        private void populateSpinner(Spinner spinner, IZone zone)
        {
            spinner.Adapter = m_adapter;
            spinner.SetSelection(m_adapter.GetPosition(zone));
            spinner.OnItemSelectedListener = this;
        }

        void touchDisabled(object sender, View.TouchEventArgs e)
        { }

        /// <summary>
        /// When checked, the global spinner gets full opacity back and touchDisabled is detached;
        /// when unchecked, the spinner is dimmed to 30% and touchDisabled is attached again.
        /// </summary>
        void useAsTempInZoneCheckBoxChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                m_globalSwitchZoneSpinner.Alpha = 1f;
                m_globalSwitchZoneSpinner.Touch -= touchDisabled;
            }
            else
            {
                m_globalSwitchZoneSpinner.Alpha = 0.3f;
                m_globalSwitchZoneSpinner.Touch += touchDisabled;
            }
        }

        /// <summary>
        /// Keeps m_isSwitchLocal in step with the radio group, shows only the matching layout, and
        /// swaps the local button's text between its plain and checked strings.
        /// </summary>
        private void toggleBetweenLocalAndGlobalRadioButton(object sender, EventArgs e)
        {
            if (((RadioGroup)sender).CheckedRadioButtonId == m_globalControlRadioBtn.Id)
            {
                m_isSwitchLocal = false;
                m_globalLayout.Visibility = ViewStates.Visible;
                m_localLayout.Visibility = ViewStates.Gone;
                m_localControlRadioBtn.Text = Resources.GetString(Resource.String.component_switchLocal_button);
            }
            else
            {
                m_isSwitchLocal = true;
                m_globalLayout.Visibility = ViewStates.Gone;
                m_localLayout.Visibility = ViewStates.Visible;
                m_localControlRadioBtn.Text = Resources.GetString(Resource.String.component_switchLocal_button_checked);
            }
        }

        #region IOnItemSelectedListener implementation

        /// <summary>
        /// Runs for any of the three spinners. Position indexes the shared adapter, and the zone is
        /// then looked up again in the store by its id.
        /// </summary>
        public void OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            var targetZoneId = m_adapter[position].Id;
            // First throws if the adapter still lists a zone that is no longer in the store.
            var targetZone = Globals.CurrentZoneLogic.ItemStore.Items.First(z => z.Id == targetZoneId);
            var result = Globals.CurrentZoneLogic.CanAddComponentToZone(targetZone, m_component);
            // -1 means no message is needed, and only an Ok result leaves it at -1.
            int resid = -1;
            // Each rejection maps to its own message; for example TooManyOnOffComponent shows
            // zone_tooManyOnOff, and any unlisted result shows failureUncaught.
            switch (result)
            {
                case SaveComponentResult.TooManyComponentsInZone:
                    resid = Resource.String.admin_info_max_components_for_product;
                    break;
                case SaveComponentResult.TooManyOnOffComponent:
                    resid = Resource.String.zone_tooManyOnOff;
                    break;
                case SaveComponentResult.Ok:
                    break;
                default:
                    resid = Resource.String.failureUncaught;
                    break;
            }

            if (resid != -1)
            {
                var selectedZone = m_component.TemperatureSensorForZoneId != Guid.Empty ? 
                    Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_component.TemperatureSensorForZoneId) :
                    Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_component.ZoneId);
                // Restores the chosen spinner's selection from the component's stored zone ids,
                // which have not been changed yet, so a rejected zone is never the one saved.
                ((Spinner)parent).SetSelection(m_adapter.GetPosition(selectedZone), true);

                var fragmentTransaction = Activity.SupportFragmentManager.BeginTransaction();
                // A dialog already registered under this tag is shown again instead of creating a
                // second one.
                var dialog = Activity.SupportFragmentManager.FindFragmentByTag("frag_readonly_notice") as SellazaAlertDialogFragment 
                    ?? SellazaAlertDialogFragment.NewInstance(0, resid, Resource.String.dialogButton_ok);
                dialog.Show(fragmentTransaction, "frag_readonly_notice");
            }
            else
            {
                // On Ok all three spinners move to the same position, so SaveSettings can read the
                // choice from m_zoneSpinner whichever spinner the user used.
                m_globalSwitchZoneSpinner.SetSelection(position);
                m_localSwitchZoneSpinner.SetSelection(position);
                m_zoneSpinner.SetSelection(position);
            }
        }

        public void OnNothingSelected(AdapterView parent)
        { }

        #endregion

        /// <summary>
        /// Subscribes to add, update and remove events of both stores. OnPause removes exactly
        /// these six subscriptions, so the handlers run only while the fragment is resumed and are
        /// not attached twice.
        /// </summary>
        public override void OnResume()
        {
			base.OnResume();

			Globals.CurrentComponentLogic.ItemStore.ItemsRemoved += ComponentLogic_DataChanged;
			Globals.CurrentComponentLogic.ItemStore.ItemUpdated += ComponentLogic_DataChanged;
            Globals.CurrentComponentLogic.ItemStore.ItemsAdded += ComponentLogic_DataChanged;
			
            Globals.CurrentZoneLogic.ItemStore.ItemsRemoved += ZoneLogic_DataChanged;
			Globals.CurrentZoneLogic.ItemStore.ItemUpdated += ZoneLogic_DataChanged;
            Globals.CurrentZoneLogic.ItemStore.ItemsAdded += ZoneLogic_DataChanged;
		}

		public override void OnPause()
		{
            base.OnPause();

			Globals.CurrentComponentLogic.ItemStore.ItemsRemoved -= ComponentLogic_DataChanged;
			Globals.CurrentComponentLogic.ItemStore.ItemUpdated -= ComponentLogic_DataChanged;
            Globals.CurrentComponentLogic.ItemStore.ItemsAdded -= ComponentLogic_DataChanged;
			
            Globals.CurrentZoneLogic.ItemStore.ItemsRemoved -= ZoneLogic_DataChanged;
			Globals.CurrentZoneLogic.ItemStore.ItemUpdated -= ZoneLogic_DataChanged;
            Globals.CurrentZoneLogic.ItemStore.ItemsAdded -= ZoneLogic_DataChanged;
		}

        /// <summary>
        /// Works out whether anything changed, then adds the component to the selected zone and
        /// saves it. On any failure it shows a toast and rethrows to the caller.
        /// </summary>
        public void SaveSettings()
        {
            var needSave = false;
            if (m_component.Type == ComponentType.Nobox && m_component.ReverseOnOff != m_reverseOnOffCheckBox.Checked)
            {
                m_component.ReverseOnOff = m_reverseOnOffCheckBox.Checked;
                needSave = true;
            }
            if (m_component.ProductName == ComponentProductName.Switch)
            {
                needSave = shouldSaveSwitch();
            }
            else
            {                
                // When the component's zone is not in the store, storedZone is null and no zone
                // change is detected for a non-switch receiver.
                var storedZone = Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_component.ZoneId);
                // The stored zone object is compared with the zone at the plain spinner's
                // position; for example, a stored zone Kitchen and a spinner on Hall set needSave.
                if (storedZone != null && storedZone != m_adapter[m_zoneSpinner.SelectedItemPosition])
                {
                    needSave = true;
                }
            }

            if (m_nameChanged)
            {
                needSave = true;
            }

            if (needSave)
            {
                try
                {
                    // The target zone comes from m_zoneSpinner, which OnItemSelected keeps aligned
                    // with the switch spinners; both checkbox states and the current mode are
                    // passed along with it.
                    var targetZone = m_adapter[m_zoneSpinner.SelectedItemPosition];
                    var result = Globals.CurrentZoneLogic.TryAddComponentToZone(targetZone, m_component, m_globalTempChkBox.Checked, m_localTempChkBox.Checked, m_isSwitchLocal);
                    // Any result other than Ok becomes an exception, which skips the
                    // component save below.
                    if (result != SaveComponentResult.Ok)
                        throw new SellazaUnexpectedException("Failed to add component to zone");

                    Globals.CurrentComponentLogic.Save(m_component);

                }
                catch (Exception)
                {
                    Toast.MakeText(Activity, Resource.String.failureUncaught, ToastLength.Short).Show();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true when the stored mode, the temperature sensor flag or the chosen zone
        /// differs from what the screen shows.
        /// </summary>
        private bool shouldSaveSwitch()
        {
            var isStoredGlobal = m_component.ZoneId == Guid.Empty;
            // This is always the negation of isStoredGlobal, so exactly one of the two
            // branches below can match the stored mode.
            var isStoredLocal = m_component.ZoneId != Guid.Empty;
            var isStoredTempSensor = m_component.TemperatureSensorForZoneId != Guid.Empty;
            // Example: a stored empty ZoneId (global) with sensor zone Z1, the global checkbox
            // checked and global mode kept leave results false after the first block. If the user
            // then picks Z2, zoneId differs from currentTempSensorZoneId and the method returns
            // true.
            var zoneId = m_adapter[m_zoneSpinner.SelectedItemPosition].Id;
            var currentZoneId = m_component.ZoneId;
            var currentTempSensorZoneId = m_component.TemperatureSensorForZoneId;
            bool results = false;

            //This chunk is all about saving menu radiobutton to zone data.
            //When you change to global menu, local zone should reset its value 
            //and vise versa.
            if (isStoredGlobal && !m_isSwitchLocal) //Current Id should be global type.
            {
                //When user switched view, then change the checkbox values as well.
                //If checkbox have changed, we need to save this tempsensor change
                if (isStoredTempSensor == m_globalTempChkBox.Checked)
                {
                    results = false;
                }
                else { results = true; }
            }
            else if (isStoredLocal && m_isSwitchLocal) //Current Id should be local type.
            {
                //When user switched view, then change the checkbox values as well.
                //If checkbox have changed, we need to save this tempsensor change
                if (isStoredTempSensor == m_localTempChkBox.Checked)
                {
                    results = false;
                }
                else { results = true; }
            }
            else { results = true; } //Save global and user switched, local zone ids should be reset.

            //This is about checking if user have changed zone component.
            //whether it's local or global doesn't matter, only which zone it is.
            //Every switch component should have global and local dropdown populated.
            if(m_isSwitchLocal && zoneId != currentZoneId)
            {
                results = true;
            }
            else if(!m_isSwitchLocal && zoneId != currentTempSensorZoneId)
            {
                results = true;
            }

            return results;
        }

        private void ZoneLogic_DataChanged(object sender, DataStoreEventArgs<IZone> e)
        {
            // The work is posted to the UI thread because it touches views. The adapter gets a
            // fresh sorted list, and only the plain zone spinner is selected again.
            Activity.RunOnUiThread(() =>
            {
                m_adapter.SetData(Globals.CurrentZoneLogic.ItemStore.Items.OrderBy(z => z.Name).ToList());
                var selectedZone = m_component.TemperatureSensorForZoneId != Guid.Empty ?
                    Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_component.TemperatureSensorForZoneId) :
                    Globals.CurrentZoneLogic.ItemStore.Items.FirstOrDefault(z => z.Id == m_component.ZoneId);
                m_zoneSpinner.SetSelection(m_adapter.GetPosition(selectedZone));
            });
        }

        void ComponentLogic_DataChanged(object sender, DataStoreEventArgs<IComponent> e)
        {
            // Events that do not include this fragment's component are ignored. A removal closes
            // the hosting activity, an update only shows a toast, and anything else does nothing.
            if (!e.Items.Contains(m_component))
                return;

            switch (e.Action)
            {
                case DataStoreEventArgsType.Remove:
                    Activity.RunOnUiThread(() =>
                        {
                            Toast.MakeText(Activity, "Component removed", ToastLength.Short).Show();
                            Activity.Finish();
                        });
                    break;

                case DataStoreEventArgsType.Update:
                    Activity.RunOnUiThread(() =>
                        {
                            Toast.MakeText(Activity, "Component updated", ToastLength.Short).Show();
                        });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The component object and the on-screen name change right away, while the store save
        /// waits for SaveSettings.
        /// </summary>
        public void ChangeName(string name)
        {
            m_component.Name = name;
            m_nameTxt.Text = string.Format(Resources.GetString(Resource.String.deviceInfo_namePlaceholder), m_component.Name);
            m_nameChanged = true;
        }
    }
}

/*
 * Hosts the settings screen inside PreferencesActivity. It loads the preferences XML and keeps
 * references to the away-override, licenses and internet preferences, so the activity can update
 * their summaries. It also handles clicks on the licenses and internet entries. SetValues, which
 * the activity calls on resume and after a save, fills the read-only info entries from the active
 * hub and the app. It also removes entries that the hub's software version does not support. The
 * internet switch writes to the current hub logic only on a local connection; on a global one the
 * switch is reset and a toast is shown.
 */
using System;
using Android.Content;
using Android.Support.V7.Preferences;
using Sellaza.AndroidUI.Classes;
using Android.Widget;
using System.Text;
using Common;
using Sellaza.AndroidUI.Activities;

namespace Sellaza.AndroidUI
{
    class PreferenceFragment : PreferenceFragmentCompat
    {
        /// <summary>
        /// Owning activity, used as the context for the toast and the licenses intent.
        /// </summary>
        readonly PreferencesActivity _preferencesActivity;
        /// <summary>
        /// The three public preferences stay null until OnCreatePreferences runs;
        /// PreferencesActivity reads m_awayOverridePreference in OnResume,
        /// OnSharedPreferenceChanged and OnDestroy.
        /// </summary>
        public TimeSpanChooserDialogPreference m_awayOverridePreference;
        public Preference m_licensesPreference;
        public Preference m_internetPreference;

        /// <summary>
        /// The activity is passed in because the fragment needs it for toasts and intents.
        /// </summary>
        public PreferenceFragment(PreferencesActivity preferencesActivity)
        {
            _preferencesActivity = preferencesActivity;
        }

        /// <summary>
        /// Loads the preferences XML, keeps the preferences the activity and the handlers use,
        /// and shows the hub's internet access on its switch.
        /// </summary>
        public override void OnCreatePreferences(Android.OS.Bundle savedInstanceState, string rootKey)
        {
            SetPreferencesFromResource(Resource.Xml.preferences, rootKey);
            m_awayOverridePreference = (TimeSpanChooserDialogPreference)FindPreference(SettingsManager.PREF_KEY_AWAY_OVERRIDE);
            m_licensesPreference = FindPreference("pref_licenses");
            m_internetPreference = FindPreference("pref_internet");
            ((TwoStatePreference)m_internetPreference).Checked = BusinessLogic.Globals.CurrentHubLogic.AllowInternetAccess;

            // FindPreference returns null for a key that is absent, so the XML must define both
            // keys before these handlers can be attached.
            m_licensesPreference.PreferenceClick += m_licensesPreference_PreferenceClick;
            m_internetPreference.PreferenceClick += m_internetPreference_PreferenceClick;
        }

        /// <summary>
        /// The switch toggles itself before this click event fires, so pref.Checked already holds
        /// the value the user just chose.
        /// </summary>
        private void m_internetPreference_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            var pref = (TwoStatePreference)sender;
            if (pref != null)
            {

                // Internet access can only be changed over a local connection. On a global
                // endpoint the switch is set back to the hub's current value, and a toast explains
                // the refusal.
                if (!App.Instance.Core.EndPoint.Global)
                {
                    BusinessLogic.Globals.CurrentHubLogic.AllowInternetAccess = pref.Checked;
                }
                else
                {
                    ((TwoStatePreference)m_internetPreference).Checked = BusinessLogic.Globals.CurrentHubLogic.AllowInternetAccess;
                    Toast.MakeText(_preferencesActivity, Resource.String.internet_pref_disallowed, ToastLength.Short).Show();
                }
            }
        }

        /// <summary>
        /// Opens the open-source licenses screen on top of the settings activity.
        /// </summary>
        private void m_licensesPreference_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            Intent intent = new Intent(_preferencesActivity, typeof(OssLicensesActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Fills the summaries of the info preferences from the active hub and the app. The lookups
        /// are not null-checked, except for encryptionKeyPref before its removal, so each key must
        /// exist in the preferences XML.
        /// </summary>
        public void SetValues()
        {
            // With no active hub, every hub-derived summary is cleared instead.
            var hub = BusinessLogic.Globals.ActiveHub;

            Preference serialNumberPref = FindPreference("pref_idcode");
            Preference hardwareVersionPref = FindPreference("pref_hwversion");
            Preference softwareVersionPref = FindPreference("pref_swversion");
            Preference productionDatePref = FindPreference("pref_productiondate");
            Preference hubCommandSetVersionPref = FindPreference("pref_hubcmdver");
            Preference appCommandSetVersionPref = FindPreference("pref_appcmdver");
            Preference connectionTypePref = FindPreference("pref_connectiontype");
            Preference buildNumberPref = FindPreference("pref_buildnumber");
            Preference encryptionKeyPref = FindPreference("pref_encryptionkey");

            if (hub != null)
            {
                serialNumberPref.Summary = hub.Snr.GetFormattedSerialNumber();
                softwareVersionPref.Summary = hub.SoftwareVersion;
                hardwareVersionPref.Summary = hub.HardwareVersion;
                // Formatted as two-digit day, two-digit month and four-digit year, separated by
                // dots.
                productionDatePref.Summary = hub.ProductionDate.ToString("dd.MM.yyyy");

                hubCommandSetVersionPref.Summary = App.Instance.HubCommandSetVersion;
                // Any ConnectionType other than "local" shows the global label.
                connectionTypePref.Summary = App.Instance.ConnectionType == "local" ? Resources.GetString(Resource.String.connection_mode_local) : Resources.GetString(Resource.String.connection_mode_global);

                var context = Context.ApplicationContext;
                // The build number is this app package's version name from the package manager,
                // not a hub value.
                buildNumberPref.Summary = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;

                // SoftwareVersion must parse as an integer or int.Parse throws. Below 66, the
                // internet switch and the encryption key entry are removed from their categories;
                // otherwise the stored client key is shown. Example: "65" removes both entries,
                // while "66" shows the key.
                if (int.Parse(hub.SoftwareVersion) < 66)
                {
                    //GSM INTERNET DISABLED
                    PreferenceCategory appSetting = (PreferenceCategory)FindPreference("pref_app_settings");
                    appSetting.RemovePreference(m_internetPreference);

                    //CLIENT KEY NOT SUPPORTED
                    if (encryptionKeyPref != null)
                    {
                        PreferenceCategory hubSetting = (PreferenceCategory)FindPreference("pref_hub_settings");
                        hubSetting.RemovePreference(encryptionKeyPref);
                    }
                }
                else
                {
                    // The client key comes from settings, decoded from its stored Base64 form.
                    byte[] clientKey = SettingsManager.Instance.GetClientKey(Context);
                    encryptionKeyPref.Summary = GetEncryptionKeyString(clientKey);
                }
            }
            else
            {
                serialNumberPref.Summary = "";
                softwareVersionPref.Summary = "";
                hardwareVersionPref.Summary = "";
                productionDatePref.Summary = "";
                hubCommandSetVersionPref.Summary = "";
                connectionTypePref.Summary = "";
                buildNumberPref.Summary = "";
            }
            // Set whether or not a hub is active, since this value comes from the app rather than
            // the hub.
            appCommandSetVersionPref.Summary = App.Instance.AppCommandSetVersion;
        }

        /// <summary>
        /// Formats the key as lowercase two-digit hex, with " - " after every four bytes. Example:
        /// bytes 01 02 0A FF 10 give "01020aff - 10".
        /// </summary>
        private string GetEncryptionKeyString(byte[] clientKey)
        {
            StringBuilder sb = new StringBuilder(clientKey.Length * 2);

            for (int i = 0; i < clientKey.Length; i++)
            {
                if (i % 4 == 0 && i > 0)
                {
                    sb.Append(" - ");
                }

                sb.AppendFormat("{0:x2}", clientKey[i]);
            }
            return sb.ToString();
        }
    }
}

/*
 * Stores the app's settings in the default shared preferences, through a singleton with typed read
 * and write helpers and accessor methods for the setting keys. Reads return a default when a key
 * is missing: false, an empty string, -1 or a per-setting value. Each write removes the key, puts
 * the new value and commits synchronously. Init stores the context used by the two
 * SettingsManagerBase overrides that take none, and applies the XML defaults. The hub endpoint is
 * kept as separate IP, port and serial number entries that GetEndPoint reassembles, and the client
 * key is kept as Base64 text.
 */
using System;
using System.Net;
using Android.Content;
using Android.Support.V7.Preferences;
using Android.Util;
using Sellaza.AndroidUI.Classes.UI.Util;
using Communication;
using Android;
using Common;

namespace Sellaza.AndroidUI
{
    public class SettingsManager : SettingsManagerBase
    {
        /// <summary>
        /// Created by the static initializer; the private constructor makes it the only instance.
        /// </summary>
        private static readonly SettingsManager _instance = new SettingsManager();

        public static SettingsManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// These strings are the names stored in shared preferences, so changing one orphans data
        /// already saved under the old name. PreferencesActivity switches on
        /// PREF_KEY_AWAY_OVERRIDE.
        /// </summary>
        public const string PREF_KEY_HUB_SNR = "pref_hubsnr";
        public const string PREF_KEY_IP = "pref_serverip";
        public const string PREF_KEY_PORT = "pref_serverport";
        public const string PREF_KEY_CONFIGURED = "pref_configured";
        public const string PREF_KEY_KEEP_ALIVE = "pref_keepalive";
        public const string PREF_KEY_OFFLINE_MODE = "pref_offlinemode";
        public const string PREF_KEY_AWAY_OVERRIDE = "pref_awayoverride";
        public const string PREF_KEY_FRONT_PAGE_WARNING = "pref_frontpagewarning";
        public const string PREF_KEY_FIRST_LAUNCH = "pref_firstlaunch";
        public const string PREF_KEY_PROGRAM_EDITOR_SHOW_COUNT = "pref_programeditorshowcount";
        public const string PREF_KEY_CLIENT_KEY = "pref_clientkey";
        public const string PREF_KEY_NOTIFY_ENCRYPTION = "pref_notifyencryption";
        public const string PREF_KEY_LAST_ACTIVE_MAIN_PAGE = "pref_currentpage";
        public const string PREF_KEY_SEEN_OVERRIDE_TOAST_BEFORE = "pref_seentoastbefore";
        public const string PREF_KEY_SEEN_VERSION_POP_UP_BEFORE = "pref_versionpopup";
        public const string PREF_KEY_HAS_ACCEPTED_GDPR_TERMS = "pref_hasacceptedgdpr";

        /// <summary>
        /// Set by Init; only the context-free overrides use it, while the other methods take their
        /// own context.
        /// </summary>
        private Context m_context;

        private SettingsManager()
        {
        }

        public void Init(Context c)
        {
            this.m_context = c;
            // With readAgain false, the XML defaults are applied only if they have not been
            // applied before, and they never overwrite values already present.
            PreferenceManager.SetDefaultValues(c, Resource.Xml.preferences, false);
        }

        /// <summary>
        /// Returns defaultValue, -1 unless given, when the key is missing.
        /// </summary>
        protected int GetIntSetting(Context c, string key, int defaultValue = -1)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            return prefs.GetInt(key, defaultValue);
        }

        /// <summary>
        /// Override for SettingsManagerBase that reads through the context saved in Init; m_context
        /// stays null until Init has run.
        /// </summary>
        protected override string GetStringSetting(string key)
        {
            return GetStringSetting(m_context, key);
        }

        protected string GetStringSetting(Context c, string key)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            // A missing key reads as an empty string.
            return prefs.GetString(key, string.Empty);
        }

        protected bool GetBoolSetting(Context c, string key)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            return prefs.GetBoolean(key, false);
        }

        protected override void SaveSetting(string name, string value)
        {
            SaveSetting(m_context, name, value);
        }

        /// <summary>
        /// Within one edit all removals are applied before puts, so the key ends up holding the new
        /// value. Commit writes synchronously on the calling thread and returns a success flag.
        /// </summary>
        protected void SaveSetting(Context c, string name, string value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(c).Edit();
            editor.Remove(name);
            editor.PutString(name, value);
            editor.Commit();
        }

        protected void SaveSetting(Context c, string name, float value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(c).Edit();
            editor.Remove(name);
            editor.PutFloat(name, value);
            editor.Commit();
        }

        protected void SaveSetting(Context c, string name, int value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(c).Edit();
            editor.Remove(name);
            editor.PutInt(name, value);
            editor.Commit();
        }

        protected void SaveSetting(Context c, string name, bool value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(c).Edit();
            editor.Remove(name);
            editor.PutBoolean(name, value);
            editor.Commit();
        }

        public void SetConfigured(Context c, bool value)
        {
            SaveSetting(c, PREF_KEY_CONFIGURED, value);
        }

        public bool GetConfigured(Context c)
        {
            return GetBoolSetting(c, PREF_KEY_CONFIGURED);
        }

        public void SetServerPort(Context c, int value)
        {
            SaveSetting(c, PREF_KEY_PORT, value);
        }

        public int GetServerPort(Context c)
        {
            // 27779 is used when no port is stored; SetEndPoint writes the same port back when the
            // endpoint is cleared.
            return GetIntSetting(c, PREF_KEY_PORT, 27779);
        }

        public void SetEndPoint(Context c, Common.EndPoint endPoint)
        {
            // A null endpoint clears the IP and serial number and resets the port, so a later
            // GetEndPoint returns null.
            if (endPoint == null)
            {
                SetHubIP(c, string.Empty);
                SetHubSerialNumber(c, string.Empty);
                SetServerPort(c, 27779);
                return;
            }
            // The address and port are read through the IPEndPoint view and stored as separate
            // keys, which GetEndPoint reassembles.
            SetHubIP(c, ((IPEndPoint)endPoint).Address.ToString());
            SetHubSerialNumber(c, endPoint.HubSn);
            SetServerPort(c, ((IPEndPoint)endPoint).Port);
        }

        public void SetClientKey(Context c, byte[] clientKey)
        {
            // Android's Base64 Default flag inserts line breaks in long output; Base64.Decode in
            // GetClientKey accepts them.
            SaveSetting(c, PREF_KEY_CLIENT_KEY, Base64.EncodeToString(clientKey, Base64Flags.Default));
        }

        public Common.EndPoint GetEndPoint(Context c)
        {
            try
            {
                string hubSn = GetHubSerialNumber(c);

                // The serial "DEMOMODE" selects a demo endpoint without reading the IP or port.
                if (hubSn.Equals("DEMOMODE"))
                {
                    return new DemoModeEndPoint();
                }

                IPAddress ip = GetHubIP(c);
                // If the stored IP does not parse, ip is null and ip.ToString() throws, which the
                // catch turns into null like any other failure here. An invalid serial number also
                // gives null.
                if (string.IsNullOrEmpty(ip.ToString()) || !hubSn.IsValidSerialNumber())
                {
                    return null;
                }
                // Built from the parsed IP, the stored or default port and the serial number.
                return new Common.EndPoint(ip, GetServerPort(c), hubSn);
            }
            catch
            {
                return null;
            }
        }

        public byte[] GetClientKey(Context c)
        {
            string clientKey = GetStringSetting(c, PREF_KEY_CLIENT_KEY);
            // Reverses SetClientKey by decoding the stored Base64 text back to the key bytes; text
            // that is not valid Base64 makes Decode throw.
            return Base64.Decode(clientKey, Base64Flags.Default);
        }

        public void SetKeepAlive(Context c, bool value)
        {
            SaveSetting(c, PREF_KEY_KEEP_ALIVE, value);
        }

        public bool GetKeepAlive(Context c)
        {
            return GetBoolSetting(c, PREF_KEY_KEEP_ALIVE);
        }

        public void SetOfflineMode(Context c, bool value)
        {
            SaveSetting(c, PREF_KEY_OFFLINE_MODE, value);
        }

        public bool GetOfflineMode(Context c)
        {
            return GetBoolSetting(c, PREF_KEY_OFFLINE_MODE);
        }

        private void SetHubSerialNumber(Context c, string value)
        {
            SaveSetting(c, PREF_KEY_HUB_SNR, value);
        }

        private string GetHubSerialNumber(Context c)
        {
            return GetStringSetting(c, PREF_KEY_HUB_SNR);
        }

        private void SetHubIP(Context c, string value)
        {
            SaveSetting(c, PREF_KEY_IP, value);
        }

        private IPAddress GetHubIP(Context c)
        {
            IPAddress ip;
            // If the parse fails, ip stays null and null is returned.
            IPAddress.TryParse(GetStringSetting(c, PREF_KEY_IP), out ip);
            return ip;
        }

        public void SetDefaultAwayOverrideLength(Context c, int value)
        {
            SaveSetting(c, PREF_KEY_AWAY_OVERRIDE, value);
        }

        /// <summary>
        /// Reads the key SetDefaultAwayOverrideLength writes, which holds minutes; -1 means not set.
        /// </summary>
        public int GetDefaultAwayOverrideLength(Context c)
        {
            return GetIntSetting(c, PREF_KEY_AWAY_OVERRIDE, -1);
        }

        public void SetShowFrontPageWarnings(Context c, bool value)
        {
            SaveSetting(c, PREF_KEY_FRONT_PAGE_WARNING, value);
        }

        public bool GetShowFrontPageWarnings(Context c)
        {
            return GetBoolSetting(c, PREF_KEY_FRONT_PAGE_WARNING);
        }

        public void SetIsFirstLaunch(Context c, bool value)
        {
          // Stores the flag that GetIsFirstLaunch reads; storing false ends the first-launch
          // state.
          SaveSetting(c, PREF_KEY_FIRST_LAUNCH, value);
        }

        public void SetNotifyEncryption(Context c, bool value)
        {
            SaveSetting(c, PREF_KEY_NOTIFY_ENCRYPTION, value);
        }

        public bool GetIsFirstLaunch(Context c)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            // A missing key reads as true, so a fresh install counts as a first launch until
            // SetIsFirstLaunch stores false.
            return prefs.GetBoolean(PREF_KEY_FIRST_LAUNCH, true);
        }

        public bool GetNotifyEncryption(Context c)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            // A missing key reads as true, so the encryption notice is enabled until false is
            // stored.
            return prefs.GetBoolean(PREF_KEY_NOTIFY_ENCRYPTION, true);
        }

        public void SetProgramEditorShowCount(Context c, int count)
        {
            SaveSetting(c, PREF_KEY_PROGRAM_EDITOR_SHOW_COUNT, count);
        }

        public int GetProgramEditorShowCount(Context c)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            // Counts start at 0 when nothing is stored.
            return prefs.GetInt(PREF_KEY_PROGRAM_EDITOR_SHOW_COUNT, 0);
        }

        public int GetMainViewPage(Context c)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            // Page 0 is used when no page has been saved.
            return prefs.GetInt(PREF_KEY_LAST_ACTIVE_MAIN_PAGE, 0);
        }

        public void SetMainViewPage(Context c, int page)
        {
            SaveSetting(c, PREF_KEY_LAST_ACTIVE_MAIN_PAGE, page);
        }

        public float GetLastRunAppVersion(Context c)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            // Returns 0 until SetLastRunAppVersion has stored a version under the version pop-up
            // key.
            return prefs.GetFloat(PREF_KEY_SEEN_VERSION_POP_UP_BEFORE, 0f);
        }

        public void SetLastRunAppVersion(Context c, float version)
        {
            SaveSetting(c, PREF_KEY_SEEN_VERSION_POP_UP_BEFORE, version);
        }

        public bool GetSeenOverrideToastBefore(Context c)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            return prefs.GetBoolean(PREF_KEY_SEEN_OVERRIDE_TOAST_BEFORE, false);
        }

        /// <summary>
        /// Takes no value; it only ever records true.
        /// </summary>
        public void SetSeenOverrideToastBefore(Context c)
        {
            SaveSetting(c, PREF_KEY_SEEN_OVERRIDE_TOAST_BEFORE, true);
        }

        public bool GetHasAcceptedGdprTerms(Context c)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(c);
            return prefs.GetBoolean(PREF_KEY_HAS_ACCEPTED_GDPR_TERMS, false);
        }

        /// <summary>
        /// Takes no value; it only ever records true, so acceptance stays stored once set.
        /// </summary>
        public void SetHasAcceptedGdprTerms(Context c)
        {
            SaveSetting(c, PREF_KEY_HAS_ACCEPTED_GDPR_TERMS, true);
        }
    }
}

/*
 * Builds help-page addresses for screens of the application. Each static property passes its own
 * fixed page number and the shared CurrentLanguage to GetUrl, which formats both into one query
 * string. Nothing is cached, so a change to CurrentLanguage affects every property read after it.
 */
namespace SharedUtils
{
    public static class UserGuideUrls
    {
        /// <summary>
        /// The enum's numeric values, not its names, go into the address, so renumbering a member
        /// changes which language page is requested.
        /// </summary>
        public enum LanguageCode
        {
            Norwegian = 1,
            English = 2,
            Swedish = 9,
            Russian = 13,
            Finnish = 14,
            Danish = 15
        }

        /// <summary>
        /// Shared by every property and read on each access; it defaults to English, which gives
        /// LanguageID=2.
        /// </summary>
        public static LanguageCode CurrentLanguage = LanguageCode.English;

        public static string UserGuideHome
        {
            get { return GetUrl(344, CurrentLanguage); }
        }

        public static string MainScreen
        {
            get { return GetUrl(340, CurrentLanguage); }
        }

        public static string SettingsScreen
        {
            get { return GetUrl(377, CurrentLanguage); }
        }

        public static string ZoneSettings
        {
            get { return GetUrl(360, CurrentLanguage); }
        }

        public static string WeekProgram
        {
            get { return GetUrl(364, CurrentLanguage); }
        }

        public static string UnitInfo
        {
            get { return GetUrl(392, CurrentLanguage); }
        }

        public static string AddUnitManualAdd
        {
            get { return GetUrl(356, CurrentLanguage); }
        }

        public static string AddUnitAutosearch
        {
            get { return GetUrl(357, CurrentLanguage); }
        }

        public static string SystemSetup
        {
            get { return GetUrl(353, CurrentLanguage); }
        }

        public static string AddingUnits
        {
            get { return GetUrl(355, CurrentLanguage); }
        }

        public static string Overrides
        {
            get { return GetUrl(341, CurrentLanguage); }
        }

        public static string LocalOverrides
        {
            get {return GetUrl(403, CurrentLanguage); }
        }

        public static string ConfiguringUnits
        {
            get { return GetUrl(359, CurrentLanguage);}
        }

        public static string PrivacyPolicy
        {
            get { return GetUrl(401, CurrentLanguage);}
        }

        /// <summary>
        /// Formats pageId and the enum's integer value into the query. For example, pageId 340 with
        /// Swedish yields ID=340&amp;LanguageID=9. A value cast to LanguageCode that no member
        /// defines passes through as its raw number.
        /// </summary>
        private static string GetUrl(int pageId, LanguageCode languageCode)
        {
            return string.Format("https://help.heatingvendor.example/Pages/StandardPage.aspx?ID={0}&LanguageID={1}", pageId, (int)languageCode);
        }
    }
}

/*
 * Shows the settings screen. OnCreate adds a PreferenceFragment to the layout and sets a custom
 * action bar title. The framework state handler is called in each lifecycle step, and the activity
 * closes when its create or resume check fails. While resumed, the activity listens for shared
 * preference changes. A change to the away-override key updates that preference's summary, stores
 * the length on the active hub, saves the hub and the setting, and refreshes the fragment's
 * values. The home and help menu items start MainActivity or HelpActivity and then finish this
 * activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Preferences;
using Android.Util;
using Android.Views;
using Android.Widget;
using BusinessLogic;
using Communication;
using Globals = BusinessLogic.Globals;
using Sellaza.AndroidUI.Classes.UI.Util;
using SharedUtils;
using Android.Support.V7.App;

namespace Sellaza.AndroidUI
{
    /// <summary>
    /// NoHistory keeps the activity off the back stack, so navigating away from it finishes it.
    /// </summary>
    [Activity(Label = "Prefs", NoHistory = true)]
    internal class PreferencesActivity : AppCompatActivity, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        private const string TAG = "SellazaEnergy.Prefs";
        private ISharedPreferences m_prefs;
        private FrameworkStateHandler frameworkStateHandler;
        private PreferenceFragment prefFrag = null;

        /// <summary>
        /// Registered in OnResume and unregistered in OnPause, so it runs only while the screen is
        /// in front. The method contains no await, so it runs to the end on the calling thread.
        /// </summary>
        public async void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            switch (key)
            {
                case SettingsManager.PREF_KEY_AWAY_OVERRIDE:
                    // The stored value is in minutes, with -1 as the fallback. Example: 1500
                    // minutes is a span of 1 day and 1 hour, so the summary is formatted with 1
                    // and 1.
                    var awayOverrideTime = TimeSpan.FromMinutes(sharedPreferences.GetInt(key, -1));

                    prefFrag.m_awayOverridePreference.Summary = string.Format(Resources.GetString(Resource.String.pref_away_override_string),
                        awayOverrideTime.Days, awayOverrideTime.Hours);
                    // With no active hub (as OnResume allows) there is no hub to save the length to.
                    if (BusinessLogic.Globals.ActiveHub == null)
                        break;
                    // The hub keeps whole minutes; the cast drops any fraction.
                    BusinessLogic.Globals.ActiveHub.DefaultAwayOverrideLength = (int)awayOverrideTime.TotalMinutes;
                    Log.Info(TAG, $"Saving away override length: {BusinessLogic.Globals.ActiveHub.DefaultAwayOverrideLength}");
                    try
                    {
                        // The hub is saved before the local setting, so a failed save leaves the
                        // setting unchanged. The toast below then shows and the exception is
                        // rethrown.
                        Globals.CurrentHubLogic.Save(BusinessLogic.Globals.ActiveHub);
                        SettingsManager.Instance.SetDefaultAwayOverrideLength(this,
                            BusinessLogic.Globals.ActiveHub.DefaultAwayOverrideLength);

                        // SetValues is run on the UI thread because it updates preference views.
                        RunOnUiThread(prefFrag.SetValues);
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(this, Resource.String.preferences_saving_failed, ToastLength.Short).Show();
                        throw;
                    }
                    break;

                default:
                    Log.Info(TAG, "Unknown preference key.");
                    break;
            }
        }

        /// <summary>
        /// prefFrag is created before any early exit, so later lifecycle methods that read it see a
        /// non-null fragment.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_preferences);

            // Display the fragment as the main content.
            prefFrag = new PreferenceFragment(this);

            // Finish only schedules the close; execution continues to the setup below.
            if (Intent.GetBooleanExtra("exit", false))
            {
                Finish();
            }

            frameworkStateHandler = new FrameworkStateHandler(this);
            // Calling Finish inside OnCreate makes Android go straight to OnDestroy, skipping
            // OnStart, OnResume and OnPause. That is why returning here before m_prefs is set is
            // allowed.
            if (!frameworkStateHandler.OnCreate())
            {
                Finish();
                return;
            }

            // Commit is asynchronous; OnResume relies on the fragment having created its
            // preferences by the time the activity resumes.
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.frameLayout, prefFrag).Commit();

            // Get sharedPref
            m_prefs = PreferenceManager.GetDefaultSharedPreferences(this);

            // Set up action bar
            var custom = LayoutInflater.Inflate(Resource.Layout.title_bar_title, null);
            custom.FindViewById<TextView>(Resource.Id.topBarTitle).Text = Resources.GetString(
                Resource.String.preferences_title);

            SupportActionBar.SetDisplayShowCustomEnabled(true);
            SupportActionBar.CustomView = Util.ChangeFonts(custom);

            // The title is cleared so only the custom title view is shown.
            SupportActionBar.Title = "";
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            Console.WriteLine(10);
            Util.ChangeFonts(FindViewById<ViewGroup>(Android.Resource.Id.Content));
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Up navigation returns to MainActivity. ClearTop closes the activities above an
            // existing instance instead of stacking a new copy.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Intent i = new Intent(this, typeof(MainActivity));
                i.AddFlags(ActivityFlags.ClearTop);
                StartActivity(i);
                Finish();
                return true;
            }

            // Opens help at the settings screen's guide page, in the language MainApplication
            // chose.
            if (item.ItemId == Resource.Id.menu_help)
            {
                var intent = new Intent(this, typeof(HelpActivity));
                intent.PutExtra("url", UserGuideUrls.SettingsScreen);
                StartActivity(intent);
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnStart()
        {
            base.OnStart();

            frameworkStateHandler.OnStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // A failed resume check finishes the activity before the listener is registered or any
            // summary is set.
            if (!frameworkStateHandler.OnResume())
            {
                Finish();
                return;
            }

            m_prefs.RegisterOnSharedPreferenceChangeListener(this);

            if (BusinessLogic.Globals.ActiveHub != null)
            {
                // Integer division drops leftover minutes. Example: 1530 minutes gives 25 hours,
                // so 1 day and 1 hour, and the 30 minutes are not shown.
                var totalHours = BusinessLogic.Globals.ActiveHub.DefaultAwayOverrideLength / 60;
                var days = totalHours / 24;

                prefFrag.m_awayOverridePreference.Summary =
                    string.Format(Resources.GetString(Resource.String.pref_away_override_string),
                        days,
                        totalHours % 24);
                // Info values are filled only when a hub is active; otherwise the entries keep
                // their XML state.
                prefFrag.SetValues();
            }
        }

        /// <summary>
        /// Unregisters the listener added in OnResume, so preference changes made while paused do
        /// not reach this activity.
        /// </summary>
        protected override void OnPause()
        {
            frameworkStateHandler.OnPause();

            m_prefs.UnregisterOnSharedPreferenceChangeListener(this);
            base.OnPause();
        }

        protected override void OnStop()
        {
            frameworkStateHandler.OnStop();
            base.OnStop();
        }

        /// <summary>
        /// Disposes the away-override preference's managed wrapper after the base destroy; the null
        /// check covers a fragment that never created its preferences.
        /// </summary>
        protected override void OnDestroy()
        {
            frameworkStateHandler.OnDestroy();
            base.OnDestroy();

            if (prefFrag.m_awayOverridePreference != null)
            {
                prefFrag.m_awayOverridePreference.Dispose();
            }
        }

        /// <summary>
        /// Inflates the help menu, then passes the menu to the framework state handler before the
        /// base call.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.helpmenu, menu);

            frameworkStateHandler.OnCreateOptionsMenu(menu);

            return base.OnCreateOptionsMenu(menu);
        }
    }
}

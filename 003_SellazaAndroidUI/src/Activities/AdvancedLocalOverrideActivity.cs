/*
 * Runs a dialog-style flow that creates an override for one zone, whose id and name come from the
 * intent; an empty zone id logs and closes the activity. It starts on a mode-choice fragment.
 * ChooseMode stores the mode and swaps in the main fragment. From there, "constant" and "now"
 * build the override at once, while "from/to" and "timer" open a further fragment and later hand
 * back a built override through CreateOverride. Each path ends by passing the override to
 * Globals.CurrentOverrideLogic and finishing. Lifecycle calls go to a FrameworkStateHandler, and a
 * false result from its OnCreate or OnResume closes the activity.
 */
using System;

using system = global::System;
using systemIO = global::System.IO;
using systemLinq = global::System.Linq;
using systemText = global::System.Text;
using systemThreading = global::System.Threading;
using systemThreadingTasks = global::System.Threading.Tasks;
using systemGlobalization = global::System.Globalization;

using app = global::Android.App;
using content = global::Android.Content;
using runtime = global::Android.Runtime;
using views = global::Android.Views;
using widget = global::Android.Widget;
using os = global::Android.OS;
using lang = global::Android.Runtime;
using graphics = global::Android.Graphics;
using deviceData = global::Android.Provider;
using support = global::Android.Support.V4.App;
using util = global::Android.Util;
using text = global::Android.Text;

using Android.Views.Animations;

using Common;
using BusinessLogic;
using Communication;
using Globals = BusinessLogic.Globals;

using Sellaza.AndroidUI.Fragments.AdvancedOverride;

namespace Sellaza.AndroidUI.Activities
{
    [app.Activity(
        Theme = "@style/Sellaza.Theme.Dialog",
        ExcludeFromRecents = false,
        Label = "",
        ConfigurationChanges = content.PM.ConfigChanges.Orientation | content.PM.ConfigChanges.ScreenSize)]
    public class AdvancedLocalOverrideActivity : support.FragmentActivity,
        Interfaces.IAdvancedLocalOverrideActivity
        ,Interfaces.IAdvancedOverrideActivity
    {
        private const string TAG = "SellazaEnergy.AdvancedLocalOverride";
        private const string tag_main = "main_frag";
        private const string tag_fromTo = "fromTo_frag";
        private const string tag_timer = "timer_frag";

        /// <summary>
        /// Set by ChooseMode, or restored from the saved bundle, and read by every method that
        /// builds an override or opens a detail fragment.
        /// </summary>
        private OverrideMode m_mode;
        /// <summary>
        /// Assigned only after the empty-GUID check, so every override built here targets a
        /// non-empty zone id.
        /// </summary>
        private Guid m_zoneId;
        private string m_zoneName;

        private FrameworkStateHandler frameworkStateHandler;

        protected override void OnCreate(os.Bundle bundle)
        {
            base.OnCreate(bundle);

            // The handler is created and asked first, so a refusal finishes the activity before
            // any layout is inflated or intent data is read.
            frameworkStateHandler = new FrameworkStateHandler(this);
            if (!frameworkStateHandler.OnCreate())
            {
                Finish();
                return;
            }

            this.SetContentView(Resource.Layout.advancedoverride);

            var zoneId = this.Intent.GetGuidExtra("zoneId");
            m_zoneName = this.Intent.GetStringExtra("zoneName");

            if (zoneId == Guid.Empty)
            {
                util.Log.Info(TAG, "Activity was started with an invalid argument (zoneId)");
                Finish();
                return;
            }

            var helpButton = FindViewById<widget.ImageButton>(Resource.Id.helpButton);
            // The help button opens HelpActivity on the overrides user-guide page.
            helpButton.Click += (object sender, EventArgs args) =>
                {
                    var intent = new content.Intent(this, typeof(HelpActivity));
                    intent.PutExtra("url", SharedUtils.UserGuideUrls.Overrides);
                    this.StartActivity(intent);
                };

            this.m_zoneId = zoneId;

            var root = FindViewById<views.ViewGroup>(Android.Resource.Id.Content);
            root.ChangeFonts();

            // After recreation the fragment manager restores the fragments itself, and adding the
            // first one again would stack a duplicate. The zone fields are read from the intent
            // before this check, so they are set in both cases; the chosen mode comes from the
            // saved state.
            if (bundle != null)
            {
                // Reads back the int written in OnSaveInstanceState, so a fragment restored after
                // recreation still sees the mode chosen earlier.
                m_mode = (OverrideMode)bundle.GetInt("mode");
                return;
            }

            // The first screen is the mode chooser, given the zone name for display. It is tagged
            // tag_main and put on the back stack, so OnBackPressed always finds at least this
            // entry.
            var ft = SupportFragmentManager.BeginTransaction();
            var fragment = AdvancedLocalOverrideModeFragment.NewInstance();
            fragment.setZoneName(this.m_zoneName);
            ft.Replace(Resource.Id.content, fragment, tag_main);
            ft.AddToBackStack(tag_main);
            ft.Commit();
        }

        protected override void OnSaveInstanceState(os.Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The enum is stored as an int, and OnCreate casts it back when the bundle is not
            // null.
            outState.PutInt("mode", (int)m_mode);
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!frameworkStateHandler.OnResume())
            {
                Finish();
                return;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Pause calls the base class first and the handler second, while OnDestroy below uses
            // the reverse order.
            frameworkStateHandler.OnPause();
        }

        protected override void OnDestroy()
        {
            frameworkStateHandler.OnDestroy();
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // Reads the tag of the topmost back-stack entry. Example: mode chosen, then timer
            // picked gives the stack main, main, timer. The first Back pops the timer screen. The
            // second Back sees main and finishes, so it does not return to the mode chooser.
            var lastFragmentName = SupportFragmentManager.GetBackStackEntryAt(SupportFragmentManager.BackStackEntryCount - 1).Name;

            if (lastFragmentName == tag_fromTo || lastFragmentName == tag_timer)
            {
                SupportFragmentManager.PopBackStack();
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Rotation and screen-size changes are declared in the Activity attribute, so they arrive
        /// here instead of recreating the activity. Only the base handling runs.
        /// </summary>
        public override void OnConfigurationChanged(content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        // IAdvancedLocalOverrideActivity

        public void ChooseMode(OverrideMode mode)
        {
            // The mode must be stored before the main fragment appears, because the later choices
            // read m_mode. The main fragment reuses the tag_main name, so Back from it closes the
            // activity.
            m_mode = mode;

            var ft = SupportFragmentManager.BeginTransaction();
            var fragment = AdvancedOverrideMainFragment.NewInstance();
            ft.Replace(Resource.Id.content, fragment, tag_main);
            ft.AddToBackStack(tag_main);
            ft.Commit();
        }

        public void OnConstantChosen()
        {
            // The target is always OverrideTarget.Zone with the stored zone id. The override is
            // created at once and the dialog closes.
            var o = CommandFactory.Override.CreateConstantOverride(m_mode, OverrideTarget.Zone, m_zoneId);
            Globals.CurrentOverrideLogic.Create(o);
            Finish();
        }

        public void OnNowChosen()
        {
            var o = CommandFactory.Override.CreateNowOverride(m_mode, OverrideTarget.Zone, m_zoneId);
            Globals.CurrentOverrideLogic.Create(o);
            Finish();
        }

        public void OnFromToChosen()
        {
            var ft = SupportFragmentManager.BeginTransaction();
            // The from/to fragment receives mode, target and zone id and builds its own override;
            // the user can return with Back.
            var fragment = AdvancedOverrideFromToFragment.NewInstance(m_mode, OverrideTarget.Zone, m_zoneId);
            ft.Replace(Resource.Id.content, fragment, tag_fromTo);
            ft.AddToBackStack(tag_fromTo);
            ft.Commit();
        }

        public void OnTimerChosen()
        {
            var ft = SupportFragmentManager.BeginTransaction();
            var fragment = AdvancedOverrideTimerFragment.NewInstance(m_mode, OverrideTarget.Zone, m_zoneId);
            // Only the timer screen is opened with the fragment-open transition.
            ft.SetTransition(support.FragmentTransaction.TransitFragmentOpen);
            ft.Replace(Resource.Id.content, fragment, tag_timer);
            ft.AddToBackStack(tag_timer);
            ft.Commit();
        }

        /// <summary>
        /// Entry point for detail fragments that have built a complete override: it is created
        /// exactly like the constant and now cases, then the activity finishes.
        /// </summary>
        public void CreateOverride(IOverride o)
        {
            Globals.CurrentOverrideLogic.Create(o);
            Finish();
        }
    }
}

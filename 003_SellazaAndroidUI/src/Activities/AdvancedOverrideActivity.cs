/*
 * Runs a dialog-style flow that creates an override for any target. Mode, target kind and target
 * id all come from intent extras, and a missing mode or target logs and closes the activity. No
 * mode chooser is shown; the flow opens directly on the main fragment. "Constant" and "now" build
 * and create the override immediately. "From/to" and "timer" push a detail fragment that ends
 * through CreateOverride. Every finished override goes to Globals.CurrentOverrideLogic before the
 * activity finishes. Lifecycle calls are forwarded to a FrameworkStateHandler, and a false result
 * from its OnCreate or OnResume closes the activity.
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
        ExcludeFromRecents = true,
        Label = "")]
    public class AdvancedOverrideActivity : support.FragmentActivity,
        Interfaces.IAdvancedOverrideActivity
    {
        private const string TAG = "SellazaEnergy.AdvancedOverride";
        private const string tag_main = "main_frag";
        private const string tag_fromTo = "fromTo_frag";
        private const string tag_timer = "timer_frag";

        /// <summary>
        /// Mode, target and target id are copied from the intent on every OnCreate, including after
        /// recreation, so nothing needs to be put in the saved state.
        /// </summary>
        private OverrideMode m_mode;
        private OverrideTarget m_target;
        private Guid m_targetId;

        private FrameworkStateHandler frameworkStateHandler;

        protected override void OnCreate(os.Bundle bundle)
        {
            base.OnCreate(bundle);

            // Asked before any layout or intent work, so a refusal finishes the activity with
            // nothing set up.
            frameworkStateHandler = new FrameworkStateHandler(this);
            if (!frameworkStateHandler.OnCreate())
            {
                Finish();
                return;
            }

            this.SetContentView(Resource.Layout.advancedoverride);

            // Extras are read as ints with -1 as the default, so -1 stands for "not supplied".
            // Only mode and target are checked; the target id is stored as read.
            var mode = this.Intent.GetIntExtra("mode", -1);
            var target = this.Intent.GetIntExtra("target", -1);
            var targetId = this.Intent.GetGuidExtra("targetId");

            if (mode == -1)
            {
                util.Log.Info(TAG, "Activity was started with an invalid argument (mode)");
                Finish();
                return;
            }
            if (target == -1)
            {
                util.Log.Info(TAG, "Activity was started with an invalid argument (target)");
                Finish();
                return;
            }

            var helpButton = FindViewById<widget.ImageButton>(Resource.Id.helpButton);
            helpButton.Click += (object sender, EventArgs args) =>
            {
                var intent = new content.Intent(this, typeof(HelpActivity));
                intent.PutExtra("url", SharedUtils.UserGuideUrls.Overrides);
                this.StartActivity(intent);
            };

            // The fields are assigned only after both checks pass.
            this.m_mode = (OverrideMode)mode;
            this.m_target = (OverrideTarget)target;
            this.m_targetId = targetId;

            var root = FindViewById<views.ViewGroup>(Android.Resource.Id.Content);
            root.ChangeFonts();

            // On recreation the fragment manager restores the fragments itself, so adding the main
            // fragment again would stack a duplicate. The fields were already refilled from the
            // intent above.
            if (bundle != null)
            {
                return;
            }

            // The main fragment is tagged tag_main and put on the back stack, so Back on it
            // reaches the finishing branch of OnBackPressed.
            var ft = SupportFragmentManager.BeginTransaction();
            var fragment = AdvancedOverrideMainFragment.NewInstance();
            ft.Replace(Resource.Id.content, fragment, tag_main);
            ft.AddToBackStack(tag_main);
            ft.Commit();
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
            frameworkStateHandler.OnPause();
        }

        protected override void OnDestroy()
        {
            frameworkStateHandler.OnDestroy();
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // Back pops only the from/to or timer screens. Example: the stack main, fromTo pops to
            // main, and a further Back on main finishes.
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

        public void OnConstantChosen()
        {
            // Unlike the zone-only activity, the target kind comes from the intent, so the same
            // code serves any OverrideTarget value.
            var o = CommandFactory.Override.CreateConstantOverride(m_mode, m_target, m_targetId);
            Globals.CurrentOverrideLogic.Create(o);
            Finish();
        }

        public void OnNowChosen()
        {
            var o = CommandFactory.Override.CreateNowOverride(m_mode, m_target, m_targetId);
            Globals.CurrentOverrideLogic.Create(o);
            Finish();
        }

        public void OnFromToChosen()
        {
            var ft = SupportFragmentManager.BeginTransaction();
            // The detail fragment receives mode, target and id and later returns a built override
            // through CreateOverride.
            var fragment = AdvancedOverrideFromToFragment.NewInstance(m_mode, m_target, m_targetId);
            ft.Replace(Resource.Id.content, fragment, tag_fromTo);
            ft.AddToBackStack(tag_fromTo);
            ft.Commit();
        }

        public void OnTimerChosen()
        {
            var ft = SupportFragmentManager.BeginTransaction();
            var fragment = AdvancedOverrideTimerFragment.NewInstance(m_mode, m_target, m_targetId);
            // The timer screen alone uses the fragment-open transition.
            ft.SetTransition(support.FragmentTransaction.TransitFragmentOpen);
            ft.Replace(Resource.Id.content, fragment, tag_timer);
            ft.AddToBackStack(tag_timer);
            ft.Commit();
        }

        /// <summary>
        /// Called with an override that is already complete; it is created the same way as in the
        /// immediate cases, and the dialog closes.
        /// </summary>
        public void CreateOverride(IOverride o)
        {
            Globals.CurrentOverrideLogic.Create(o);
            Finish();
        }
    }
}

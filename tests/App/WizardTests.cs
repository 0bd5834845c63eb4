/*
 * Walks a new user through the setup wizard, the demo and the help pages with scripted AppSession
 * lines such as tap, pick, type, menu and back. Ui runs a function on the UI thread and hands back
 * its value, Until polls a condition, and Hub.WaitFor waits for a matching line in the hub's
 * traffic. Each test opens its own session in a using block, so the session is disposed even when
 * an assertion fails.
 */
using System.Linq;
using Android.StandIn;
using Android.Widget;
using Sellaza.AndroidUI;
using Xunit;

namespace AppTests
{
    /// <summary>The setup wizard and the help pages, as a new user meets them.</summary>
    [Collection("Globals")]
    public class WizardTests
    {
        [Fact]
        public void WrongDigitsOfTheHubShowTheFailedConnectionText()
        {
            using (var app = new AppSession(AppSession.Start.Wizard))
            {
                app.Play("tap setup_wizard_start_start_btn\ntap setup_wizard_continue_btn");
                // The search has found the hub stand-in when its progress view goes.
                Assert.True(app.Until(() => !Device.Shown().Any(v => v.Id == Resource.Id.setup_wizard_hub_searching_progress_view) && ((ListView)Program.Find("setup_wizard_hub_searching_list")).ChildCount == 1));
                // Picks the only hub found, types 043 as its last three digits and connects; these
                // digits are wrong, so a REJECT line follows.
                app.Play("pick setup_wizard_hub_searching_list 0\ntype verify_hub_lastthree_et 043\ntap Connect");
                Assert.NotNull(app.Hub.WaitFor("-> REJECT 1"));
                var couldNotConnect = Device.Application.GetString(Resource.String.could_not_connect);
                Assert.True(app.Until(() => Device.Shown().Any(v => v.Id == Resource.Id.verify_hub_error_text && ((TextView)v).Text == couldNotConnect)));

                // Cancelled while a second attempt runs, the dialog takes that attempt's late failure
                // (about two seconds of retries) and the wizard goes on.
                app.Play("tap Connect");
                // Ui needs a value, hence the 0; the dialog chosen is the one holding the digits
                // field, and its negative button cancels while the second attempt is still
                // running.
                app.Ui(() => { Device.Dialogs.First(d => d.FindViewById(Resource.Id.verify_hub_lastthree_et) != null).FindViewById<Button>(Resource.Id.sellaza_dialog_negative_button).PerformClick(); return 0; });
                // Three seconds outlast the attempt's late failure, so the check below sees the
                // wizard after that failure has arrived.
                System.Threading.Thread.Sleep(3000);
                Assert.True(app.Until(() => Device.Current is Sellaza.AndroidUI.Activities.SetupWizardActivity));
            }
        }

        [Fact]
        public void BackDoesNotCloseTheVerifyingProgress()
        {
            using (var app = new AppSession(AppSession.Start.Wizard))
            {
                var progress = Sellaza.AndroidUI.Fragments.ProgressDialogFragment.newInstance(0, Resource.String.VerifyOrionHubDialogFragment_verifying);
                app.Ui(() => { progress.Show(((Android.Support.V4.App.FragmentActivity)Device.Current).SupportFragmentManager, "progress"); return 0; });
                // Lets the dialog fragment's show go through before back is pressed.
                UiLoop.Idle();
                app.Play("back");
                // Back leaves the progress dialog showing.
                Assert.True(app.Ui(() => progress.Dialog.IsShowing));
            }
        }

        [Fact]
        public void ExitingTheDemoLeavesOnlyTheWizard()
        {
            using (var app = new AppSession(AppSession.Start.Wizard))
            {
                app.Play("tap setup_wizard_start_demo_btn\ntap OK\nmenu home\ntap exit_demo_mode_button");
                UiLoop.Idle(200);
                // After leaving the demo, the activity list holds SetupWizardActivity alone.
                Assert.Equal(new[] { typeof(Sellaza.AndroidUI.Activities.SetupWizardActivity) }, app.Ui(() => Device.Activities.Select(a => a.GetType()).ToArray()));
            }
        }

        [Fact]
        public void WizardPageHasItsHelpOnceAndBackLeavesHelp()
        {
            using (var app = new AppSession(AppSession.Start.Wizard))
            {
                app.Play("tap setup_wizard_start_start_btn");
                var menu = app.Ui(() => Device.Menu(Device.Current));
                // There must be exactly one Help item and it must be visible; a second Help item
                // would fail Single.
                Assert.Single(Enumerable.Range(0, menu.Size()).Select(menu.GetItem), i => i.ItemId == Resource.Id.menu_help && i.IsVisible);
                app.Play("menu Help\nback");
                Assert.True(app.Until(() => Device.Current is Sellaza.AndroidUI.Activities.SetupWizardActivity));
            }
        }

        [Fact]
        public void BackFromHelpOpenedByTheNewVersionNoteLeavesHelp()
        {
            using (var app = new AppSession(AppSession.Start.NewVersionNote))
            {
                app.Play("tap \"Read more\"");
                Assert.True(app.Until(() => Device.Current is HelpActivity));
                app.Play("back");
                Assert.True(app.Until(() => Device.Current is MainActivity));
                // Back from help lands on MainActivity with exactly one dialog still shown.
                Assert.Single(app.Ui(() => Device.ShownDialogs));
            }
        }
    }
}

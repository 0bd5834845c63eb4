using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Widget;
using Sellaza.AndroidUI;
using Sellaza.AndroidUI.Activities;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// The start as the host runner joins it: the stand-in device creates the app's [Application]
    /// and main activity on its UI thread, with a fresh data folder.
    /// </summary>
    [Collection("Globals")]
    public class StartTests
    {
        [Fact]
        public void ConsentIsAskedOnceThenTheWizardOpensWithoutASavedHub()
        {
            Device.DataDir = Directory.CreateTempSubdirectory().FullName;
            UiLoop.Start(() => Device.Launch(typeof(MainApplication).Assembly));
            try
            {
                UiLoop.Idle(200);
                UiLoop.Invoke(() =>
                {
                    Assert.IsType<LoadingActivity>(Device.Current);
                    // Single requires exactly one open dialog, the consent one, over the loading
                    // screen.
                    var consent = Device.Dialogs.Single();
                    Assert.Equal(Device.Application.GetString(Resource.String.gdpr_title), consent.FindViewById<TextView>(Resource.Id.txt_title).Text);
                    consent.FindViewById<Button>(Resource.Id.sellaza_dialog_positive_button).PerformClick();
                });
                UiLoop.Idle(200);
                UiLoop.Invoke(() =>
                {
                    Assert.IsType<SetupWizardActivity>(Device.Current);
                    Assert.True(SettingsManager.Instance.GetHasAcceptedGdprTerms(Device.Application));
                    // A second start goes on without the dialog.
                    Device.StartActivity(new Intent(Device.Application, typeof(LoadingActivity)), null, -1);
                });
                UiLoop.Idle(200);
                UiLoop.Invoke(() =>
                {
                    Assert.Empty(Device.Dialogs);
                    // The first wizard comes from accepting consent. The second shows that the
                    // restarted loading screen skipped the dialog, went straight on to the wizard
                    // and took itself off the stack.
                    Assert.Equal(new[] { typeof(SetupWizardActivity), typeof(SetupWizardActivity) }, Device.Activities.Select(a => a.GetType()));
                });
            }
            finally { UiLoop.Quit(); }
        }

        [Fact]
        public void BackFromThePrivacyPolicyAsksForConsentAgain()
        {
            Device.DataDir = Directory.CreateTempSubdirectory().FullName;
            UiLoop.Start(() => Device.Launch(typeof(MainApplication).Assembly));
            try
            {
                UiLoop.Idle(200);
                // Leaving for the policy page and coming back must not count as consent, so the
                // dialog is expected again.
                Program.Run("tap \"Privacy policy\"");
                UiLoop.Idle(200);
                Program.Run("back");
                UiLoop.Idle(200);
                UiLoop.Invoke(() =>
                {
                    Assert.IsType<LoadingActivity>(Device.Current);
                    Assert.Equal(Device.Application.GetString(Resource.String.gdpr_title), Device.Dialogs.Single().FindViewById<TextView>(Resource.Id.txt_title).Text);
                });
            }
            finally { UiLoop.Quit(); }
        }

        [Fact]
        public void AcceptingConsentWithASavedHubShowsTheLoadingScreen()
        {
            Device.DataDir = Directory.CreateTempSubdirectory().FullName;
            Device.PackageName = typeof(MainApplication).Assembly.GetName().Name.ToLowerInvariant();
            // A hub saved before consent was asked for, out of reach, so the loading screen stays.
            SettingsManager.Instance.SetEndPoint(null, new Common.EndPoint(System.Net.IPAddress.Loopback, 27780, "102000000042"));
            // Once consent is given, the core tries to reach the saved hub, so finally stops it
            // before quitting the loop.
            UiLoop.Start(() => Device.Launch(typeof(MainApplication).Assembly));
            try
            {
                UiLoop.Idle(200);
                // Accepting consent now finds a saved hub, so the app stays on the loading screen
                // instead of opening the wizard.
                UiLoop.Invoke(() => Device.Dialogs.Single().FindViewById<Button>(Resource.Id.sellaza_dialog_positive_button).PerformClick());
                UiLoop.Idle(200);
                // With ?., a missing status view gives a failed equality on null rather than an
                // exception.
                UiLoop.Invoke(() => Assert.Equal(Device.Application.GetString(Resource.String.start_check_wifi), ((TextView)Device.Current.FindViewById(Resource.Id.status))?.Text));
            }
            finally { Sellaza.AndroidUI.Classes.App.Instance.Core.Stop(); UiLoop.Quit(); }
        }
    }
}

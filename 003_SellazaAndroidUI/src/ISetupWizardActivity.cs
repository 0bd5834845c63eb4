/*
 * Callbacks into the setup wizard for start, demo mode, a chosen discovered hub and a verified hub
 * connection.
 */
using BusinessLogic;
using Common;

namespace Sellaza.AndroidUI
{
    public interface ISetupWizardActivity
    {
        void OnStartSelected();

        void OnDemoModeSelected();

        void OnDiscoverResultSelected(BonGiornoDiscoverResult result);

        void OnHubVerifiedAndConnected(EndPoint endPoint, byte[] encKey);
    }
}

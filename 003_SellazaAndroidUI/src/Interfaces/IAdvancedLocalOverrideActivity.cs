/*
 * Internal-by-default contract for an activity that is told which OverrideMode has been chosen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Common;

namespace Sellaza.AndroidUI.Interfaces
{
    interface IAdvancedLocalOverrideActivity
    {
        void ChooseMode(OverrideMode mode);
    }
}

/*
 * Internal-by-default contract for an activity that is told which override kind was chosen
 * (constant, now, from-to or timer) and that creates an IOverride.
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
    interface IAdvancedOverrideActivity
    {
        void OnConstantChosen();

        void OnNowChosen();

        void OnFromToChosen();

        void OnTimerChosen();

        void CreateOverride(IOverride o);
    }
}

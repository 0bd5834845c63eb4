/*
 * Callback contract for choosing what to add: a zone, a component or a week program.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Sellaza.AndroidUI
{
    public interface IAddEntityListener
    {
        void OnAddZoneChosen();
        void OnAddComponentChosen();
        void OnAddWeekProgramChosen();
    }
}

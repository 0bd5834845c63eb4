/*
 * Contract for a component-configuring activity: it exposes its zone list adapter and looks up
 * components and selects zones by position.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Common;

using Sellaza.AndroidUI.Adapters;

namespace Sellaza.AndroidUI
{
    public interface IConfigureComponentActivity
    {
        SellazaArrayAdapter<IZone> Adapter { get; }

        IComponent GetComponent(int position);
        void SelectZoneAtPosition(int pos);
    }
}

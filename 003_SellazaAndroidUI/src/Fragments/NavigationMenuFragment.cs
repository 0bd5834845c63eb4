/*
 * Provides a navigation menu fragment whose view creation defers to the base Fragment, adding no
 * layout of its own.
 */
namespace Sellaza.AndroidUI.Fragments {
	using Android.App;
	using Android.OS;
	using Android.Support.V4.App;
	using Android.Views;
	using Android.Widget;
	using Sellaza.AndroidUI.Adapters;

	public class NavigationMenuFragment : Android.Support.V4.App.Fragment {

		public static NavigationMenuFragment NewInstance ()
		{
			return new NavigationMenuFragment ();
		}

		public override View OnCreateView (LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			return base.OnCreateView (p0, p1, p2);
		}
	}
}

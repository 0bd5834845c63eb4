/*
 * Creates an alert dialog fragment whose arguments hold only the component's Snr under "snr"; the
 * dialog building and the click routing come from SellazaAlertDialogFragment.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

using Common;

using Sellaza.AndroidUI.Activities;
using Sellaza.AndroidUI.Interfaces;

using Android.Support.V4.App;

namespace Sellaza.AndroidUI.Fragments.ConfigureComponents
{
	public class PairUnitDialogFragment : SellazaAlertDialogFragment
	{
		public static PairUnitDialogFragment NewInstance(IComponent component)
		{
			PairUnitDialogFragment f = new PairUnitDialogFragment();

			Bundle args = new Bundle();
			args.PutString("snr", component.Snr);
			f.Arguments = args;

			return f;
		}
	}
}

/*
 * Lists BonGiornoDiscoverResult items in Android's built-in single-choice list row. Each row is
 * labelled by filling the hubNameFormat string resource with the first nine characters of the
 * hub's Snr, split into three groups of three, plus a fixed fourth argument.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Common;
using SharedUtils;
using Object = Java.Lang.Object;

namespace Sellaza.AndroidUI.Adapters
{
	class HubSearchListAdapter : SellazaArrayAdapter<BonGiornoDiscoverResult>
	{
		private const string TAG = "SellazaEnergy.HubSearchListAdapter";

		public HubSearchListAdapter (Context c, System.Collections.Generic.IList<BonGiornoDiscoverResult> objects)
            : base (c, 0, objects)
        {
        }

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
            var view = convertView ?? LayoutInflater.From(Context).Inflate(Android.Resource.Layout.SimpleListItemSingleChoice, parent, false);
			
			var bonGiornoDiscoverResult = GetItem(position);
			
			var txt = view.FindViewById<TextView>(Android.Resource.Id.Text1);
			// Substring needs Snr to be at least nine characters long; a shorter value throws
			// ArgumentOutOfRangeException.
			txt.Text = 
                string.Format(Context.Resources.GetString(Resource.String.hubNameFormat), 
                              bonGiornoDiscoverResult.Hub.Snr.Substring(0, 3),
                              bonGiornoDiscoverResult.Hub.Snr.Substring(3, 3),
                              bonGiornoDiscoverResult.Hub.Snr.Substring(6, 3), 
                              "xxx");

			return Util.ChangeFonts(view);
		}
	}
}

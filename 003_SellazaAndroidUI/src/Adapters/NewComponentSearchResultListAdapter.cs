/*
 * Shows serial-number strings as rows, each with a formatted label and an add button; pressing a
 * row's button removes that string from the adapter.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Common;
using SharedUtils;
using Object = Java.Lang.Object;
using System.Collections.Generic;
using Android.Util;

namespace Sellaza.AndroidUI.Adapters
{
    class NewComponentSearchResultListAdapter : SellazaArrayAdapter<string>
	{	
        public NewComponentSearchResultListAdapter(Context context, IList<string> data) : base(context, 0, data)
		{}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			string serialNr = GetItem (position);

            View view = convertView ?? LayoutInflater.From(Context).Inflate(Resource.Layout.newcomponentsearchresult_item, null);

            var btn_addComponent = view.FindViewById<ImageButton>(Resource.Id.btn_newComponentSearchResult_add);
			// The row's position travels in the button's Tag. The handler is detached before it is
			// attached, so a recycled view never holds it twice.
			btn_addComponent.Tag = position;
			btn_addComponent.Click -= btn_Click;
			btn_addComponent.Click += btn_Click;

			var txt = view.FindViewById<TextView> (Resource.Id.txt_newComponentSearchResult_serialNumber);
			txt.Text = string.Format (Context.Resources.GetString (Resource.String.newComponentSerialNumberText), serialNr.GetFormattedSerialNumber());
            return Util.ChangeFonts(view);
		}

		private void btn_Click (object sender, System.EventArgs e)
		{
            // Reads the position stored in the Tag when the row was last bound and removes the
            // item at that position.
            var p = (int)(sender as ImageButton).Tag;
            this.Remove(GetItem(p));
		}
	}
}

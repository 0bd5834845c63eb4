/*
 * Generic adapter that shows any item list as CheckableCompoundView rows, each with the item's
 * ToString text and an icon chosen by the item type.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Common;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Widgets;

namespace Sellaza.AndroidUI.Adapters
{
	public class MultiChoiceListAdapter<T> : SellazaArrayAdapter<T>
	{
		/// <summary>
		/// Constructor used by the Android runtime when it wraps an existing Java object handle.
		/// </summary>
		protected MultiChoiceListAdapter (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
		public MultiChoiceListAdapter (Context context, IList<T> objects) : base (context, objects)
		{
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			CheckableCompoundView view = convertView as CheckableCompoundView;
			
			if (view == null)
			{
				view = new CheckableCompoundView(Context);
				view.SetBackgroundResource(Resource.Drawable.list_selector);
			}

			T item = GetItem (position);
			view.TextView.Text = item.ToString ();
			// Compares the type argument itself, not the item's runtime type, so an adapter
			// declared for a concrete zone, component or hub class leaves the image unset.
			if (typeof(T) == typeof(IZone))
				view.ImageView.SetImageResource (Resource.Drawable.roombutton);
			else if (typeof(T) == typeof(IComponent))
				view.ImageView.SetImageResource (((IComponent)item).GetThumbnail ());
			else if (typeof(T) == typeof(IHub))
				view.ImageView.SetImageResource (Resource.Drawable.Sellaza);

			return Util.ChangeFonts(view);
		}
	}
}

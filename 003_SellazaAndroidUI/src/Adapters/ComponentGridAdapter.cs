/*
 * Binds a list of IComponent items to grid cells inflated from component_grid_item, showing each
 * component's name and thumbnail. If the list holds more items than the overflow limit, the cell
 * at the last allowed position shows an overflow button image with empty text in place of its
 * component. Cells are recycled through a ViewHolder stored in each view's Tag.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI.Adapters;
using Common;

namespace Sellaza.AndroidUI.Adapters
{
	class ComponentGridAdapter : SellazaArrayAdapter<IComponent>
	{	
		private Guid zoneId;
		private readonly int mResourceId;
		private int m_numItemsToShowBeforeOverflow;
		
		public ComponentGridAdapter(Context context, Guid zoneId, IList<IComponent> data, int numItemsToShowBeforeOverflow) : base(context, 0, data)
		{
			this.zoneId = zoneId;
			mResourceId = Resource.Layout.component_grid_item;
			m_numItemsToShowBeforeOverflow = numItemsToShowBeforeOverflow;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			IComponent component = GetItem(position);

			ViewHolder holder;

			if (convertView == null)
			{
				convertView = LayoutInflater.From (Context).Inflate (mResourceId, parent, false);
				holder = new ViewHolder
				{
					TextView = convertView.FindViewById<TextView> (Resource.Id.txt_componentName),
					ImageView = convertView.FindViewById<ImageView> (Resource.Id.img_component)
				};
				convertView.Tag = holder;
			}
			else
			{
				holder = (ViewHolder)convertView.Tag;
			}

            // Example: with a limit of 4 and 6 items, position 3 becomes the overflow cell. With
            // exactly 4 items, position 3 shows its component, because the count does not exceed
            // the limit.
            if (position == m_numItemsToShowBeforeOverflow - 1 && Data.Count > m_numItemsToShowBeforeOverflow)
            {
                holder.TextView.Text = "";
                holder.ImageView.SetImageResource(Resource.Drawable.overflowbutton);
            }
            else
            {
                holder.TextView.Text = component.Name;
                holder.ImageView.SetImageResource(component.GetThumbnail());
            }

			return Util.ChangeFonts(convertView);
		}

		/// <summary>
		/// Subclasses Java.Lang.Object so an instance can be stored in an Android view's Tag.
		/// </summary>
		class ViewHolder : Java.Lang.Object
		{
			public TextView TextView;
			public ImageView ImageView;
		}
	}
}

/*
 * Lists the components of one zone, or those with no zone when the intent has no zone id. Each row
 * shows the component's thumbnail and name. The list is filtered once when the activity is created
 * and handed to a nested adapter that reuses row views through a view holder. Tapping a row opens
 * ReceiverInfoFragmentActivity for that component's Snr. The home action goes back to the zone's
 * settings when a zone is given, and to the default home otherwise; the menu's help item opens the
 * unit-info guide.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using system = global::System;
using systemIO = global::System.IO;
using systemLinq = global::System.Linq;
using systemText = global::System.Text;
using systemThreading = global::System.Threading;
using systemThreadingTasks = global::System.Threading.Tasks;
using systemGlobalization = global::System.Globalization;

using app = global::Android.App;
using content = global::Android.Content;
using runtime = global::Android.Runtime;
using views = global::Android.Views;
using widget = global::Android.Widget;
using os = global::Android.OS;
using lang = global::Android.Runtime;
using graphics = global::Android.Graphics;
using deviceData = global::Android.Provider;

using BusinessLogic;
using Communication;
using Globals = BusinessLogic.Globals;
using Common;

using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Interfaces;

namespace Sellaza.AndroidUI.Activities
{
    [app.ActivityAttribute]
    public class ComponentListActivity : SellazaFragmentActivity
    {
        private widget.ListView m_listView;
        private Guid m_zoneId;

        private SellazaArrayAdapter<IComponent> m_adapter;
        IList<IComponent> m_items;

        /// <summary>
        /// Override of the base class's creation hook; the layout, menu and title are set here
        /// before any views are looked up.
        /// </summary>
        protected override void ConditionalOnCreate(os.Bundle savedInstanceState)
        {
            base.ConditionalOnCreate(savedInstanceState);

            SetContentView(Resource.Layout.devicelist);
            MenuId = Resource.Menu.event_menu;
            SetActionBarTitle(Resource.String.unit_menu);

            var noResult = FindViewById<widget.TextView>(Resource.Id.noEvents);
            m_listView = FindViewById<widget.ListView>(Resource.Id.eventList);
            // The noEvents text is shown by the ListView whenever the adapter has no rows.
            m_listView.EmptyView = noResult;

            m_zoneId = Intent.GetGuidExtra("zoneId");

            // An empty zone id selects components whose ZoneId is also empty; otherwise only that
            // zone's components are kept. ToList builds a new list, so components added to or
            // removed from the store afterwards are not shown until the activity is created again.
            m_items = m_zoneId == Guid.Empty ?
                Globals.CurrentComponentLogic.ItemStore.Items.Where((c) => c.ZoneId == Guid.Empty).ToList() :
                Globals.CurrentComponentLogic.ItemStore.Items.Where((c) => c.ZoneId == m_zoneId).ToList();

            m_adapter = new Adapter(this, m_items);
            m_listView.Adapter = m_adapter;

            m_listView.ItemClick += m_listView_ItemClick;

            // With no zone, home uses the default action. With a zone, it opens
            // ZoneSettingsActivity for the same zone id.
            if (m_zoneId == Guid.Empty)
            {
                AddHomeAction();
            }
            else
            {
                var intent = new content.Intent(this, typeof(ZoneSettingsActivity));
                intent.PutExtra("zoneId", m_zoneId);

                AddHomeActionIntent(intent);
            }
        }

        private void m_listView_ItemClick(object sender, widget.AdapterView.ItemClickEventArgs e)
        {
            // Uses the typed GetItem, so the tapped row's IComponent is obtained without a cast.
            var item = m_adapter.GetItem(e.Position);

            var intent = new content.Intent(this, typeof(ReceiverInfoFragmentActivity));
            intent.PutExtra("snr", item.Snr);
            StartActivity(intent);

        }

        public override bool OnOptionsItemSelected(views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Only the help item is handled here; any other item falls through to the base
                // class.
                case Resource.Id.action_help:
                    var intent = new content.Intent(this, typeof(HelpActivity));
                    intent.PutExtra("url", SharedUtils.UserGuideUrls.UnitInfo);
                    this.StartActivity(intent);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// This adapter overrides GetView entirely, so the base class's resource ids, which are 0
        /// through the two-argument constructor, are never used to inflate rows.
        /// </summary>
        private class Adapter : SellazaArrayAdapter<IComponent>
        {
            readonly views.LayoutInflater m_inflater;

            public Adapter(
                content.Context c,
                IList<IComponent> items) : base(c, items)
            {
                m_inflater = views.LayoutInflater.From(c);
            }

            public override views.View GetView(int position, views.View convertView, views.ViewGroup parent)
            {
                ViewHolder holder;

                // A new row is inflated only when no recycled view is offered. Its child views are
                // found once and cached in the Tag, and reused rows read them back instead of
                // searching again.
                if (convertView == null)
                {
                    convertView = m_inflater.Inflate(Resource.Layout.devicelist_item, parent, false);

                    holder = new ViewHolder
                    {
                        ImageView = convertView.FindViewById<widget.ImageView>(Resource.Id.itemImage),
                        TextView = convertView.FindViewById<widget.TextView>(Resource.Id.itemText),
                    };

                    convertView.Tag = holder;
                }
                else
                {
                    holder = (ViewHolder)convertView.Tag;
                }

                IComponent c = base.Data[position];

                holder.ImageView.SetImageResource(c.GetThumbnail());
                holder.TextView.Text = c.Name;

                return convertView;
            }

            /// <summary>
            /// Derives from Java.Lang.Object because a View's Tag holds a Java object.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public widget.ImageView ImageView;
                public widget.TextView TextView;

                public ViewHolder()
                {
                }

                /// <summary>
                /// Constructor the Xamarin runtime uses to wrap an existing Java instance.
                /// </summary>
                public ViewHolder(IntPtr handle, runtime.JniHandleOwnership transfer) : base(handle, transfer)
                {
                }
            }
        }
    }
}

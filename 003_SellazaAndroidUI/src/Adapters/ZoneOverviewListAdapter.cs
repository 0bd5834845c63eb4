/*
 * Shows one row per zone of the active hub. Each row has a header (name, status button, settings
 * button, temperature, override text) and a collapsible strip of component cells. UpdateData reads
 * zones and components from the global logic stores and appends a pseudo-zone for components
 * without a zone. GetView fills each row, reusing a ViewHolder kept in the row's Tag, and button
 * handlers find their row through the Position stored in that holder. Expanded state per zone id
 * lives in a dictionary that survives data refreshes.
 */
using BusinessLogic;
using Common;
using Sellaza.AndroidUI.Activities;
using Sellaza.AndroidUI.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Util;
using SharedUtils;
using System.Collections;

namespace Sellaza.AndroidUI.Adapters
{
	class ZoneOverviewListAdapter : SellazaArrayAdapter<IZone>
	{
		private const String TAG = "SellazaEnergy.ZoneOverviewListAdapter";

		/// <summary>
		/// Gets a new random value each time the type is loaded, so it identifies the pseudo-zone
		/// only within one run.
		/// </summary>
		public static readonly Guid ZoneIdOtherUnits = Guid.NewGuid();
        /// <summary>
        /// Maps a zone id to whether its component strip is shown; getIsExpanded adds zones not yet
        /// seen as collapsed.
        /// </summary>
        private readonly Dictionary<Guid, bool> m_zoneExpandedDict;
		
		/// <summary>
		/// Raised by settingsBtn_Click with the clicked row's zone passed as the sender argument.
		/// </summary>
		public event EventHandler SettingsButtonClick;
		public event EventHandler StatusButtonClick;
		public event EventHandler<ListItemClickEventArgs> AddComponentButtonClick;

		/// <summary>
		/// Built once on the default week profile. Its id is replaced with ZoneIdOtherUnits so
		/// GetView can tell it apart, and its name comes from a string resource.
		/// </summary>
		private readonly IZone otherUnitsZone;

		public ZoneOverviewListAdapter(Context context) : base (context, new List<IZone>())
		{	
            m_zoneExpandedDict = new Dictionary<Guid, bool>();
			otherUnitsZone = CommandFactory.Zone.Create (Globals.CurrentWeekProfileLogic.DefaultWeekProfileId);
			otherUnitsZone.Id = ZoneIdOtherUnits;
			otherUnitsZone.Name = Context.Resources.GetString (Resource.String.otherUnitsZoneName);
		}

		/// <summary>
		/// Refills the rows with the hub's zones; the pseudo-zone of units without a zone comes last,
		/// and only while there are such units.
		/// </summary>
		public void UpdateData ()
		{
			// ToList makes a new list, so appending the pseudo-zone leaves the store's collection
			// untouched.
			var zones = Globals.CurrentZoneLogic.ItemStore.Items.ToList ();
			if (Globals.CurrentComponentLogic.ItemStore.Items.Any (c => c.ZoneId == Guid.Empty))
				zones.Add (otherUnitsZone);
			SetData (zones);
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			IZone zone = GetItem (position);
			LayoutInflater inflater = LayoutInflater.From(Context);
			ViewHolder holder;
			if (convertView == null) 
			{
				convertView = inflater.Inflate (Resource.Layout.zoneoverview_item, null);
				holder = new ViewHolder ();
				holder.ComponentListContainer = convertView.FindViewById<LinearLayout> (Resource.Id.zoneoverview_item_components_container);
				holder.AddComponentButton = convertView.FindViewById<ImageButton> (Resource.Id.zoneoverview_item_add);
				holder.SettingsButton = convertView.FindViewById<ImageButton>(Resource.Id.zone_item_settings_btn);
				holder.ZoneNameContainer = convertView.FindViewById<RelativeLayout>(Resource.Id.zone_item_header);
				holder.StatusButton = convertView.FindViewById<ImageButton> (Resource.Id.zone_item_override_btn);
				holder.NameTextView = convertView.FindViewById<TextView> (Resource.Id.zone_item_name);
				holder.LocalOverrideTextView = convertView.FindViewById<TextView> (Resource.Id.zone_item_temperature_setting);
				holder.EmptyView = convertView.FindViewById<RelativeLayout> (Resource.Id.zoneoverview_item_empty);
				holder.TemperatureView = convertView.FindViewById<TextView> (Resource.Id.zone_temperature_indicator);

				convertView.Tag = holder;
			}
			else 
			{
				holder = (ViewHolder)convertView.Tag;
			}
            
			// Refreshed on every bind because a recycled view may have shown another position; the
			// click handlers read the position back from here.
			holder.Position = position;

			// The pseudo-zone gets no status button; Invisible, unlike Gone, keeps the header
			// layout unchanged.
			if (zone.Id == ZoneIdOtherUnits) 
			{	
				holder.StatusButton.Visibility = Android.Views.ViewStates.Invisible;
			}
			else
			{
				holder.StatusButton.Visibility = Android.Views.ViewStates.Visible;
				holder.StatusButton.SetBackgroundResource(getStatusBtnImgRes(zone));
			}
            holder.TemperatureView.Text = "";
            IList<IComponent> components;
			IList<IComponent> tempSensors;
			// The pseudo-zone lists components with an empty ZoneId and no sensors. A real zone
			// lists its own components plus every component whose TemperatureSensorForZoneId
			// points at it, and the first such sensor's reading fills the temperature text.
			if (zone.Id == ZoneIdOtherUnits) {
				components = Globals.CurrentComponentLogic.ItemStore.Items.Where (c => c.ZoneId == Guid.Empty).ToList ();
				tempSensors = new List<IComponent> ();
			} else {
				components = Globals.CurrentComponentLogic.ItemStore.Items.Where (c => c.ZoneId == zone.Id).ToList ();
				tempSensors = Globals.CurrentComponentLogic.ItemStore.Items.Where (c => c.TemperatureSensorForZoneId == zone.Id).ToList ();

				if (tempSensors.Any ()) {
					holder.TemperatureView.Text = tempSensors.First ().Temperature;
				}
			}

            IOverride localOverride = null;
			if (Globals.CurrentOverrideLogic.isLocalOverrideSet(zone, ref localOverride))
			{
				holder.LocalOverrideTextView.Visibility = ViewStates.Visible;
				holder.LocalOverrideTextView.Text = Util.GetLocalOverrideText (Context, localOverride);
			}
			else
			{
				holder.LocalOverrideTextView.Visibility = ViewStates.Gone;
			}

            
            // Brings the recycled strip to exactly childCount cells by trimming from the end or
            // inflating missing ones, so the loops below can address children 0 to childCount-1.
            // Example: a strip of 5 cells bound to a zone with 2 components and 1 sensor loses its
            // last 2 cells.
            int childCount = components.Count + tempSensors.Count;
            if (childCount < holder.ComponentListContainer.ChildCount)
            {
                holder.ComponentListContainer.RemoveViews(childCount, holder.ComponentListContainer.ChildCount - childCount);
            }
            else
            {
                for (int i = holder.ComponentListContainer.ChildCount; i < childCount; i++)
                {
                    holder.ComponentListContainer.AddView(inflater.Inflate(Resource.Layout.component_grid_item, holder.ComponentListContainer, false));
                }
            }

            // Component cells come first and sensor cells follow, sharing one running index into
            // the strip.
            int childNumber = 0;
			for (int i = 0; i < components.Count; i++) 
			{
				IComponent c = components [i];
				View child = holder.ComponentListContainer.GetChildAt (childNumber);
				// Disposes only the managed wrappers of the found views; the views themselves stay
				// in the layout.
				using (TextView txt = child.FindViewById<TextView> (Resource.Id.txt_componentName)) 
				{
					txt.Text = c.Name;
				}
				using (ImageView img = child.FindViewById<ImageView> (Resource.Id.img_component)) 
				{
					img.SetImageResource (c.GetThumbnail());
				}
				childNumber++;
			}

			for (int i = 0; i < tempSensors.Count; i++) 
			{
				IComponent c = tempSensors [i];
				View child = holder.ComponentListContainer.GetChildAt (childNumber);
				using (TextView txt = child.FindViewById<TextView> (Resource.Id.txt_componentName)) 
				{
					txt.Text = c.Name;
				}
				using (ImageView img = child.FindViewById<ImageView> (Resource.Id.img_component)) 
				{
					// Sensors use the termostato drawable rather than their own thumbnail.
					img.SetImageResource (Resource.Drawable.termostato);
				}
				childNumber++;
			}

			// Each handler is detached before it is attached, so a recycled row keeps exactly one
			// subscription of each.
			holder.StatusButton.Touch -= onTouch;
			holder.StatusButton.Touch += onTouch;
			holder.StatusButton.Click -= statusBtn_Click;
			holder.StatusButton.Click += statusBtn_Click;
			holder.StatusButton.LongClick -= statusBtn_hold;
			holder.StatusButton.LongClick += statusBtn_hold;

			holder.AddComponentButton.Click -= addComponentBtn_Click;
			holder.AddComponentButton.Click += addComponentBtn_Click;
            // The add button carries the position in its own Tag, while the other handlers read it
            // from the row's ViewHolder.
            holder.AddComponentButton.Tag = position;

            holder.NameTextView.Text = zone.Name;

			// An empty zone shows the empty view in place of the strip and hides the settings
			// button; otherwise the strip follows the stored expanded state.
			if (childCount > 0) 
			{
				holder.ZoneNameContainer.Click -= header_click;
				holder.ZoneNameContainer.Click += header_click;
				holder.SettingsButton.Click -= settingsBtn_Click;
				holder.SettingsButton.Click += settingsBtn_Click;
                holder.ComponentListContainer.Visibility = getIsExpanded(zone.Id) ? ViewStates.Visible : ViewStates.Gone;
				holder.SettingsButton.Visibility = ViewStates.Visible;
				holder.EmptyView.Visibility = ViewStates.Gone;
			}
			else 
			{
				holder.ComponentListContainer.Visibility = ViewStates.Gone;
				holder.SettingsButton.Visibility = ViewStates.Invisible;
				holder.EmptyView.Visibility = ViewStates.Visible;
			}

			return Util.ChangeFonts(convertView);
		}

		/// <summary>
		/// Maps the zone status icon to a drawable, falling back to the not-connected button for
		/// any unlisted icon. onTouch compares the result against the lock and boost drawables to
		/// pick their pressed variants.
		/// </summary>
		private static int getStatusBtnImgRes(IZone zone) 
		{
			int statusResID = 0;
			ZoneIcon statusIcon = Globals.CurrentZoneLogic.getZoneStatusIcon (zone, Globals.CurrentWeekProfileLogic);

			switch (statusIcon) 
			{
			case ZoneIcon.SetPointsEnergySmallOrange:
				statusResID = Resource.Drawable.weakorange;
				break;
			case ZoneIcon.SetPointsEnergyLargeOrange:
				statusResID = Resource.Drawable.mediumorange;
				break;
			case ZoneIcon.SetPointsEnergyMediumOrange:
				statusResID = Resource.Drawable.strongorange;
				break;
			case ZoneIcon.SetPointsEnergySmallBlue:
				statusResID = Resource.Drawable.weakblue;
				break;
			case ZoneIcon.SetPointsEnergyLargeBlue:
				statusResID = Resource.Drawable.mediumblue;
				break;
			case ZoneIcon.SetPointsEnergyMediumBlue:
				statusResID = Resource.Drawable.strongblue;
				break;
			case ZoneIcon.SetPointsEnergyLargeFlame:
				statusResID = Resource.Drawable.mediumflame;
				break;
			case ZoneIcon.SetPointsEnergySmallFlame:
                statusResID = Resource.Drawable.weakflame;
				break;
			case ZoneIcon.OverrideOrange:
				statusResID = Resource.Drawable.orangelock;
				break;
			case ZoneIcon.OverrideBlue:
				statusResID = Resource.Drawable.bluelock;
				break;
			case ZoneIcon.OverrideFlame:
                statusResID = Resource.Drawable.flamelock;
				break;
			case ZoneIcon.BoostOrange:
				statusResID = Resource.Drawable.boost;
				break;
			default:
				statusResID = Resource.Drawable.notconnectedpagebutton;
				break;
			}

			return statusResID;
		}

        private void header_click(object sender, EventArgs e)
        {
			// The header's parent must be the row root that holds the ViewHolder. The zone's
			// stored state is flipped and the strip updated directly, without rebinding the list.
			var headerContainer = (sender as View).Parent as View;
			ViewHolder holder = (ViewHolder)headerContainer.Tag;
			int p = holder.Position;
            IZone zone = Data[p];
            m_zoneExpandedDict[zone.Id] = !getIsExpanded(zone.Id);
            holder.ComponentListContainer.Visibility = m_zoneExpandedDict[zone.Id] ?  ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Finds the zone through the ViewHolder on the button's parent row. Handled is set to
        /// false so the button's own click and long-click processing still receive the touch.
        /// </summary>
        private void onTouch(object sender, EventArgs e)
        {	
			var statusButton = (sender as View);
			int currentPosition = ((ViewHolder)(statusButton.Parent as View).Tag).Position;
			IZone zone = Data [currentPosition];

			// Any action other than Cancel and Up shows the pressed image. Cancel and Up restore
			// the status image.
			var action = (e as View.TouchEventArgs).Event.Action;
			if (action != MotionEventActions.Cancel && action != MotionEventActions.Up)
			{
				IOverride o = null;
				// With a local or global override, only the lock and boost images have pressed
				// variants; other images stay as they are. Without any override, the not-connected
				// pressed image is shown.
				if (Globals.CurrentOverrideLogic.isLocalOverrideSet (zone, ref o) || Globals.CurrentOverrideLogic.isGlobalOverrideSet(zone, ref o, Globals.ActiveHub))
				{
					switch (getStatusBtnImgRes (zone)) 
					{
						case Resource.Drawable.orangelock:
							statusButton.SetBackgroundResource (Resource.Drawable.orangelockpressed);
							break;
						case Resource.Drawable.flamelock:
							statusButton.SetBackgroundResource (Resource.Drawable.flamelockpressed);
							break;
						case Resource.Drawable.bluelock:
							statusButton.SetBackgroundResource (Resource.Drawable.bluelockpressed);
							break;
						case Resource.Drawable.boost:
							statusButton.SetBackgroundResource (Resource.Drawable.boostpressed);
							break;
						default:
							break;
					}
				}
				else
				{
					statusButton.SetBackgroundResource (Resource.Drawable.notconnectedpressed);
				}
			}
			else
			{
				statusButton.SetBackgroundResource (getStatusBtnImgRes (zone));
			}
		
			(e as View.TouchEventArgs).Handled = false;
		}

		/// <summary>
		/// A long press opens the advanced local override screen for the row's zone, passing its id
		/// and name as extras.
		/// </summary>
		private void statusBtn_hold(object sender, EventArgs e){
			var view = (sender as View);
			int position = ((ViewHolder)(view.Parent as View).Tag).Position;

            IZone currentZone = Data [position];
			Intent nextIntent = new Intent (Context, typeof(AdvancedLocalOverrideActivity));
			nextIntent.PutExtra ("zoneId", currentZone.Id);
			nextIntent.PutExtra ("zoneName", currentZone.Name);
			this.Context.StartActivity (nextIntent);
    	}

		private void settingsBtn_Click(object sender, EventArgs e)
		{
			// Returns early when nothing subscribes; otherwise the zone is passed as the event
			// sender.
			if (SettingsButtonClick == null) {
				return;
			}

			var btn = (sender as View);
			var container = (btn.Parent as View);
			int p = ((ViewHolder)container.Tag).Position;
			IZone z = GetItem (p);
			if (SettingsButtonClick != null)
				SettingsButtonClick (z, EventArgs.Empty);
		}

		private void statusBtn_Click(object sender, EventArgs e)
		{
			View view = (sender as View);
			ViewHolder holder = (ViewHolder)(view.Parent as View).Tag;
			IZone zone = Data [holder.Position];

			// Toggles the zone's local override, then rebuilds the row data through UpdateData.
			Globals.CurrentOverrideLogic.toggleLocalOverride (zone, Globals.ActiveHub, Globals.CurrentWeekProfileLogic);

			UpdateData ();
		}

		private void addComponentBtn_Click(object sender, EventArgs e)
		{
            // Opens the add-component screen with this zone preset as the initial zone.
            int p = (int)(sender as View).Tag;
			IZone zone = GetItem (p);
			Intent nextIntent = new Intent (Context, typeof(AddComponentActivity));
            nextIntent.PutExtra("startedFromMain", true);
            nextIntent.PutExtra("initialZoneId", zone.Id);
			Context.StartActivity (nextIntent);
		}

        /// <summary>
        /// Records unseen zones as collapsed, so every zone starts with its strip hidden.
        /// </summary>
        private Boolean getIsExpanded(Guid zoneId)
        {
            if (m_zoneExpandedDict.ContainsKey(zoneId))
            {
                return m_zoneExpandedDict[zoneId];
            }
            else
            {
                m_zoneExpandedDict[zoneId] = false;
                return m_zoneExpandedDict[zoneId];
            }
        }

		/// <summary>
		/// Caches a row's child views and its bound position; it is stored in the row's Tag, hence
		/// the Java.Lang.Object base.
		/// </summary>
		class ViewHolder : Java.Lang.Object
		{	
			public ImageButton AddComponentButton;
            public LinearLayout ComponentListContainer;
			public RelativeLayout EmptyView;
			public RelativeLayout ZoneNameContainer;
			public TextView NameTextView;
			public TextView LocalOverrideTextView;
			public int Position;
			public ImageButton SettingsButton;
			public ImageButton StatusButton;
			public TextView TemperatureView;
		}
	}
}

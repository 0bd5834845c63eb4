/*
 * Keeps a local store of week profiles in step with the hub. Create, Save and Delete change the
 * store first and then send the item to the hub, while the response handler applies the add,
 * update, remove and populate replies that come back. Replies are matched by their response code,
 * and each one handled here is flagged so that later handlers skip it. Deleting a profile first
 * moves every zone that uses it onto the default profile, and a zone's current status falls back
 * to Eco when its profile is not in the store.
 */
using System;
using System.Linq;
using Common;

namespace BusinessLogic
{
    /// <summary>
    /// This class is responsible for handling all Sellaza Hub week profiles.
    /// </summary>
    public class WeekProfileLogic : BusinessLogicBase<IWeekProfile>
    {
        /// <summary>
        /// Used only by Delete, to move zones off a profile that is being removed.
        /// </summary>
        private IDataStore<IZone> zoneStore;

        public Guid DefaultWeekProfileId { get; private set; }

        /// <summary>
        /// Creates a new instance of the week profile logic class.
        /// </summary>
        /// <param name="itemStore">Data store for week profiles.</param>
        /// <param name="zoneStore">Data store for zones.</param>
        /// <param name="remoteHub">A remote physical hub.</param>
        public WeekProfileLogic(IDataStore<IWeekProfile> itemStore, IDataStore<IZone> zoneStore, IRemoteHub remoteHub)
            : base(itemStore, remoteHub, new[] {"B02", "V02", "S02", "H03"})
        {
            this.zoneStore = zoneStore;
            // Stays empty until an H03 reply arrives carrying a profile marked as default.
            this.DefaultWeekProfileId = Guid.Empty;
        }

        /// <summary>
        /// Adds a new week profile and sends it to the Sellaza Hub.
        /// </summary>
        /// <param name="item">The week profile to add.</param>
        public override void Create(IWeekProfile item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Argument cannot be null.");
            }

            // The store changes before the send, so if Send throws the profile stays in the store
            // and the error reaches the caller wrapped in SellazaUnexpectedException.
            ItemStore.Add(item);

            try
            {
                // B02 is the reply code that the handler below treats as a profile added by the
                // hub.
                RemoteHub.Send(new HubCommand("A02", "B02", item.Copy()));
            }
            catch (Exception e)
            {
                throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
            }
        }

        /// <summary>
        /// Deletes the week profile from the hub.
        /// </summary>
        /// <param name="item"></param>
        public override void Delete(IWeekProfile item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Argument cannot be null.");
            }

            // A default profile must exist even when no zone uses the profile being deleted;
            // without one, Delete throws before anything is changed.
            var defaultWeekProfile = ItemStore.Items.FirstOrDefault(x => x.IsDefault);

            if (defaultWeekProfile == null)
            {
                throw new SellazaBusinessLogicException("Default week profile was not found.");
            }

            // Each zone found is pointed at the default profile and written back through
            // zoneStore.Update, before the profile itself leaves the store.
            var zones = zoneStore.GetItems(x => x.ActiveWeekProfileId == item.Id);

            foreach (var zone in zones)
            {
                zone.ActiveWeekProfileId = defaultWeekProfile.Id;
                zoneStore.Update(zone);
            }
            
            // Removed locally before the send, so a failed send still leaves the profile gone from
            // the store.
            ItemStore.Remove(item);

            try
            {
                RemoteHub.Send(new HubCommand("R02", "S02", item.Copy()));
            }
            catch (Exception e)
            {
                throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
            }
        }

        /// <summary>
        /// Saves the week profile with the new changes.
        /// </summary>
        /// <param name="item">Called when the user save his/her changes to the week profile</param>
        public override void Save(IWeekProfile item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Argument cannot be null.");
            }
            
            ItemStore.Update(item);

            try
            {
                RemoteHub.Send(new HubCommand("U02", "V02", item.Copy()));
            }
            catch (Exception e)
            {
                throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
            }
        }

        protected override void communicationsManager_HubResponseReceived(object sender, HubResponseReceivedEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (!canHandle(e.HubResponse.Response))
            {
                return;
            }

            var receivedWeekProfile = e.HubResponse.Item as IWeekProfile;
            if (receivedWeekProfile == null)
            {
                return;
            }

            switch (e.HubResponse.Response)
            {
                case "B02":
                    ItemStore.Add(receivedWeekProfile);
                    e.Handled = true;
                    break;

                case "V02":
                    ItemStore.Update(receivedWeekProfile);
                    e.Handled = true;
                    break;

                case "S02":
                    ItemStore.Remove(receivedWeekProfile);
                    e.Handled = true;
                    break;

                // Populate replies may carry several profiles; each one marked as default
                // overwrites DefaultWeekProfileId, so the last one received wins.
                case "H03":
                    if (receivedWeekProfile.IsDefault)
                    {
                        DefaultWeekProfileId = receivedWeekProfile.Id;
                    }

                    ItemStore.Populate(receivedWeekProfile);
                    e.Handled = true;
                    break;
            }
        }

        public Status GetCurrentActiveStatusForZone(IZone zone)
        {
            var currentWeekProfile = ItemStore.Items.FirstOrDefault(w => w.Id == zone.ActiveWeekProfileId);
            // Example: a zone whose ActiveWeekProfileId matches no stored profile reports
            // Status.Eco.
            return currentWeekProfile != null ? currentWeekProfile.GetCurrentStatus() : Status.Eco;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace BusinessLogic
{
    /// <summary>
    /// This class is responsible for handling all Sellaza Hub overrides.
    /// </summary>
    public class OverrideLogic : BusinessLogicBase<IOverride>
    {
        private readonly IDataStore<IHub> hubStore;

        /// <summary>
        /// Creates a new instance of the Override logic class.
        /// </summary>
        /// <param name="overrideStore">Data store for overrides.</param>
        /// <param name="hubStore">Data store for hubs.</param>
        /// <param name="remoteHub">A remote physical hub.</param>
        /// <param name="hubLogic">The hub logic</param>
        public OverrideLogic(IDataStore<IOverride> overrideStore, IDataStore<IHub> hubStore, IRemoteHub remoteHub, HubLogic hubLogic)
            : base(overrideStore, remoteHub, new[] {"B03", "H04", "S03"})
        {
            this.hubStore = hubStore;
        }

        /// <summary>
        /// Adds a new override and sends it to the Sellaza Hub.
        /// </summary>
        /// <param name="item">Has to be either hub, zone or component override.</param>
        public override void Create(IOverride item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Argument cannot be null");
            }

            // Only Hub, Zone and Component are accepted. Any other value is rejected here, before
            // anything is written to the store.
            if (item.Target < OverrideTarget.Hub || item.Target > OverrideTarget.Component)
            {
                throw new ArgumentOutOfRangeException("overrideTarget", "invalid enum value");
            }

            // A hub-wide override carries no target id. Zone and component overrides must name a
            // target, so Guid.Empty is not allowed for them.
            if (item.Target == OverrideTarget.Hub && item.TargetId != Guid.Empty)
            {
                throw new ArgumentException("overrideTargetId has to be -1 when overrideTarget is Hub");
            }

            if (item.Target != OverrideTarget.Hub && item.TargetId == Guid.Empty)
            {
                throw new ArgumentException("negative overrideTargetId not allowed when overrideTarget is Zone or Component");
            }

            try
            {
                // The existing overrides for this target are collected before the new item is
                // added. The new override therefore cannot appear in this list, and the cleanup
                // step below never removes it.
                IEnumerable<IOverride> overrides = ItemStore.GetItems(x => x.Target == item.Target && x.TargetId == item.TargetId);

                // The new override is stored before the target checks run. If a check below
                // throws, the catch takes it out again, and the older overrides for the same
                // target are not removed.
                ItemStore.Add(item);

                // Set the active override.
                switch (item.Target)
                {
                    case OverrideTarget.Hub:
                        // Only the first hub in the store is used. The hub's ActiveOverrideId is
                        // what isGlobalOverrideSet later uses to find the global override.
                        var hub = hubStore.Items.FirstOrDefault();

                        if (hub == null)
                        {
                            throw new SellazaBusinessLogicException("Did not find hub instance");
                        }

                        hub.ActiveOverrideId = item.Id;
                        hubStore.Update(hub);
                        break;

                    case OverrideTarget.Zone:
                        // Check if the zone exist.
                        if (Globals.CurrentZoneLogic.ItemStore.Items.Count(z => z.Id == item.TargetId) == 0)
                        {
                            throw new SellazaBusinessLogicException("Failed to create zone override: zone doesn't exist");
                        }

                        break;

                    // Component overrides, and any other target, reach this throw. The throw is
                    // wrapped in SellazaUnexpectedException below.
                    default:
                        throw new NotImplementedException();
                }

                // Remove overrides matching the new target.
                foreach (IOverride override_ in overrides)
                {
                    ItemStore.Remove(override_);
                }

                // A copy is sent, so later changes to the caller's item do not change the queued
                // command. B03 is the response expected back from the hub.
                RemoteHub.Send(new HubCommand("A03", "B03", item.Copy()));
            }
            catch (Exception e)
            {
                ItemStore.Remove(item);
                throw new SellazaUnexpectedException("Unexpected exception caught while attempting to send Create override command", e);
            }
        }

        /// <summary>
        /// Not supported by Sellaza Hub so a empty override will be sent instead
        /// </summary>
        /// <param name="item">IOverride object</param>
        public override void Delete(IOverride item)
        {
            // The caller's object is changed in place. With Mode set to Normal, Create stores it as
            // the replacement override, which isLocal/isGlobalOverrideSet then treat as no
            // override at all.
            item.Mode = OverrideMode.Normal;
            this.Create(item);
        }

        /// <summary>
        /// Not supported by Sellaza Hub
        /// </summary>
        /// <param name="item"></param>
        public override void Save(IOverride item)
        {
            throw new InvalidOperationException("Method should not be called!");
        }

        protected override void communicationsManager_HubResponseReceived(object sender, HubResponseReceivedEventArgs e)
        {
            // Handlers share a single response event, so a response that another logic class has
            // already consumed is skipped.
            if (e.Handled)
            {
                return;
            }

            if (!canHandle(e.HubResponse.Response))
            {
                return;
            }

            var receivedOverride = e.HubResponse.Item as IOverride;
            if (receivedOverride == null)
            {
                return;
            }

            switch (e.HubResponse.Response)
            {
                // B03 may repeat an override that this program already added locally, so it goes
                // through addOverrideFromHub to avoid a duplicate.
                case "B03":
                    addOverrideFromHub(receivedOverride);
                    e.Handled = true;
                    break;

                case "S03":
                    ItemStore.Remove(receivedOverride);
                    e.Handled = true;
                    break;

                case "H04":
                    ItemStore.Populate(receivedOverride);
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Drops a locally stored override that matches the incoming one, then stores the hub's
        /// version. The hub's copy always wins.
        /// </summary>
        private void addOverrideFromHub(IOverride @override)
        {
            /*
             * Remove any saved impulse override, before adding:
             * User sets an override on the Hub. Program will send A03 with CRC code, hub will then read saved overrides and respond with B03
             * followed by S03 and then H04. They are basically sent in that order with nothing between to tell "Adding" from "Removal" and authority
             * is with the hub. When responses B03 and S03 are received, Program will now be aware that there are 2 overrides with possibly same target.
             */

            IOverride incomplete = findIncomplete(@override);

            if (incomplete != null)
            {
                ItemStore.Remove(incomplete);
            }

            ItemStore.Add(@override);
        }

        /// <summary>
        /// Finds a stored override equal to the given one in mode, target, target id and type.
        /// Duration and Period overrides are also compared on their times.
        /// </summary>
        private IOverride findIncomplete(IOverride @override)
        {
            return ItemStore.Items.FirstOrDefault(item =>
            {
                if (
                    item.Mode != @override.Mode ||
                    item.Target != @override.Target ||
                    item.TargetId != @override.TargetId ||
                    item.Type != @override.Type)
                {
                    return false;
                }

                switch (item.Type)
                {
                    case OverrideType.Timer:
                        // Times are compared only to the minute through the yyyyMMddHHmm format.
                        // For example, 10:15:07 and 10:15:59 count as equal, so differences in
                        // seconds from the hub do not block the match.
                        if (((ITimerOverride) item).EndTime.ToString("yyyyMMddHHmm") != ((ITimerOverride) @override).EndTime.ToString("yyyyMMddHHmm"))
                        {
                            return false;
                        }

                        break;

                    case OverrideType.FromTo:
                        var storedPeriod = (IFromToOverride) item;
                        var receivedPeriod = (IFromToOverride) @override;

                        if (storedPeriod.From.ToString("yyyyMMddHHmm") != receivedPeriod.From.ToString("yyyyMMddHHmm") ||
                            storedPeriod.To.ToString("yyyyMMddHHmm") != receivedPeriod.To.ToString("yyyyMMddHHmm"))
                        {
                            return false;
                        }

                        break;
                }

                return true;
            });
        }

        /// <summary>
        /// Only the first override whose TargetId equals the zone id is checked. An override with
        /// Mode Normal counts as not set. The ref argument is changed only when the method returns
        /// true.
        /// </summary>
        public bool isLocalOverrideSet(IZone zone, ref IOverride overrideInstanceRef)
        {
            IOverride localOverride = ItemStore.Items.FirstOrDefault(o => o.TargetId == zone.Id);
            if (localOverride != null && localOverride.Mode != OverrideMode.Normal)
            {
                overrideInstanceRef = localOverride;
                return true;
            }
            return false;
        }

        public bool isGlobalOverrideSet(IZone zone, ref IOverride overrideInstanceRef, IHub activeHub)
        {
            // If activeHub is null, nothing matches and the result is false. The zone argument is
            // not used, so the same global override applies to every zone.
            IOverride globalOverride = ItemStore.Items.FirstOrDefault(o => (activeHub != null) && o.Id == activeHub.ActiveOverrideId);
            if (globalOverride != null && globalOverride.Mode != OverrideMode.Normal)
            {
                overrideInstanceRef = globalOverride;
                return true;
            }
            return false;
        }

        public OverrideMode getLocalOverrideModeGivenCurrentGlobalOverride(OverrideMode currentGlobalOverride)
        {
            // Picks the opposite of the global mode. Comfort gives Eco, and any other mode,
            // including Away, gives Comfort.
            return currentGlobalOverride == OverrideMode.Comfort ? OverrideMode.Eco : OverrideMode.Comfort;
        }

        public OverrideMode getLocalOverrideModeGivenWeekProfileForZone(IZone zone, WeekProfileLogic weekProfileLogic)
        {
            // Picks the opposite of the week schedule's current status. Comfort gives Eco, and
            // anything else gives Comfort.
            return weekProfileLogic.GetCurrentActiveStatusForZone(zone) == Status.Comfort ? OverrideMode.Eco : OverrideMode.Comfort;
        }

        public int getNumberOfActiveLocalOverrides(ZoneLogic zoneLogic)
        {
            List<IZone> zones = zoneLogic.ItemStore.Items.ToList();

            var activeZones = 0;
            IOverride overrideInstanceRef = null;
            foreach (IZone z in zones)
            {
                if (isLocalOverrideSet(z, ref overrideInstanceRef))
                {
                    activeZones ++;
                }
            }

            return activeZones;
        }

        public void removeAllActiveLocalOverrides(ZoneLogic zoneLogic)
        {
            List<IZone> zones = zoneLogic.ItemStore.Items.ToList();

            foreach (IZone z in zones)
            {
                try
                {
                    // A Normal override is sent for each zone, including zones that have no
                    // override. Every zone therefore triggers its own hub command.
                    INowOverride emptyZoneOverride = CommandFactory.Override.CreateNowOverride(OverrideMode.Normal, OverrideTarget.Zone, z.Id);
                    Delete(emptyZoneOverride);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Turns the zone override off if one is set. Otherwise it creates a local override
        /// opposite to the global override, or, when no global override is set, opposite to the
        /// week schedule.
        /// </summary>
        public void toggleLocalOverride(IZone zone, IHub activeHub, WeekProfileLogic weekProfileLogic)
        {
            IOverride zoneOverride = null;
            IOverride overrideInstanceRef = null;

            if (isLocalOverrideSet(zone, ref overrideInstanceRef))
            {
                try
                {
                    zoneOverride = CommandFactory.Override.CreateNowOverride(OverrideMode.Normal, OverrideTarget.Zone, zone.Id);
                    Delete(zoneOverride);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else if (isGlobalOverrideSet(zone, ref overrideInstanceRef, activeHub))
            {
                try
                {
                    zoneOverride = CommandFactory.Override.CreateNowOverride(getLocalOverrideModeGivenCurrentGlobalOverride(overrideInstanceRef.Mode), OverrideTarget.Zone, zone.Id);
                    Create(zoneOverride);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                try
                {
                    zoneOverride = CommandFactory.Override.CreateNowOverride(getLocalOverrideModeGivenWeekProfileForZone(zone, weekProfileLogic), OverrideTarget.Zone, zone.Id);
                    Create(zoneOverride);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}

/*
 * Manages zones in the same way as the other logic classes: Create, Save and Delete change the
 * zone store and then send a command, and the response handler applies the hub's add, update,
 * remove and populate replies. It also sets the rules for placing components in zones. An NTB2R
 * cannot share a zone with other component kinds, except SellazaSenseBox, and the highest allowed
 * set point depends on which components a zone holds. Adding a component can lower the zone's
 * temperatures and save the zone. The status icon for a zone comes from the shared override logic,
 * checking the local override first, then the global one, then the week profile.
 */
using System;
using System.Linq;
using Common;
using Common.Enums;

namespace BusinessLogic
{
    /// <summary>
    /// This class is responsible for handling all Sellaza Hub zones.
    /// </summary>
    public class ZoneLogic : BusinessLogicBase<IZone>
    {
        /// <summary>
        /// Read by the placement and set point rules, and updated by Delete when components are
        /// detached from a zone.
        /// </summary>
        private readonly IDataStore<IComponent> componentStore;

        /// <summary>
        /// Creates a new instance of the zone logic class.
        /// </summary>
        /// <param name="itemStore">Data store for zones.</param>
        /// <param name="componentStore">Data store for components.</param>
        /// <param name="remoteHub">A remote physical hub.</param>
        public ZoneLogic(IDataStore<IZone> itemStore, IDataStore<IComponent> componentStore, IRemoteHub remoteHub)
            : base(itemStore, remoteHub, new []{"B00", "V00", "S00", "H01"})
        {
            this.componentStore = componentStore;
        }

        /// <summary>
        /// Adds a new zone and sends it to the Sellaza Hub.
        /// </summary>
        /// <param name="item"></param>
        public override void Create(IZone item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Parameter cannot be null.");
            }

            // The store changes before the send, so a failed send leaves the zone in the store and
            // rethrows wrapped in SellazaUnexpectedException.
            ItemStore.Add(item);

            try
            {
                RemoteHub.Send(new HubCommand("A00", "B00", item.Copy()));
            }
            catch (Exception e)
            {
                throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
            }
        }

        /// <summary>
        /// Deletes a zone from the Sellaza Hub and handles the deletion of child objects such as a component.
        /// </summary>
        /// <param name="item">The zone to delete.</param>
        public override void Delete(IZone item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Parameter cannot be null.");
            }
            
            // When a zone is deleted - set components zone id to empty if the component is assigned to the zone.
            foreach (IComponent component in componentStore.GetItems(x => x.TemperatureSensorForZoneId == item.Id || x.ZoneId == item.Id))
            {
                // A component can point at the zone as a member, as its temperature sensor, or
                // both. Each link is cleared separately, so a member of this zone that senses for
                // another zone keeps that other link.
                if (component.ZoneId == item.Id)
                {
                    component.ZoneId = Guid.Empty;
                }
                if (component.TemperatureSensorForZoneId == item.Id)
                {
                    component.TemperatureSensorForZoneId = Guid.Empty;
                }

                // Each matching component is written back once, even when both of its links were
                // cleared.
                componentStore.Update(component);
            }

            // Components are detached before the zone is removed and the R00 command is sent.
            ItemStore.Remove(item);

            try
            {
                RemoteHub.Send(new HubCommand("R00", "S00", item.Copy()));
            }
            catch (Exception e)
            {
                throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
            }
        }

        /// <summary>
        /// Saves an zone to the Sellaza Hub.
        /// </summary>
        /// <param name="item"></param>
        public override void Save(IZone item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Parameter cannot be null.");
            }

            ItemStore.Update(item);

            try
            {
                RemoteHub.Send(new HubCommand("U00", "V00", item.Copy()));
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

            var receivedZone = e.HubResponse.Item as IZone;
            if (receivedZone == null)
            {
                return;
            }

            // B00 adds, V00 updates, S00 removes and H01 populates; any other code that canHandle
            // accepts is left unhandled.
            switch (e.HubResponse.Response)
            {
                case "B00":
                    ItemStore.Add(receivedZone);
                    e.Handled = true;

                    break;

                case "V00":
                    ItemStore.Update(receivedZone);
                    e.Handled = true;

                    break;

                case "S00":
                    ItemStore.Remove(receivedZone);
                    e.Handled = true;

                    break;

                case "H01":
                    ItemStore.Populate(receivedZone);
                    e.Handled = true;
                    break;
            }
        }

        public SaveComponentResult TryAddComponentToZone(IZone zone, IComponent component, bool isGlobalTempChkChecked, bool isLocalTempChkChecked, bool saveComponentAsLocal)
        {
            // When the rules refuse the component, it is returned unchanged together with the
            // refusal.
            SaveComponentResult result = CanAddComponentToZone(zone, component);

            if (result != SaveComponentResult.Ok)
            {
                return result;
            }

            // Both links are cleared first, so a component moved from another zone loses its old
            // assignment. The component is only changed in memory here; this method does not write
            // it to componentStore.
            component.ZoneId = Guid.Empty;
            component.TemperatureSensorForZoneId = Guid.Empty;

            // Special component NTC.
            if (component.ProductName == ComponentProductName.SellazaSenseBox)
            {
                // SellazaSenseBox as local: it joins the zone and senses for it only if the local
                // box is ticked. Otherwise it never joins: with saveComponentAsLocal false and
                // isGlobalTempChkChecked true, ZoneId stays empty and TemperatureSensorForZoneId
                // becomes the zone id.
                if (saveComponentAsLocal)
                {
                    component.ZoneId = zone.Id;
                    if (isLocalTempChkChecked)
                    {
                        component.TemperatureSensorForZoneId = zone.Id;
                    }
                }
                else
                {
                    if (isGlobalTempChkChecked)
                    {
                        component.TemperatureSensorForZoneId = zone.Id;
                    }
                }
            }
            else  // Any other component
            {
                // Any other component joins the zone, and the zone's set points are then brought
                // within the limits for mixed components.
                component.ZoneId = zone.Id;
                CheckAndSetDefaultSetPointForZone(zone, component);

            }

            return result;
        }

        /// <summary>
        /// An NTB2R is refused when the zone holds any component that is not an NTB2R or
        /// SellazaSenseBox. Any other non-SenseBox component is refused when the zone holds an
        /// NTB2R. A SellazaSenseBox is always accepted.
        /// </summary>
        public SaveComponentResult CanAddComponentToZone(IZone zone, IComponent component)
        {
            if (component.ProductName == ComponentProductName.NTB2R)
            {
                var count = componentStore.Items.Count(c => c.ZoneId == zone.Id && c.ProductName != ComponentProductName.NTB2R && c.ProductName != ComponentProductName.SellazaSenseBox);
                if (count > 0)
                {
                    return SaveComponentResult.ZoneAlreadyPopulatedByOtherComponents;
                }
            }
            else
            {
                if (component.ProductName != ComponentProductName.SellazaSenseBox && ZoneHasNTB2R(zone))
                {
                    return SaveComponentResult.ZoneAlreadyHasAThermostat;
                }
            }

            return SaveComponentResult.Ok;
        }

        public bool CanSetEcoAndComfortTempIndependentlyForZone(IZone zone)
        {
            // True for an empty zone or one holding only NTB2R and SellazaSenseBox components.
            // Example: one NTB2R plus one SenseBox gives a count of 0, so the answer is true and
            // the limit is 40.
            var count = componentStore.Items.Count(c => c.ZoneId == zone.Id && c.ProductName != ComponentProductName.NTB2R && c.ProductName != ComponentProductName.SellazaSenseBox);
            return count == 0;
        }

        private bool CanSetEcoAndComfortAbove30(IZone zone)
        {
            // Check if the activeZone can have mixed types of components.
            // Set temperatures above 30 degrees is only allowed when mixed components i allowed.
            return CanSetEcoAndComfortTempIndependentlyForZone(zone);
        }

        private bool ZoneHasNTB2R(IZone zone)
        {
            // Stops at the first NTB2R found among the zone's members.
            foreach (IComponent c in componentStore.Items.Where(c => c.ZoneId == zone.Id).ToList())
            {
                if (c.ProductName == ComponentProductName.NTB2R)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 40 when the zone holds only NTB2R and SenseBox components or none, otherwise 30.
        /// </summary>
        public int ZoneMaxSetPointEco(IZone zone)
        {
            if (CanSetEcoAndComfortAbove30(zone))
            {
                return 40;
            }
            return 30;
        }

        public int ZoneMaxSetPointComfort(IZone zone)
        {
            if (CanSetEcoAndComfortAbove30(zone))
            {
                return 40;
            }
            return 30;
        }

        public int ZoneMinSetPointEco(IZone zone)
        {
            // Fixed at 7, whatever the zone holds.
            return 7;
        }

        public int GetDefaultEcoSetPoint()
        {
            return 16;
        }

        public int GetDefaultComfortSetPoint()
        {
            return 22;
        }

        /// <summary>
        /// Runs only for a component that is not an NTB2R. The zone is saved, which sends U00 to
        /// the hub, only if at least one value changed.
        /// </summary>
        private void CheckAndSetDefaultSetPointForZone(IZone zone, IComponent component)
        {
            if (component.ProductName != ComponentProductName.NTB2R)
            {
                bool changed = false;
                // Values above 30 reset to the defaults of 22 for comfort and 16 for eco, the same
                // numbers that GetDefaultComfortSetPoint and GetDefaultEcoSetPoint return.
                if (zone.ComfortTemperature > 30)
                {
                    zone.ComfortTemperature = 22;
                    changed = true;
                }
                if (zone.EcoTemperature > 30)
                {
                    zone.EcoTemperature = 16;
                    changed = true;
                }
                // Checked after the caps so that eco never ends above comfort. Example: comfort 12
                // and eco 31 become eco 16 from the cap, then eco 12 here. Comfort 20 and eco 25
                // become eco 20.
                if (zone.EcoTemperature > zone.ComfortTemperature)
                {
                    zone.EcoTemperature = zone.ComfortTemperature;
                    changed = true;
                }

                if (changed) Save(zone);
            }
        }

        public ZoneIcon getZoneStatusIcon(IZone zone, WeekProfileLogic weekProfileLogic)
        {
            ZoneIcon icon = ZoneIcon.WeekProgramComfort;

            IOverride overrideInstanceRef = null;

            // A local override wins even when zone.AllowOverride is false. isLocalOverrideSet
            // skips overrides in Normal mode, so only other modes reach this switch.
            if (Globals.CurrentOverrideLogic.isLocalOverrideSet(zone, ref overrideInstanceRef))
            {
                switch (overrideInstanceRef.Mode)
                {
                    case OverrideMode.Comfort:
                        icon = ZoneIcon.OverrideComfort;
                        break;
                    case OverrideMode.Away:
                        icon = ZoneIcon.OverrideAway;
                        break;
                    case OverrideMode.Eco:
                        icon = ZoneIcon.OverrideEco;
                        break;
                    default:
                        // An override mode other than Comfort, Away or Eco has no icon and throws.
                        throw new SellazaUnexpectedException("Unexpected exception caught. Local override is not a valid one");
                }
            }
            else if (Globals.CurrentOverrideLogic.isGlobalOverrideSet(zone, ref overrideInstanceRef, Globals.ActiveHub))
            {
                // A global override shows only in zones that allow overrides. Other zones show the
                // locked week program icon instead.
                if (!zone.AllowOverride)
                {
                    icon = getLockedWeekProgramIcon(zone, weekProfileLogic);
                }
                else
                {
                    switch (overrideInstanceRef.Mode)
                    {
                        case OverrideMode.Comfort:
                            icon = ZoneIcon.OverrideComfort;
                            break;
                        case OverrideMode.Away:
                            icon = ZoneIcon.OverrideAway;
                            break;
                        case OverrideMode.Eco:
                            icon = ZoneIcon.OverrideEco;
                            break;
                        default:
                            throw new SellazaUnexpectedException("Unexpected exception caught. Global is not a valid one");
                    }
                }
            }
            else
            {
                if (!zone.AllowOverride)
                {
                    icon = getLockedWeekProgramIcon(zone, weekProfileLogic);
                }
                else
                {
                    // With no override set, the week profile's current status picks the icon, and
                    // any status not listed shows as comfort.
                    switch (weekProfileLogic.GetCurrentActiveStatusForZone(zone))
                    {
                        case Status.Comfort:
                            icon = ZoneIcon.WeekProgramComfort;
                            break;
                        case Status.Eco:
                            icon = ZoneIcon.WeekProgramEco;
                            break;
                        case Status.Away:
                            icon = ZoneIcon.WeekProgramAway;
                            break;
                        case Status.Off:
                            icon = ZoneIcon.WeekProgramOff;
                            break;
                        default:
                            icon = ZoneIcon.WeekProgramComfort;
                            break;

                    }
                }
            }
            return icon;

        }

        /// <summary>
        /// Locked counterpart of the week program icons, used when a zone does not allow overrides.
        /// Any status not listed falls back to the locked comfort icon.
        /// </summary>
        private ZoneIcon getLockedWeekProgramIcon(IZone zone, WeekProfileLogic weekProfileLogic)
        {
            ZoneIcon icon = ZoneIcon.WeekProgramComfortLock;
            switch (weekProfileLogic.GetCurrentActiveStatusForZone(zone))
            {
                case Status.Comfort:
                    icon = ZoneIcon.WeekProgramComfortLock;
                    break;
                case Status.Eco:
                    icon = ZoneIcon.WeekProgramEcoLock;
                    break;
                case Status.Away:
                    icon = ZoneIcon.WeekProgramAwayLock;
                    break;
                case Status.Off:
                    icon = ZoneIcon.WeekProgramOffLock;
                    break;
                default:
                    icon = ZoneIcon.WeekProgramComfortLock;
                    break;

            }
            return icon;
        }
    }
}

/*
 * Checks the command line that each user action on zones, components and week profiles sends, and
 * how replies from the hub update the stores. Each command's reply code follows the pairing seen
 * here: A.. waits for B.., U.. for V.. and R.. for S.., with the same number. Logic.Zone builds a
 * zone known to the hub by the given number, and an entity without such a number is sent with -1.
 */
using System;
using System.Linq;
using BusinessLogic;
using Common;
using Common.Enums;
using Xunit;

namespace Sellaza.Tests.BusinessLogic
{
    /// <summary>
    /// Zone, component and week profile logic: what each user action hands the hub.
    /// </summary>
    [Collection("Globals")]
    public class LogicCommandTests
    {
        private readonly Logic logic = new Logic();

        [Fact]
        public void ZoneCreateSaveDeleteSendTheZoneCommands()
        {
            var zone = logic.Zone(1, "Office");
            // A fresh Guid has no hub number yet, so the create line below carries -1 where the
            // save of zone 1 carries 1.
            zone.Id = Guid.NewGuid();
            logic.Zones.Create(zone);
            Assert.Equal("A00 -1 Office 0 22 15 1 -1", logic.LastLine);
            Assert.Equal("B00", logic.LastResponse);

            zone = logic.Zone(1, "Office");
            logic.Zones.Save(zone);
            Assert.Equal("U00 1 Office 0 22 15 1 -1", logic.LastLine);
            Assert.Equal("V00", logic.LastResponse);

            logic.Zones.Delete(zone);
            Assert.Equal("R00 1 Office 0 22 15 1 -1", logic.LastLine);
            Assert.Equal("S00", logic.LastResponse);
            // Deleting also takes the zone out of the store.
            Assert.DoesNotContain(logic.Zones.ItemStore.Items, z => z.Id == zone.Id);
        }

        [Fact]
        public void ANameIsSentWithNoBreakSpacesAndNoNameGivesNoCommand()
        {
            logic.Zones.Save(logic.Zone(1, "Living room"));
            Assert.Equal("U00 1 Living\u00A0room 0 22 15 1 -1", logic.LastLine);

            logic.Zones.Save(logic.Zone(2, null));
            // A zone with no name sends nothing, and LastLine throws NullReferenceException when
            // nothing has been sent.
            Assert.Throws<NullReferenceException>(() => logic.LastLine);
        }

        [Fact]
        public void DeletingAZoneReleasesItsComponents()
        {
            var zone = logic.Zone(1, "Office");
            logic.Zones.ItemStore.Add(zone);
            var heater = CommandFactory.Component.Create("168112121199");
            heater.ZoneId = zone.Id;
            heater.TemperatureSensorForZoneId = zone.Id;
            logic.Components.ItemStore.Add(heater);

            // Deleting the zone clears both links that point at it, as member zone and as
            // temperature sensor zone.
            logic.Zones.Delete(zone);

            Assert.Equal(Guid.Empty, heater.ZoneId);
            Assert.Equal(Guid.Empty, heater.TemperatureSensorForZoneId);
        }

        [Fact]
        public void AnNtb2rZoneTakesNoOtherComponentAndJoiningCapsTheSetpoints()
        {
            var zone = logic.Zone(1, "Office");
            // Comfort is set to 35, yet the save sent on joining is the same line as for an
            // unchanged zone.
            zone.ComfortTemperature = 35;
            logic.Zones.ItemStore.Add(zone);
            var heater = CommandFactory.Component.Create("168112121199");

            // Joining sets the heater's ZoneId and saves the zone.
            Assert.Equal(SaveComponentResult.Ok, logic.Zones.TryAddComponentToZone(zone, heater, false, false, false));
            Assert.Equal(zone.Id, heater.ZoneId);
            Assert.Equal("U00 1 Office 0 22 15 1 -1", logic.LastLine);
            logic.Components.ItemStore.Add(heater);

            var ntb2r = CommandFactory.Component.Create("210112121199");
            // A zone that already holds another component refuses the ntb2r.
            Assert.Equal(SaveComponentResult.ZoneAlreadyPopulatedByOtherComponents, logic.Zones.CanAddComponentToZone(zone, ntb2r));
            logic.Components.ItemStore.Remove(heater);
            ntb2r.ZoneId = zone.Id;
            logic.Components.ItemStore.Add(ntb2r);
            // The other way round, a zone holding the ntb2r refuses the heater as already having a
            // thermostat.
            Assert.Equal(SaveComponentResult.ZoneAlreadyHasAThermostat, logic.Zones.CanAddComponentToZone(zone, heater));
        }

        [Fact]
        public void HubRepliesLandInTheStoreOfTheLogicThatTakesThem()
        {
            var zone = logic.Zone(3, "Attic");
            // Reply reports whether some logic took the message; an H01 zone lands in the zone
            // store.
            Assert.True(logic.Remote.Reply("H01", zone).Handled);
            Assert.Contains(zone, logic.Zones.ItemStore.Items);

            // An H01 carrying a component is reported unhandled, and S00 for the zone removes it
            // from the store.
            Assert.False(logic.Remote.Reply("H01", CommandFactory.Component.Create("168112121199")).Handled);
            Assert.True(logic.Remote.Reply("S00", zone).Handled);
            Assert.Empty(logic.Zones.ItemStore.Items);
        }

        [Fact]
        public void ComponentCreateSaveDeleteSendTheComponentCommands()
        {
            var heater = CommandFactory.Component.Create("168112121199");
            heater.Name = "New heater";
            // The Guid mapped to hub zone 1 makes the component lines carry 1 for its zone.
            heater.ZoneId = logic.Mapper.GetOrAddMapping(1, EntityType.Zone);

            logic.Components.Create(heater);
            Assert.Equal("A01 168112121199 0 New\u00A0heater 0 1 -1 -1", logic.LastLine);
            Assert.Equal("B01", logic.LastResponse);
            logic.Components.Save(heater);
            Assert.Equal("U01 168112121199 0 New\u00A0heater 0 1 -1 -1", logic.LastLine);
            Assert.Equal("V01", logic.LastResponse);
            logic.Components.Delete(heater);
            Assert.Equal("R01 168112121199 0 New\u00A0heater 0 1 -1 -1", logic.LastLine);
            Assert.Equal("S01", logic.LastResponse);
        }

        [Fact]
        public void WeekProfileCreateSaveDeleteSendTheWeekProfileCommands()
        {
            var standard = CommandFactory.WeekProfile.Create("Standard");
            standard.IsDefault = true;
            logic.WeekProfiles.ItemStore.Add(standard);
            var evening = CommandFactory.WeekProfile.Create("Evening");
            // Each of the seven days is sent as 00001, and the days are joined by commas.
            var days = string.Join(",", Enumerable.Repeat("00001", 7));

            logic.WeekProfiles.Create(evening);
            Assert.Equal("A02 -1 Evening " + days, logic.LastLine);
            Assert.Equal("B02", logic.LastResponse);
            // Mapping hub number 21 to the profile's Id makes the save and delete lines carry 21
            // where the create line had -1.
            evening.Id = logic.Mapper.GetOrAddMapping(21, EntityType.WeekProgram);
            logic.WeekProfiles.Save(evening);
            Assert.Equal("U02 21 Evening " + days, logic.LastLine);
            Assert.Equal("V02", logic.LastResponse);
            logic.WeekProfiles.Delete(evening);
            Assert.Equal("R02 21 Evening " + days, logic.LastLine);
            Assert.Equal("S02", logic.LastResponse);
        }

        [Fact]
        public void EachDayAndEachCopyOfAWeekProfileKeepsItsOwnSlots()
        {
            var standard = CommandFactory.WeekProfile.Create("Standard");
            // Changing Monday's first slot leaves Tuesday's as it was, so the days don't share one
            // array.
            standard.Profile[WeekDay.Monday][0] = (int)Status.Eco;
            Assert.Equal((int)Status.Comfort, standard.Profile[WeekDay.Tuesday][0]);

            var copy = standard.CreateCopyWithName("Copy");
            // Changing the copy leaves the original as it was, so CreateCopyWithName copies the
            // slots too.
            copy.Profile[WeekDay.Tuesday][0] = (int)Status.Eco;
            Assert.Equal((int)Status.Comfort, standard.Profile[WeekDay.Tuesday][0]);

            standard.IsDefault = standard.IsReadOnly = true;
            // Copy keeps the default and read-only flags.
            var sent = (IWeekProfile)standard.Copy();
            Assert.True(sent.IsDefault && sent.IsReadOnly);
        }

        [Fact]
        public void ADisposedLogicTakesNoMoreHubReplies()
        {
            // After Dispose, the zone logic ignores an H01 reply.
            logic.Zones.Dispose();
            logic.Remote.Reply("H01", logic.Zone(1, "Office"));
            Assert.Empty(logic.Zones.ItemStore.Items);
        }

        [Fact]
        public void DeletingAWeekProfileMovesItsZonesToTheDefaultOrIsRefusedWithoutOne()
        {
            var evening = CommandFactory.WeekProfile.Create("Evening");
            logic.WeekProfiles.ItemStore.Add(evening);
            var zone = logic.Zone(1, "Office");
            zone.ActiveWeekProfileId = evening.Id;
            logic.Zones.ItemStore.Add(zone);

            // With no default profile to move its zone to, the delete throws and nothing is sent.
            Assert.Throws<SellazaBusinessLogicException>(() => logic.WeekProfiles.Delete(evening));
            Assert.Empty(logic.Remote.Sent);

            var standard = CommandFactory.WeekProfile.Create("Standard");
            standard.IsDefault = true;
            logic.WeekProfiles.ItemStore.Add(standard);
            logic.WeekProfiles.Delete(evening);
            // With a default present, the zone moves to it and a single R02 goes out.
            Assert.Equal(standard.Id, zone.ActiveWeekProfileId);
            Assert.Equal("R02", logic.Remote.Sent.Single().Operation);
        }
    }
}

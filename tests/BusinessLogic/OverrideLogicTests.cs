/*
 * Checks the A03 lines that overrides produce, and which override counts as active for the hub and
 * for a zone. The constructor runs before each test and gives a hub and a stored zone known to the
 * hub as 1. In the expected lines, -1 and the mode come first, then the kind (0 now, 1 timer, 2
 * from-to, 3 constant), then two times, then the target (0 hub, 1 zone) with the zone's number or
 * -1.
 */
using System;
using System.Linq;
using Common;
using Xunit;

namespace Sellaza.Tests.BusinessLogic
{
    /// <summary>
    /// Overrides for the hub and for a zone, as the command lines of ref/protocol.md.
    /// </summary>
    [Collection("Globals")]
    public class OverrideLogicTests
    {
        private readonly Logic logic = new Logic();
        private readonly IHub hub;
        private readonly IZone zone;

        public OverrideLogicTests()
        {
            hub = logic.AddHub();
            zone = logic.Zone(1, "Office");
            logic.Zones.ItemStore.Add(zone);
        }

        [Theory]
        [InlineData("now", OverrideTarget.Hub, "A03 -1 1 0 -1 -1 0 -1")]
        [InlineData("now", OverrideTarget.Zone, "A03 -1 1 0 -1 -1 1 1")]
        [InlineData("timer", OverrideTarget.Zone, "A03 -1 1 1 201306041530 -1 1 1")]
        [InlineData("fromto", OverrideTarget.Hub, "A03 -1 1 2 201306051800 201306041530 0 -1")]
        [InlineData("constant", OverrideTarget.Zone, "A03 -1 1 3 -1 -1 1 1")]
        public void EachOverrideKindGivesItsCommandLine(string kind, OverrideTarget target, string line)
        {
            var id = target == OverrideTarget.Hub ? Guid.Empty : zone.Id;
            // The seconds are dropped: 15:30:59 is sent as 201306041530.
            var from = new DateTime(2013, 6, 4, 15, 30, 59);
            var to = new DateTime(2013, 6, 5, 18, 0, 0);
            // The from-to line carries the end time 201306051800 before the start time.
            IOverride o = kind == "now" ? CommandFactory.Override.CreateNowOverride(OverrideMode.Comfort, target, id)
                : kind == "timer" ? CommandFactory.Override.CreateTimerOverride(OverrideMode.Comfort, target, id, from)
                : kind == "fromto" ? CommandFactory.Override.CreateFromToOverride(OverrideMode.Comfort, target, id, from, to)
                : (IOverride)CommandFactory.Override.CreateConstantOverride(OverrideMode.Comfort, target, id);

            logic.Overrides.Create(o);

            Assert.Equal(line, logic.LastLine);
            Assert.Equal("B03", logic.LastResponse);
        }

        [Fact]
        public void AHubOverrideBecomesTheHubsActiveOneAndReplacesThePrevious()
        {
            var first = CommandFactory.Override.CreateNowOverride(OverrideMode.Away, OverrideTarget.Hub, Guid.Empty);
            var second = CommandFactory.Override.CreateNowOverride(OverrideMode.Eco, OverrideTarget.Hub, Guid.Empty);
            logic.Overrides.Create(first);
            logic.Overrides.Create(second);

            // The second hub override replaces the first, both as the hub's active one and in the
            // store.
            Assert.Equal(second.Id, hub.ActiveOverrideId);
            Assert.Equal(second, logic.Overrides.ItemStore.Items.Single());
            IOverride active = null;
            // isGlobalOverrideSet hands back the hub's override through active; here it gives Eco.
            Assert.True(logic.Overrides.isGlobalOverrideSet(zone, ref active, hub));
            Assert.Equal(OverrideMode.Eco, active.Mode);
        }

        [Fact]
        public void DeletingAnOverrideSendsANormalOneThatCountsAsNone()
        {
            var o = CommandFactory.Override.CreateNowOverride(OverrideMode.Comfort, OverrideTarget.Zone, zone.Id);
            logic.Overrides.Create(o);
            logic.Overrides.Delete(o);

            // Deleting sends a new A03 for the same zone with the mode field 0 in place of 1, and
            // that override doesn't count as set.
            Assert.Equal("A03 -1 0 0 -1 -1 1 1", logic.LastLine);
            IOverride active = null;
            Assert.False(logic.Overrides.isLocalOverrideSet(zone, ref active));
        }

        [Fact]
        public void AnOverrideForAnUnknownZoneOrAHubWithATargetIsRefused()
        {
            var unknownZone = CommandFactory.Override.CreateNowOverride(OverrideMode.Comfort, OverrideTarget.Zone, Guid.NewGuid());
            // A zone Guid the logic doesn't know is refused with a SellazaUnexpectedException
            // wrapping a SellazaBusinessLogicException, and nothing is stored.
            var ex = Assert.Throws<SellazaUnexpectedException>(() => logic.Overrides.Create(unknownZone));
            Assert.IsType<SellazaBusinessLogicException>(ex.InnerException);
            Assert.Empty(logic.Overrides.ItemStore.Items);

            var hubWithTarget = CommandFactory.Override.CreateNowOverride(OverrideMode.Comfort, OverrideTarget.Hub, zone.Id);
            // A hub override that names a zone throws ArgumentException; across both refusals
            // nothing reaches the hub.
            Assert.Throws<ArgumentException>(() => logic.Overrides.Create(hubWithTarget));
            Assert.Empty(logic.Remote.Sent);
        }
    }
}

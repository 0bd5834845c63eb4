/*
 * Feeds reply lines to HubResponseParser: each known code gives a HubResponse holding that code
 * and an item of the expected interface, or no item for bare codes. The second test shows that
 * items keep the parsed fields and write back the same text through GetCommandStructure. It also
 * shows that hub ids become Guids through the one IdMapper the parser shares, so a zone's week
 * profile id equals that of a profile parsed later. Lines with unknown codes or unreadable fields
 * give null, and a GDN E frame throws with its code.
 */
using System;
using System.Linq;
using BusinessLogic;
using Common;
using Common.Interfaces;
using Communication;
using Communication.Parsing;
using Xunit;

namespace CommunicationTests
{
    /// <summary>The reply lines of protocol.md, through the parser table that Hub is given.</summary>
    public class ParserTests
    {
        /// <summary>
        /// The name has U+00A0 in place of a space; items read it as a plain space and write U+00A0
        /// back.
        /// </summary>
        public const string Hub = "102000000042 My\u00A0hub 300 -1 1.0.0 2188-00-00 20130604";
        public const string Zone = "1 Office 0 22 15 1 -1";
        public const string Component = "168112121199 0 New\u00A0heater 0 1 -1 -1";
        public const string Day = "00000,06001,08000";
        /// <summary>
        /// One identical day per weekday, seven in all.
        /// </summary>
        public const string Week = Day + "," + Day + "," + Day + "," + Day + "," + Day + "," + Day + "," + Day;
        /// <summary>
        /// Sixteen key bytes written as decimal numbers.
        /// </summary>
        public const string Key = "1 2 3 4 5 6 7 8 9 10 11 12 13 14 15 255";

        [Theory]
        [InlineData("H05 " + Hub, typeof(Common.IHub))]
        [InlineData("V03 " + Hub, typeof(Common.IHub))]
        [InlineData("H05 102000000042 My\u00A0hub 300 -1 1.0.0-test42298 2188-00-00 20130604", typeof(Common.IHub))]
        [InlineData("H01 " + Zone, typeof(IZone))]
        [InlineData("B00 " + Zone, typeof(IZone))]
        [InlineData("V00 " + Zone, typeof(IZone))]
        [InlineData("S00 " + Zone, typeof(IZone))]
        [InlineData("H02 " + Component, typeof(IComponent))]
        [InlineData("B01 " + Component, typeof(IComponent))]
        [InlineData("V01 " + Component, typeof(IComponent))]
        [InlineData("S01 " + Component, typeof(IComponent))]
        [InlineData("Y02 168112121199 21.5", typeof(IComponent))]
        [InlineData("Y04 168112121199", typeof(IComponent))]
        [InlineData("Y03 168112121199 1", typeof(IComponentPairing))]
        [InlineData("H03 0 Default " + Week, typeof(IWeekProfile))]
        [InlineData("B02 25 Evening " + Week, typeof(IWeekProfile))]
        [InlineData("V02 25 Evening " + Week, typeof(IWeekProfile))]
        [InlineData("S02 25 Evening " + Week, typeof(IWeekProfile))]
        [InlineData("H04 3 1 0 -1 -1 1 1", typeof(IOverride))]
        [InlineData("B03 3 1 0 -1 -1 1 1", typeof(IOverride))]
        [InlineData("S03 3 1 0 -1 -1 1 1", typeof(IOverride))]
        [InlineData("V06 1 " + Key + " 0 0", typeof(IEncryption))]
        [InlineData("H00", null)]
        [InlineData("Y00", null)]
        [InlineData("Y01", null)]
        public void EveryReplyCodeParsesToItsItem(string line, Type itemType)
        {
            // The trailing carriage return that lines carry on the wire is included.
            var response = new HubResponseParser(new IdMapper()).Parse(line + "\r");

            Assert.NotNull(response);
            // Response holds the three-character code that starts the line.
            Assert.Equal(line.Substring(0, 3), response.Response);
            if (itemType == null) Assert.Null(response.Item);
            else Assert.IsAssignableFrom(itemType, response.Item);
        }

        [Fact]
        public void RepliesCarryTheirFieldsAndShareTheIdMapper()
        {
            var ids = new IdMapper();
            var parser = new HubResponseParser(ids);

            // What the parsers read is what the items write back on the wire.
            var hub = (Common.IHub)parser.Parse("H05 " + Hub).Item;
            // The last field, 20130604, reads as 4 June 2013.
            Assert.Equal(("102000000042", 300, new DateTime(2013, 6, 4)), (hub.Snr, hub.DefaultAwayOverrideLength, hub.ProductionDate));
            Assert.Equal(Hub, hub.GetCommandStructure(ids));

            var zone = (IZone)parser.Parse("B00 " + Zone).Item;
            // The zone's Id is the Guid the mapper gives for hub id 1 as a Zone.
            Assert.Equal((ids.GetOrAddMapping(1, EntityType.Zone), "Office", 22, 15, true),
                (zone.Id, zone.Name, zone.ComfortTemperature, zone.EcoTemperature, zone.AllowOverride));
            Assert.Equal(Zone, zone.GetCommandStructure(ids));
            // The week profile a zone names is the one H03 with that id brings.
            var profile = (IWeekProfile)parser.Parse("H03 0 Default " + Week).Item;
            // This holds whichever parse comes first, since the shared mapper returns one Guid for
            // id 0 as a WeekProgram.
            Assert.Equal(profile.Id, zone.ActiveWeekProfileId);
            Assert.True(profile.IsDefault && profile.IsReadOnly);
            // Index is hour times four, so 24 is 06:00 and 32 is 08:00; Sunday reads 0 at
            // midnight, 1 at 06:00 and 0 again at 08:00.
            Assert.Equal(new[] { 0, 1, 0 }, new[] { 0, 6 * 4, 8 * 4 }.Select(i => profile.Profile[WeekDay.Sunday][i]));
            // Only the H03 profile with id 0 is read-only; B02 with id 25 is not.
            Assert.False(((IWeekProfile)parser.Parse("B02 25 Evening " + Week).Item).IsReadOnly);

            var component = (IComponent)parser.Parse("H02 " + Component).Item;
            Assert.Equal(("168112121199", "New heater", zone.Id), (component.Snr, component.Name, component.ZoneId));
            Assert.Equal(Component, component.GetCommandStructure(ids));
            // The temperature text keeps the whole degrees only: 21.5 reads as 21°, and N/A as
            // --°.
            Assert.Equal("21°", ((IComponent)parser.Parse("Y02 168112121199 21.5").Item).Temperature);
            Assert.Equal("--°", ((IComponent)parser.Parse("Y02 168112121199 N/A").Item).Temperature);
            Assert.False(((IComponentPairing)parser.Parse("Y03 168112121199 0").Item).PairingSuccessful);

            // The end field 201306041830 reads as 18:30 on 4 June 2013, and the target id resolves
            // to the zone Guid from above.
            var timer = (ITimerOverride)parser.Parse("H04 3 2 1 201306041830 -1 1 1").Item;
            Assert.Equal((ids.GetOrAddMapping(3, EntityType.Override), (OverrideMode)2, OverrideTarget.Zone, zone.Id, new DateTime(2013, 6, 4, 18, 30, 0)),
                (timer.Id, timer.Mode, timer.Target, timer.TargetId, timer.EndTime));

            var encryption = (IEncryption)parser.Parse("V06 1 " + Key + " 0 0").Item;
            Assert.True(encryption.AllowInternetAccess);
            // The key round-trips as the same space-separated decimal bytes.
            Assert.Equal(Key, string.Join(" ", encryption.EncryptionKey));
        }

        [Fact]
        public void ErrorFrameReadsAsItsErrorCode()
        {
            var gdn = new Communication.Internet.GdnMessageHandling(new EndPoint(System.Net.IPAddress.Loopback, 27778, "102000000042"), Guid.Empty, new byte[16]);
            // An E07 frame makes CreateMessages throw, with the code as the message.
            var e = Assert.Throws<Common.Exceptions.InternetHandshakeAnswerException>(() => gdn.CreateMessages(new Gdn("E07").ToBytes()));
            Assert.Equal("E07", e.Message);
        }

        [Fact]
        public void LineThatNoParserTakesGivesNull()
        {
            var parser = new HubResponseParser(new IdMapper());
            Assert.Null(parser.Parse("Q99 what"));
            // A known code with fields that do not parse gives null, not an empty item.
            Assert.Null(parser.Parse("H01 not a zone"));
            // Too few key values for V06 also gives null.
            Assert.Null(parser.Parse("V06 1 2 3"));
        }
    }
}

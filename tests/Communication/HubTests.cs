/*
 * Drives the Hub's command queue through HubSession: one command is on the wire at a time, and the
 * next goes only after a reply whose code and item match the one in flight. Replies that match no
 * command are raised through MessageReceived, an E line ends the command in flight, and lines no
 * parser takes are dropped. A silent session sends KEEPALIVE, and a session with no reply in time
 * is dropped. The last test checks the exact line written for each kind of item and answers it as
 * the hub would.
 */
using System;
using System.Linq;
using System.Threading;
using BusinessLogic;
using Common;
using Common.Interfaces;
using Communication;
using Xunit;

namespace CommunicationTests
{
    /// <summary>Hub's command queue over a test double of its connection.</summary>
    public class HubTests
    {
        /// <summary>
        /// All fields the zone line carries are filled so the expected line is fixed; the week
        /// program is the one with hub id 0.
        /// </summary>
        private static IZone NewZone(IdMapper ids, string name)
        {
            var zone = CommandFactory.Zone.Create(ids.GetOrAddMapping(0, EntityType.WeekProgram));
            zone.Name = name;
            zone.ComfortTemperature = 22;
            zone.EcoTemperature = 15;
            zone.AllowOverride = true;
            zone.ActiveOverrideId = Guid.Empty;
            return zone;
        }

        [Fact]
        public void SendsOneCommandAtATimeAndMovesOnOnlyOnTheMatchingReply()
        {
            using (var s = new HubSession())
            {
                Assert.Equal("G00\r", s.Conn.Next());
                s.Hub.Send(new HubCommand("A00", "B00", NewZone(s.Ids, "Office")));
                s.Hub.Send(new HubCommand("A00", "B00", NewZone(s.Ids, "Hall")));
                // Commands wait until H05 answers G00, so nothing arrives within 300 ms.
                Assert.Null(s.Conn.Next(300));

                s.Conn.Reply(HubSession.H05);
                Assert.Equal("H05", s.NextPush().Response);
                // Office went in first, so it goes out first while Hall waits behind it.
                Assert.Equal("A00 -1 Office 0 22 15 1 -1\r", s.Conn.Next());
                // Another client's zone has the same code but is not the item sent: a push.
                s.Conn.Reply("B00 6 Kitchen 0 22 15 1 -1");
                // Office is still in flight, so Hall must not be sent yet.
                Assert.Equal("Kitchen", ((IZone)s.NextPush().Item).Name);
                Assert.Null(s.Conn.Next(300));

                // Same code and the sent zone's name: this completes Office, the reply is still
                // pushed, and Hall goes out.
                s.Conn.Reply("B00 7 Office 0 22 15 1 -1");
                Assert.Equal("B00", s.NextPush().Response);
                Assert.Equal("A00 -1 Hall 0 22 15 1 -1\r", s.Conn.Next());
                // An E line answers the command in flight as an error, and is not passed on.
                s.Conn.Reply("E07");
                // X00 going out at once shows that E07 ended Hall.
                s.Hub.Send(new HubCommand("X00", "Y00"));
                Assert.Equal("X00\r", s.Conn.Next());
                s.Conn.Reply("Y00");
                Assert.Equal("Y00", s.NextPush().Response);
                Assert.True(s.Hub.IsMessageQueueEmpty);
            }
        }

        [Fact]
        public void LineThatNoParserTakesLeavesTheCommandInFlight()
        {
            using (var s = new HubSession().Started())
            {
                s.Hub.Send(new HubCommand("X01", "Y01"));
                Assert.Equal("X01\r", s.Conn.Next());
                // Neither an unknown code nor a known code with unreadable fields completes X01;
                // it keeps waiting for Y01.
                s.Conn.Reply("Q99 what");
                s.Conn.Reply("B00 not a zone");
                Assert.False(s.Hub.IsMessageQueueEmpty);
                s.Conn.Reply("Y01");
                // Polls for up to three seconds for the queue to empty after Y01.
                Assert.True(SpinWait.SpinUntil(() => s.Hub.IsMessageQueueEmpty, 3000));
            }
        }

        [Fact]
        public void HelloCarriesTheGregorianTimeUnderAnyCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // th-TH formats dates in the Thai Buddhist calendar by default, so a culture-bound
            // year would be 543 higher than the Gregorian year asserted below.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
            try
            {
                var hello = System.Text.Encoding.UTF8.GetString(Communication.Globals.HelloMessage("102000000042"));
                Assert.StartsWith("HELLO 1.1 102000000042 " + DateTime.Now.Year, hello);
            }
            finally
            {
                // Restores the culture so later tests on this thread see the one they started
                // with.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SessionOpensAheadOfTheCommandsKeptFromBefore()
        {
            using (var s = new HubSession(queue: new System.Collections.Concurrent.ConcurrentQueue<HubCommand>(new[] { new HubCommand("X00", "Y00") })))
            {
                // G00 still goes first, ahead of X00 from the preloaded queue.
                Assert.Equal("G00\r", s.Conn.Next());
            }
        }

        [Fact]
        public void CleaningTheOverrideAwaitingItsReplyLetsTheNextCommandGo()
        {
            using (var s = new HubSession().Started())
            {
                var zoneId = s.Ids.GetOrAddMapping(1, EntityType.Zone);
                s.Hub.Send(new HubCommand("A03", "B03", CommandFactory.Override.CreateNowOverride((OverrideMode)1, OverrideTarget.Zone, zoneId)));
                Assert.StartsWith("A03 ", s.Conn.Next());
                // Returns true here, having removed the A03 that was awaiting B03, so X00 goes out
                // with A03 never answered.
                Assert.True(s.Hub.CleanObsoleteMessagesFromQueue());
                s.Hub.Send(new HubCommand("X00", "Y00"));
                Assert.Equal("X00\r", s.Conn.Next());
            }
        }

        [Fact]
        public void KeepaliveGoesAfterSilenceAndOkAnswersIt()
        {
            // A 200 ms keep-alive interval lets the silence after H05 trigger KEEPALIVE quickly.
            using (var s = new HubSession(keepAliveMs: 200).Started())
            {
                Assert.Equal("KEEPALIVE\r", s.Conn.Next());
                // OK answers the keep-alive and is not pushed; a second KEEPALIVE after more
                // silence shows the timer runs again.
                s.Conn.Reply("OK");
                Assert.Equal("KEEPALIVE\r", s.Conn.Next());
                Assert.Empty(s.Pushed);
            }
        }

        [Fact]
        public void NoReplyInTimeDropsTheConnection()
        {
            // G00 is never answered, so the 300 ms queue timeout fires.
            using (var s = new HubSession(queueTimeoutMs: 300))
            {
                var timedOut = new ManualResetEventSlim();
                s.Hub.QueueTimedOut += (o, e) => timedOut.Set();
                Assert.Equal("G00\r", s.Conn.Next());
                Assert.True(timedOut.Wait(3000));
                // The timeout raises QueueTimedOut and leaves the Hub disconnected.
                Assert.False(s.Hub.IsConnected);
            }
        }

        /// <summary>The command lines of protocol.md, as Hub puts each item on the wire, answered as the hub does.</summary>
        [Fact]
        public void CommandLinesForEachItem()
        {
            using (var s = new HubSession().Started())
            {
                var zoneId = s.Ids.GetOrAddMapping(1, EntityType.Zone);

                var component = CommandFactory.Component.Create("168112121199");
                component.Name = "New heater";
                component.ZoneId = zoneId;
                // Seven copies of one day's three entries, one per weekday, joined with commas.
                var days = string.Join(",", Enumerable.Repeat("00000,17001,22000", 7));
                // The profile is built by parsing an H03 line, then renamed so the U02 line must
                // carry the new name.
                var profile = (IWeekProfile)new Communication.Parsing.HubResponseParser(s.Ids).Parse("H03 25 Evening " + days).Item;
                profile.Name = "Late evening";
                var ovr = CommandFactory.Override.CreateNowOverride((OverrideMode)1, OverrideTarget.Zone, zoneId);
                // The hub item is parsed from ParserTests.Hub and renamed, so U03 writes New name
                // in place of the old one.
                var hub = (Common.IHub)new Communication.Parsing.HubResponseParser(s.Ids).Parse("H05 " + ParserTests.Hub).Item;
                hub.Name = "New name";
                var encryption = CommandFactory.Encryption.Create();
                encryption.AllowInternetAccess = true;
                // Key is sixteen decimal values split on spaces into bytes.
                encryption.EncryptionKey = ParserTests.Key.Split(' ').Select(byte.Parse).ToArray();

                // Each entry is a command, the exact line it must write, and the reply that
                // completes it; a space inside a name goes on the wire as U+00A0.
                var exchanges = new (HubCommand Command, string Line, string Reply)[]
                {
                    (new HubCommand("A00", "B00", NewZone(s.Ids, "Office")), "A00 -1 Office 0 22 15 1 -1", "B00 2 Office 0 22 15 1 -1"),
                    (new HubCommand("A01", "B01", component), "A01 168112121199 0 New\u00A0heater 0 1 -1 -1", "B01 168112121199 0 New\u00A0heater 0 1 -1 -1"),
                    (new HubCommand("U02", "V02", profile), "U02 25 Late\u00A0evening " + days, "V02 25 Late\u00A0evening " + days),
                    (new HubCommand("A03", "B03", ovr), "A03 -1 1 0 -1 -1 1 1", "B03 4 1 0 -1 -1 1 1"),
                    (new HubCommand("U03", "V03", hub), "U03 102000000042 New\u00A0name 300 -1 1.0.0 2188-00-00 20130604", "V03 102000000042 New\u00A0name 300 -1 1.0.0 2188-00-00 20130604"),
                    (new HubCommand("U06", "V06", encryption), "U06 1 " + ParserTests.Key + " 0 0", "V06 1 " + ParserTests.Key + " 0 0"),
                    (new HubCommand("X03", "Y03", new RawCommandStructure("168112121199")), "X03 168112121199", "Y03 168112121199 1"),
                };
                // Each reply is sent only after its line is seen, so every command is checked
                // while it alone is in flight.
                foreach (var x in exchanges)
                {
                    s.Hub.Send(x.Command);
                    Assert.Equal(x.Line + "\r", s.Conn.Next());
                    s.Conn.Reply(x.Reply);
                }
                // Polls until the last reply has cleared the queue.
                Assert.True(SpinWait.SpinUntil(() => s.Hub.IsMessageQueueEmpty, 3000));
            }
        }
    }
}

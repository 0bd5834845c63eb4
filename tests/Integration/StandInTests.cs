/*
 * Runs the app's session parts and the internet client against StandIn on loopback, matching its
 * log lines with WaitFor. StandInSession starts the app against a StandIn. Tests check the stores
 * filled at session start, the zone and week program commands on the StandIn's log, the handshake
 * errors HubVerifier reports, the relay path with a key, the reconnect after the StandIn stops,
 * and BonGiorno discovery. Most checks poll with StandInSession.Until, since stores and states
 * change on the session's own threads.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Common;
using Common.Exceptions;
using Communication;
using Xunit;

// The session parts block thread-pool threads while they connect and discover (HubConnectionManager,
// BonGiorno's listeners, Hub's queue), which delays the timers and events that the other test
// classes wait for: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellaza.Tests.Integration
{
    /// <summary>
    /// The app's session parts and Communication.Internet.Client against the hub stand-in, on
    /// loopback in the tests' private network namespace.
    /// </summary>
    [Collection("Globals")]
    public class StandInTests
    {
        /// <summary>
        /// Sixteen bytes, 1 to 16, used as the relay key.
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();

        [Fact]
        public void SessionStartsAndTheStoresHoldTheStandInsHubAndDefaultWeekProgram()
        {
            using (var s = new StandInSession())
            {
                var logic = s.App.Core.BusinessLogicObjects;
                Assert.Equal(AppCoreState.SessionStarted, s.App.Core.State);
                // Polled, since the stores fill from hub replies after the session has started.
                Assert.True(StandInSession.Until(() => logic.CurrentHubLogic.ItemStore.Items.Any(h => h.Snr == StandIn.Serial)));
                // The session's start tells the app that the hub has internet access off.
                Assert.True(StandInSession.Until(() => !logic.CurrentHubLogic.AllowInternetAccess));
                Assert.True(StandInSession.Until(() => logic.CurrentWeekProfileLogic.DefaultWeekProfileId != Guid.Empty));
                var program = logic.CurrentWeekProfileLogic.ItemStore.Items.Single();
                Assert.Equal("Default", program.Name);
                Assert.True(program.IsReadOnly);
                // The default program keeps hub id 0.
                Assert.Equal(0, s.App.Ids.GuidToInt(program.Id, EntityType.WeekProgram));
            }
        }

        [Fact]
        public void ZoneComesBackWithTheStandInsIdAndItsRenameAndDeleteReachTheStandIn()
        {
            using (var s = new StandInSession())
            {
                var logic = s.App.Core.BusinessLogicObjects;
                Assert.True(StandInSession.Until(() => logic.CurrentWeekProfileLogic.DefaultWeekProfileId != Guid.Empty));
                var zone = CommandFactory.Zone.Create(logic.CurrentWeekProfileLogic.DefaultWeekProfileId);
                zone.Name = "Office";
                zone.ComfortTemperature = 22;
                zone.EcoTemperature = 15;
                zone.AllowOverride = true;
                zone.ActiveOverrideId = Guid.Empty;

                logic.CurrentZoneLogic.Create(zone);
                // WaitFor takes a regular expression; the digits are the id the StandIn gave the
                // zone.
                var added = s.StandIn.WaitFor("-> B00 \\d+ Office ");
                Assert.NotNull(added);
                int id = int.Parse(Regex.Match(added, "B00 (\\d+)").Groups[1].Value);
                // The app maps the zone's Guid to that same id once the B00 reply comes back.
                Assert.True(StandInSession.Until(() => s.App.Ids.GuidToInt(zone.Id, EntityType.Zone) == id));

                zone.Name = "Hall";
                logic.CurrentZoneLogic.Save(zone);
                // The rename goes out as V00 with that id, and the delete as S00.
                Assert.NotNull(s.StandIn.WaitFor("-> V00 " + id + " Hall "));
                logic.CurrentZoneLogic.Delete(zone);
                Assert.NotNull(s.StandIn.WaitFor("-> S00 " + id + " "));
                Assert.True(StandInSession.Until(() => s.App.Core.Hub.IsMessageQueueEmpty));
            }
        }

        [Fact]
        public void WeekProgramWithAnAwayBarIsKeptByTheStandIn()
        {
            using (var s = new StandInSession())
            {
                var program = CommandFactory.WeekProfile.Create("Holiday");
                // Slots 32 to 95 of Monday are set to Away.
                for (int k = 32; k < 96; k++)
                {
                    program.Profile[WeekDay.Monday][k] = (int)Status.Away;
                }
                s.App.Core.BusinessLogicObjects.CurrentWeekProfileLogic.Create(program);
                // Waits for the StandIn's B02 answer, which carries its own id and the program's
                // entries.
                Assert.NotNull(s.StandIn.WaitFor("-> B02 \\d+ Holiday 00001,08005,00001,"));
                // The app maps the program to the id the StandIn gave it, 20 or more here.
                Assert.True(StandInSession.Until(() => s.App.Ids.GuidToInt(program.Id, EntityType.WeekProgram) >= 20));
            }
        }

        [Fact]
        public void WrongSerialEndsInTheSerialMismatchException()
        {
            using (new StandIn())
            {
                var verifier = new HubVerifier();
                // A serial other than the StandIn's gives false, a mismatch exception, and no
                // EndPoint.
                Assert.False(verifier.VerifyConnection(IPAddress.Loopback, "102000000043").Result);
                Assert.IsType<HandshakeSerialNumberMismatchException>(verifier.LastKnownException);
                Assert.Null(verifier.EndPoint);
            }
        }

        [Fact]
        public void SessionStartsThroughTheRelayWhenTheHubIsOutOfTheAppsReach()
        {
            // The StandIn moves to other ports and turns on internet access with the same key, so
            // the app reaches it only through the relay and its EndPoint is Global.
            using (var s = new StandInSession(Key, "--port", "27780", "--discovery-port", "10009", "--internet", Convert.ToBase64String(Key)))
            {
                Assert.True(s.App.Core.EndPoint.Global);
                Assert.NotNull(s.StandIn.WaitFor("relay: ClientConnect for " + StandIn.Serial + " .*: relayed"));
                Assert.NotNull(s.StandIn.WaitFor("-> H05 " + StandIn.Serial + " "));
                // Unlike the local session, this one starts with internet access on.
                Assert.True(s.App.Core.BusinessLogicObjects.CurrentHubLogic.AllowInternetAccess);
            }
        }

        [Fact]
        public void RelayRefusesAHubWithInternetAccessOffAndAWrongKey()
        {
            // One verifier serves both cases; LastKnownException holds what its latest call left.
            var verifier = new HubVerifier();
            using (new StandIn("--port", "27780", "--discovery-port", "10009"))
            {
                // Without --internet the relay does not find the hub.
                Assert.False(verifier.VerifyConnection(IPAddress.Loopback, StandIn.Serial, Key).Result);
                Assert.IsType<HubNotFoundException>(verifier.LastKnownException);
            }
            // Internet access is on, but with a key that is not Key, so the handshake answer
            // fails.
            using (new StandIn("--port", "27780", "--discovery-port", "10009", "--internet", Convert.ToBase64String(new byte[16])))
            {
                Assert.False(verifier.VerifyConnection(IPAddress.Loopback, StandIn.Serial, Key).Result);
                Assert.IsType<InternetHandshakeAnswerException>(verifier.LastKnownException);
            }
        }

        [Fact]
        public void StoppedStandInLeadsToTheReconnectPath()
        {
            using (var s = new StandInSession())
            {
                // Disposing the StandIn drops the app's connection.
                s.StandIn.Dispose();
                Assert.True(StandInSession.Until(() => s.App.Core.State == AppCoreState.SessionRestarting));

                // A new StandIn with the default settings lets the restarting session open again.
                s.StandIn = new StandIn();
                Assert.True(s.Started.Wait(15000), "session not started again");
                Assert.Equal(AppCoreState.SessionStarted, s.App.Core.State);
            }
        }

        [Fact]
        public void SearchStartedRightAfterAStopRunsAgain()
        {
            var search = global::BusinessLogic.BonGiornoWrapper.Instance;
            // Waits for any discovery left running by earlier tests to stop.
            Assert.True(StandInSession.Until(() => !BonGiornoService.Instance.IsRunning));
            search.StartSearch();
            search.StopSearch();
            // The second start follows a stop that may still be running; the two-second sleep
            // outlasts that stop, so the search must still be on afterwards.
            search.StartSearch();
            System.Threading.Thread.Sleep(2000);
            Assert.True(BonGiornoService.Instance.IsRunning);
            search.StopSearch();
        }

        [Fact]
        public void DiscoveryReportsTheStandInsAnnouncement()
        {
            var discovery = BonGiornoService.Instance;
            using (new StandIn())
            {
                // A connect's discovery may still be stopping (up to a second).
                Assert.True(StandInSession.Until(() => !discovery.IsRunning));
                BonGiornoDiscoverResult found = null;
                discovery.HubFound += (o, e) => found = e.Result;
                discovery.Start();
                try
                {
                    // ToList takes a snapshot, since results may still arrive while this runs; the
                    // announcement carries the first nine characters of the serial.
                    Assert.True(StandInSession.Until(() => discovery.Results.ToList().Any(r =>
                        r.IpAddress.Equals(IPAddress.Loopback) && r.Hub.Snr == StandIn.Serial.Substring(0, 9))));
                    Assert.Equal(StandIn.Serial.Substring(0, 9), found.Hub.Snr);
                }
                finally
                {
                    // Waited on so later tests find discovery stopped.
                    discovery.Stop().Wait();
                }
            }
        }
    }
}

/*
 * Drives the hub logic through a Logic whose Remote records what goes to the hub and plays back
 * hub replies. LastLine is the last command line sent and LastResponse is the reply code it waits
 * for, such as V03 after U03. xUnit makes a new instance per test, so each test starts with a
 * fresh Logic, and the Globals collection keeps these tests from running alongside the others in
 * it.
 */
using System;
using System.Linq;
using BusinessLogic;
using Common;
using Common.Interfaces;
using Xunit;

namespace Sellaza.Tests.BusinessLogic
{
    /// <summary>
    /// Hub settings, internet access, component search and pairing.
    /// </summary>
    [Collection("Globals")]
    public class HubLogicTests
    {
        private readonly Logic logic = new Logic();

        /// <summary>
        /// Builds an encryption object for Reply, with its access flag and key.
        /// </summary>
        private static IEncryption Encryption(bool allow, byte[] key)
        {
            var e = CommandFactory.Encryption.Create();
            e.AllowInternetAccess = allow;
            e.EncryptionKey = key;
            return e;
        }

        [Fact]
        public void SavingTheAwayLengthSendsTheHub()
        {
            var hub = logic.AddHub();
            hub.Name = "New name";
            hub.DefaultAwayOverrideLength = 120;

            logic.Hub.Save(hub);

            // The space in the name goes out as a no-break space so the line's fields stay space
            // separated; 120 is the away length just set.
            Assert.Equal("U03 102000000042 New\u00A0name 120 -1 1.0.0 2188-00-00 20130604", logic.LastLine);
            Assert.Equal("V03", logic.LastResponse);
        }

        [Fact]
        public void AllowingInternetAccessSendsAFreshKeyAndDenyingSendsZeros()
        {
            logic.Hub.AllowInternetAccess = true;
            var sent = (IEncryption)logic.Remote.Sent.Last().Item;
            Assert.True(sent.AllowInternetAccess);
            Assert.Equal(16, sent.EncryptionKey.Length);
            Assert.Contains(sent.EncryptionKey, b => b != 0);
            // The key is written as its 16 byte values in decimal, one per field.
            Assert.Equal("U06 1 " + string.Join(" ", sent.EncryptionKey) + " 0 0", logic.LastLine);
            Assert.Equal("V06", logic.LastResponse);

            logic.Hub.AllowInternetAccess = false;
            // Denying access sends sixteen zero bytes in place of a key.
            Assert.Equal("U06 0 " + string.Join(" ", new byte[16]) + " 0 0", logic.LastLine);
        }

        [Fact]
        public void AHubAllowingAccessWithAnAllZeroKeyIsSentAFreshKey()
        {
            // The logic answers this reply by sending exactly one encryption command that still
            // allows access and carries a non-zero key.
            logic.Remote.Reply("V06", Encryption(true, new byte[16]));

            var sent = (IEncryption)logic.Remote.Sent.Single().Item;
            Assert.True(sent.AllowInternetAccess);
            Assert.Contains(sent.EncryptionKey, b => b != 0);
        }

        [Fact]
        public void AHubKeyIsHandedOnAsTheClientKey()
        {
            var key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            NewClientEncryptionKeyEventArgs got = null;
            logic.Hub.NewClientEncryptionKey += (o, e) => got = e;

            logic.Remote.Reply("V06", Encryption(false, key));

            Assert.Equal(key, got.Key);
            Assert.False(logic.Hub.AllowInternetAccess);
            // A key from the hub is raised as the client key, and nothing is sent back.
            Assert.Empty(logic.Remote.Sent);
        }

        [Fact]
        public void ComponentSearchSendsItsCommandsAndFillsTheDiscoveryList()
        {
            logic.Components.DiscoveryDataStore.Add(CommandFactory.Component.Create("168112121111"));
            logic.Hub.SearchForComponents();
            Assert.Equal("X00", logic.LastLine);
            Assert.Equal("Y00", logic.LastResponse);

            // Search started: the last search's list is dropped (the scanner's handlers run in
            // the order they were added, the component logic's first).
            Logic.Raised<EventArgs>(h => logic.Hub.ComponentSearchStarted += new EventHandler(h), () => logic.Remote.Reply("Y00"));
            // The stale entry added before the search is dropped once the hub acknowledges with
            // Y00.
            Assert.Empty(logic.Components.DiscoveryDataStore.Items);
            logic.Remote.Reply("Y04", CommandFactory.Component.Create("168112121199"));
            Assert.Equal("168112121199", logic.Components.DiscoveryDataStore.Items.Single().Snr);

            logic.Hub.StopComponentSearch();
            Assert.Equal("X01", logic.LastLine);
            Assert.Equal("Y01", logic.LastResponse);
        }

        [Fact]
        public void PairingSendsTheSerialAndCompletesOnTheHubsResult()
        {
            var utils = new BusinessLogicUtils(logic.Hub, logic.Zones, logic.Components, logic.Overrides, logic.WeekProfiles);
            var ecoswitch = CommandFactory.Component.Create("234112121123");

            var paired = utils.PairWithComponentAsync(ecoswitch);
            Assert.Equal("X03 234112121123", logic.LastLine);
            Assert.Equal("Y03", logic.LastResponse);
            // A result for another serial does not settle the pairing; only the one naming
            // 234112121123 does, and it gives true.
            logic.Remote.Reply("Y03", CommandFactory.Component.Create("168112121111", false));
            logic.Remote.Reply("Y03", CommandFactory.Component.Create("234112121123", true));
            Assert.True(paired.Wait(5000) && paired.Result);

            // Pairing a component with serial 210112121199 throws ArgumentException.
            Assert.Throws<ArgumentException>(() => logic.Hub.PairWithComponent(CommandFactory.Component.Create("210112121199")));
        }
    }
}

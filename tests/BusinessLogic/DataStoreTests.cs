/*
 * Checks that a DataStore raises its add, update and remove events with the items involved, and
 * checks the rules for serial numbers and names. Raised subscribes a handler, runs the action and
 * returns the arguments the event carried.
 */
using System;
using BusinessLogic;
using Common;
using Xunit;

namespace Sellaza.Tests.BusinessLogic
{
    /// <summary>
    /// The stores the screens listen to, and the checks on what the user types.
    /// </summary>
    public class DataStoreTests
    {
        [Fact]
        public void AddUpdateRemoveRaiseTheirEvents()
        {
            var store = new DataStore<IZone>();
            var zone = CommandFactory.Zone.Create(Guid.Empty);

            var added = Logic.Raised<DataStoreEventArgs<IZone>>(h => store.ItemsAdded += h, () => store.Add(zone));
            Assert.Equal(DataStoreEventArgsType.Add, added.Action);
            Assert.Same(zone, Assert.Single(added.Items));

            // Copy gives a separate object; Update puts it in place of the stored zone rather than
            // adding it.
            var copy = (IZone)zone.Copy();
            var updated = Logic.Raised<DataStoreEventArgs<IZone>>(h => store.ItemUpdated += h, () => store.Update(copy));
            Assert.Equal(DataStoreEventArgsType.Update, updated.Action);
            Assert.Same(copy, Assert.Single(store.Items));

            // The store now holds the copy, yet removing the original empties it, so removal does
            // not need the same instance.
            var removed = Logic.Raised<DataStoreEventArgs<IZone>>(h => store.ItemsRemoved += h, () => store.Remove(zone));
            Assert.Equal(DataStoreEventArgsType.Remove, removed.Action);
            Assert.Empty(store.Items);
        }

        [Theory]
        [InlineData("102000000042", true)]
        [InlineData("255255255255", true)]
        [InlineData("102000000256", false)]
        [InlineData("10200000004", false)]
        [InlineData("10200000004x", false)]
        [InlineData(" ", false)]
        public void SerialNumbersAreTwelveDigitsInFourGroupsUpTo255(string snr, bool valid)
        {
            // Each group of three digits must be at most 255: 102000000256 fails on its last
            // group, and eleven digits or a letter fail too.
            Assert.Equal(valid, snr.IsValidSerialNumber());
        }

        [Theory]
        [InlineData("Living room", true)]
        [InlineData("1234567890123456789012345", true)]
        [InlineData("12345678901234567890123456", false)]
        [InlineData("Line\rbreak", false)]
        [InlineData("   ", false)]
        [InlineData("", false)]
        public void NamesAreUpTo25CharactersWithoutReturnsOrBlanksOnly(string name, bool valid)
        {
            // 25 characters pass and 26 fail; a carriage return or only spaces fail.
            Assert.Equal(valid, name.IsValidSellazaName());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BusinessLogic;
using Common;
using Communication;
using IHub = Common.IHub;
using Globals = BusinessLogic.Globals;
using Xunit;

namespace Sellaza.Tests.BusinessLogic
{
    /// <summary>
    /// Test double of the hub connection (Communication.Hub in the app): records what the logic
    /// sends and hands it replies as the connection would.
    /// </summary>
    public class FakeRemoteHub : IRemoteHub
    {
        public event EventHandler<HubResponseReceivedEventArgs> MessageReceived;

        public readonly List<HubCommand> Sent = new List<HubCommand>();

        public void Send(HubCommand command)
        {
            Sent.Add(command);
        }

        public byte[] GenerateEncryptionKey()
        {
            return Encryption.GenerateKey();
        }

        public HubResponseReceivedEventArgs Reply(string response, ISellazaSerializable item = null)
        {
            var e = new HubResponseReceivedEventArgs(new HubResponse(response, item));
            MessageReceived(this, e);
            return e;
        }
    }

    /// <summary>
    /// The stores and logic classes joined as Communication's DataStoreObjects and
    /// BusinessLogicObjects join them, with Globals set as the app sets them at session start.
    /// </summary>
    public class Logic
    {
        public readonly FakeRemoteHub Remote = new FakeRemoteHub();
        public readonly IdMapper Mapper = new IdMapper();
        public readonly HubLogic Hub;
        public readonly ZoneLogic Zones;
        public readonly ComponentLogic Components;
        public readonly OverrideLogic Overrides;
        public readonly WeekProfileLogic WeekProfiles;

        public Logic()
        {
            var hubStore = new DataStore<IHub>();
            var zoneStore = new DataStore<IZone>();
            var componentStore = new DataStore<IComponent>();
            Hub = new HubLogic(hubStore, Remote);
            Zones = new ZoneLogic(zoneStore, componentStore, Remote);
            Components = new ComponentLogic(componentStore, Remote, Hub);
            Overrides = new OverrideLogic(new DataStore<IOverride>(), hubStore, Remote, Hub);
            WeekProfiles = new WeekProfileLogic(new DataStore<IWeekProfile>(), zoneStore, Remote);
            Globals.Init(Hub, Zones, Components, Overrides, WeekProfiles);
        }

        /// <summary>
        /// The last command as the connection writes it: operation, space, item text.
        /// </summary>
        public string LastLine
        {
            get
            {
                var c = Remote.Sent.Last();
                return c.Item == null ? c.Operation : c.Operation + " " + c.Item.GetCommandStructure(Mapper);
            }
        }

        public string LastResponse
        {
            get { return Remote.Sent.Last().Response; }
        }

        /// <summary>
        /// A zone the hub knows under the given id, on week profile 0.
        /// </summary>
        public IZone Zone(int id, string name)
        {
            var zone = CommandFactory.Zone.Create(Mapper.GetOrAddMapping(0, EntityType.WeekProgram));
            zone.Id = Mapper.GetOrAddMapping(id, EntityType.Zone);
            zone.Name = name;
            zone.ComfortTemperature = 22;
            zone.EcoTemperature = 15;
            return zone;
        }

        public IHub AddHub()
        {
            var hub = CommandFactory.Hub.Create();
            hub.Snr = "102000000042";
            hub.Name = "My hub";
            hub.DefaultAwayOverrideLength = 300;
            hub.SoftwareVersion = "1.0.0";
            hub.HardwareVersion = "2188-00-00";
            hub.ProductionDate = new DateTime(2013, 6, 4);
            Hub.ItemStore.Add(hub);
            return hub;
        }

        /// <summary>
        /// Runs the action and returns the event arguments that the subscription receives,
        /// waiting for events raised on the thread pool.
        /// </summary>
        public static T Raised<T>(Action<EventHandler<T>> subscribe, Action action)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe((o, e) => tcs.TrySetResult(e));
            action();
            Assert.True(tcs.Task.Wait(5000), "event not raised");
            return tcs.Task.Result;
        }
    }

    /// <summary>
    /// Globals is static: tests that set it do not run side by side.
    /// </summary>
    [CollectionDefinition("Globals")]
    public class GlobalsCollection
    {
    }
}

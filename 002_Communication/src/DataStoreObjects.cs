/*
 * Creates one new empty store for each entity type: hub, zone, component, override and week
 * profile. A BusinessLogicObjects built from one instance shares these stores among its logic
 * objects, while a new instance starts empty, as each demo session's does.
 */
using BusinessLogic;
using Common;

namespace Communication
{
    public class DataStoreObjects
    {
        public IDataStore<Common.IHub> CurrentHubStore { get; private set; }

        public IDataStore<IZone> CurrentZoneStore { get; private set; }

        public IDataStore<IComponent> CurrentComponentStore { get; private set; }

        public IDataStore<IOverride> CurrentOverrideStore { get; private set; }

        public IDataStore<IWeekProfile> CurrentWeekProfileStore { get; private set; }

        public DataStoreObjects()
        {
            CurrentHubStore = new DataStore<Common.IHub>();
            CurrentZoneStore = new DataStore<IZone>();
            CurrentComponentStore = new DataStore<IComponent>();
            CurrentOverrideStore = new DataStore<IOverride>();
            CurrentWeekProfileStore = new DataStore<IWeekProfile>();
        }
    }
}

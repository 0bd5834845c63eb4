/*
 * Builds the five business logic objects of one session over a shared set of data stores and one
 * remote hub. HubLogic is created first because the component and override logic take it. The zone
 * and week profile logic share the zone store, and a BusinessLogicUtils is built last from all
 * five.
 */
using BusinessLogic;

namespace Communication
{
    public class BusinessLogicObjects
    {
        /// <summary>
        /// Write-only through DataStores; the logic objects get their stores from the constructor
        /// argument, not from this field.
        /// </summary>
        private DataStoreObjects dataStores;

        private BusinessLogicUtils businessLogicUtils;

        public DataStoreObjects DataStores
        {
            set { this.dataStores = value; }
        }

        public HubLogic CurrentHubLogic { get; private set; }

        public ZoneLogic CurrentZoneLogic { get; private set; }

        public ComponentLogic CurrentComponentLogic { get; private set; }

        public OverrideLogic CurrentOverrideLogic { get; private set; }

        public WeekProfileLogic CurrentWeekProfileLogic { get; private set; }

        private BusinessLogicUtils CurrentBusinessLogicUtils
        {
            set { this.businessLogicUtils = value; }
        }

        public BusinessLogicObjects(DataStoreObjects dataStores, IRemoteHub remoteHub)
        {
            this.DataStores = dataStores;

            // dataStores must not be null, since its stores are read directly here.
            this.CurrentHubLogic = new HubLogic(dataStores.CurrentHubStore, remoteHub);
            this.CurrentZoneLogic = new ZoneLogic(dataStores.CurrentZoneStore, dataStores.CurrentComponentStore, remoteHub);
            this.CurrentComponentLogic = new ComponentLogic(dataStores.CurrentComponentStore, remoteHub, CurrentHubLogic);
            this.CurrentOverrideLogic = new OverrideLogic(dataStores.CurrentOverrideStore, dataStores.CurrentHubStore, remoteHub, CurrentHubLogic);
            this.CurrentWeekProfileLogic = new WeekProfileLogic(dataStores.CurrentWeekProfileStore, dataStores.CurrentZoneStore, remoteHub);

           this.CurrentBusinessLogicUtils = new BusinessLogicUtils(CurrentHubLogic, CurrentZoneLogic, CurrentComponentLogic, CurrentOverrideLogic, CurrentWeekProfileLogic);
        }
    }
}

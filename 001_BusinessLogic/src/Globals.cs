using System;
using System.Linq;
using Common;

namespace BusinessLogic
{
	/// <summary>
	/// Store references to objects that are accessed globally, plus a self-generated GUID
	///  (for syncing before checking for changed items).
	/// </summary>
	public static class Globals
	{
		/// <summary>
		/// First hub out of all available hubs. There is no support for more than 1 hub.
		/// </summary>
		public static IHub ActiveHub
		{
			get
			{
				// With more than one hub in the store, the first one listed is used, and null is
				// returned when the store is empty.
				return CurrentHubLogic.ItemStore.Items.FirstOrDefault();
			}
		}

		/// <summary>
		/// Level4 access to hub logic.
		/// </summary>
		public static HubLogic CurrentHubLogic
		{
			get; private set;
		}

		/// <summary>
		/// Level4 access to zone logic.
		/// </summary>
		public static ZoneLogic CurrentZoneLogic
		{
			get; private set;
		}

		/// <summary>
		/// Level4 access to component logic.
		/// </summary>
		public static ComponentLogic CurrentComponentLogic
		{
			get; private set;
		}

		/// <summary>
		/// Level4 access to override logic.
		/// </summary>
		public static OverrideLogic CurrentOverrideLogic
		{
			get; private set;
		}

		/// <summary>
		/// Level4 access to weekprofile logic.
		/// </summary>
		public static WeekProfileLogic CurrentWeekProfileLogic
		{
			get; private set;
		}

		/// <summary>
		/// Level4 access to mobile device specific service methods.
		/// </summary>
		public static BusinessLogicUtils CurrentBusinessLogicUtils
		{
			get; private set;
		}

		/// <summary>
		/// Locally generated identifier, assigned at application startup.
		/// </summary>
		public static Guid ClientId
		{
			get; private set;
		}

		/// <summary>
		/// Init level4 access objects.
		/// </summary>
		/// <param name="hubLogic">Hub logic business layer object.</param>
		/// <param name="zoneLogic">Zone logic business layer object.</param>
		/// <param name="componentLogic">Component logic business layer object.</param>
		/// <param name="overrideLogic">Override logic business layer object.</param>
		/// <param name="weekProfileLogic">WeekProfile logic business layer object.</param>
		public static void Init(
		HubLogic hubLogic,
		ZoneLogic zoneLogic,
		ComponentLogic componentLogic,
		OverrideLogic overrideLogic,
		WeekProfileLogic weekProfileLogic)
		{
			// A new client id is created on every call, so calling Init again replaces both the id
			// and all logic references.
			ClientId = Guid.NewGuid();
			CurrentHubLogic = hubLogic;
			CurrentZoneLogic = zoneLogic;
			CurrentComponentLogic = componentLogic;
			CurrentOverrideLogic = overrideLogic;
			CurrentWeekProfileLogic = weekProfileLogic;
			// The utility object is built from the same instances, so both access paths share one
			// set of logic objects.
			CurrentBusinessLogicUtils = new BusinessLogicUtils(
			CurrentHubLogic,
			CurrentZoneLogic,
			CurrentComponentLogic,
			CurrentOverrideLogic,
			CurrentWeekProfileLogic);
		}
	}
}

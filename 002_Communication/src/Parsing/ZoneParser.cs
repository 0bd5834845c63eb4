using Common;
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using BusinessLogic;


namespace Communication.Parsing
{
    /// <summary>
    /// Parses zone messages (B00, V00, S00, H01).
    /// </summary>
    public class ZoneParser : IHubResponseParser
    {
		// Group 0 'id'       : The zones id.
		// Group 1 'name'     : The zones name.
		// Group 2 'activeweekprofileid' : The zone's Weekprofile Id that is currently active.
		// Group 3 'comftemp' : The zone's comfort temperature
		// Group 4 'ecotemp'  : The zone's eco temptperature.
		// Group 5 'allowoverride' : Value 0 if not allowing override, 1 if allowing
		// Group 6 'activeoverrideid' Id of the Hub's override that takes precedence in this Zone, or -1 if no Hub Override exist.
		// Group 7 'Garbage'        Due to a bug in Dotnets regex engine, 

        private static readonly Regex _commandStructureRegex = new Regex("^((?<commandname>\\w{3})\\x20)?(?<id>\\d+)" + "\\x20(?<name>[^\\x20\\x0D]+)" + "\\x20(?<activeweekprofileid>\\-?\\d+)" + "\\x20(?<comftemp>\\d+)" + "\\x20(?<ecotemp>\\d+)" + "\\x20(?<allowoverride>\\d)" + "\\x20(?<activeoverrideid>\\-?\\d+)" + "(.*)?\\x0D?$");

        private IIdMapper<EntityType> idMapper;

        public ZoneParser(IIdMapper<EntityType> idMapper)
        {
            this.idMapper = idMapper;
        }

        #region IHubResponseParser Members

        public HubResponse Parse(string commandStructure)
        {
            if (string.IsNullOrEmpty(commandStructure))
            {
                throw new ArgumentNullException("commandStructure", "Parameter cannot be null or empty.");
            }

            var command = commandStructure.Substring(0, 3);
            if (!_commandStructureRegex.IsMatch(commandStructure))
            {
                throw new ArgumentOutOfRangeException("commandStructure", "Parameter is not in the expected format.");
            }

            var match = _commandStructureRegex.Match(commandStructure);

            int activeWeekProfileId = int.Parse(match.Groups["activeweekprofileid"].Value, CultureInfo.InvariantCulture);

            // A negative week profile id falls back to the current default profile rather than
            // Guid.Empty. The zone is created from this id, so it must be resolved first.
            var weekProfileIdentifier = activeWeekProfileId < 0
                ? BusinessLogic.Globals.CurrentWeekProfileLogic.DefaultWeekProfileId
                : idMapper.GetOrAddMapping(activeWeekProfileId, EntityType.WeekProgram);
            var zone = CommandFactory.Zone.Create(weekProfileIdentifier);

            int id = int.Parse(match.Groups["id"].Value, CultureInfo.InvariantCulture);
            zone.Id = id < 0 ? Guid.Empty : idMapper.GetOrAddMapping(id, EntityType.Zone);
            zone.Name = match.Groups["name"].Value.Replace('\u00A0', ' '); // non breaking space ==> space
            zone.AllowOverride = match.Groups["allowoverride"].Value != "0";
            // Comfort and eco temperatures are non-negative whole numbers; the pattern allows no
            // sign or decimals.
            zone.ComfortTemperature =  int.Parse(match.Groups["comftemp"].Value, CultureInfo.InvariantCulture);
            zone.EcoTemperature = int.Parse(match.Groups["ecotemp"].Value, CultureInfo.InvariantCulture);
            
            int activeOverrideId = int.Parse(match.Groups["activeoverrideid"].Value, CultureInfo.InvariantCulture);
            // A negative id means no hub override applies in this zone, which gives Guid.Empty.
            zone.ActiveOverrideId = activeOverrideId < 0 ? Guid.Empty : idMapper.GetOrAddMapping(activeOverrideId, EntityType.Override);

            return new HubResponse(command, zone);
        }

        #endregion
    }
}

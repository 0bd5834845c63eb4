using System;
using System.Globalization;
using System.Text.RegularExpressions;
using BusinessLogic;
using Common;

namespace Communication.Parsing
{
	/// <summary>
	/// Parses component messages: full state pushes (B01, V01, S01, H02), temperature updates
	/// (Y02), found components (Y04) and pairing results (Y03). Anything else, or a line the
	/// matching pattern rejects, ends in ArgumentOutOfRangeException.
	/// </summary>
	public class ComponentParser : IHubResponseParser
	{
		// Group 0            : Complete match
		// Group 1 'snr'      : Component serial number, 12 digits.
		// Group 2 'status'   : Component status as integer
		// Group 3 'name'     : The name of the Component
		// Group 4 'ReverseOnOff'	: On component, to possibly be released firmware support reversing meaning for (L) command
		// Group 5 'zoneid'   : The id of the Zone that the object is a part of. -1 if not currently assigned to a Zone
		// Group 6 'activeoverrideid': The id of the Override that currently has precedence for the object. -1 if not currently overridden.
		// Group 7 'TemperatureSensorForZoneId': The id ot the Zone that this particular Component is Temperature sensor for
		// Group 8 'Garbage' : Garbage produced by buggy Dotnet regex

		private static readonly Regex _serialnumberCompositionRegex = new Regex 
		(
			"^(?<groupA>[0-1][0-9][0-9]|2[0-4][0-9]|25[0-5])" +
			"(?<groupB>[0-1][0-9][0-9]|2[0-4][0-9]|25[0-5])" +
			"(?<groupC>[0-1][0-9][0-9]|2[0-4][0-9]|25[0-5])" +
			"(?<groupD>[0-1][0-9][0-9]|2[0-4][0-9]|25[0-5])$");
		
		// Add the in beginning serial number from dtermsdemo software
		// after a dot ";" or column ":" . 
		//This is the on in the Terminal ( didn't manage to implement otherwise)
		/// Group 1: Complete Match and Prefix for se
		/// Group2:The Serial Number
		/// Group 9: Garbage

		private static readonly Regex _QRserialNumberRegex = new Regex
			(
			"^(SELLAZA\\:S\\:|\\;S\\:)(?<snr>(?<groupA>[0-1][0-9][0-9]|2[0-4][0-9]|25[0-5])\\x20?"+
			"(?<groupB>[0-1][0-9][0-9]|2[0-4][0-9]|25[0-5])\\x20?" +
			"(?<groupC>[0-1][0-9][0-9]|2[0-4][0-9]|25[0-5])\\x20?" +
			"(?<groupD>[0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]))" +
			"(\\;){1}(.*)$");



		/// Group 1: Complete Match 	

		private static readonly Regex _commandStructureRegex = new Regex
		(
			"^((?<commandname>\\w{3})\\x20)?(?<snr>([0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]){4})" + "\\x20(?<status>\\d)" + 
			"\\x20(?<name>[^\\x20\\x0D]+)" + "\\x20(?<reverseonoff>\\d)" + 
			"\\x20(?<zoneid>\\-?\\d+)" + 
			"\\x20(?<activeoverrideid>\\-?\\d+)" +
			"\\x20(?<temperaturesensorforzoneid>\\-?\\d+)" +
			"(.*)?\\x0D?$"
		);

		/// <summary>
		/// Serial number followed by one space-free temperature token; the value is parsed
		/// separately so that "N/A" and other tokens still match here.
		/// </summary>
		private static readonly Regex _updateTemperatureRegex = new Regex
		(
			"^((?<commandname>\\w{3})\\x20)?(?<snr>([0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]){4})" + "\\x20(?<temperature>[^\\x20\\x0D]+)" + "(.*)?\\x0D?$");

		#region IHubResponseParser Members

		/// <summary>
		/// Only the serial number is read; anything after it is accepted and ignored.
		/// </summary>
		private static readonly Regex _componentFoundRegex = new Regex
		(
			"^((?<commandname>\\w{3})\\x20)?(?<snr>([0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]){4})" + "(.*)?\\x0D?$"
		);

		/// <summary>
		/// The success flag is a single 0 or 1 digit directly after the serial number.
		/// </summary>
		private static readonly Regex _componentPairingResultRegex = new Regex
			(
				"^((?<commandname>\\w{3})\\x20)?(?<snr>([0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]){4})" + "\\x20(?<success>[0-1])" + "(.*)?\\x0D?$"
			);

		#endregion

		private IIdMapper<EntityType> idMapper;

        public ComponentParser(IIdMapper<EntityType> idMapper)
        {
            this.idMapper = idMapper;
        }

        /// <summary>
        /// Throws ArgumentNullException on null or empty input. A non-empty string shorter than
        /// three characters throws from Substring before any pattern is tried.
        /// </summary>
        public HubResponse Parse(string commandStructure)
        {
            if (string.IsNullOrEmpty(commandStructure))
            {
                throw new ArgumentNullException("commandStructure", "Parameter cannot be null or empty");
            }

            // The first three characters pick the message kind; the patterns also accept the same
            // three letters followed by a space.
            var command = commandStructure.Substring(0, 3);

            switch (command)
            {
                // Component push  message
                case "B01":
                case "V01":
                case "S01":
                case "H02":
                    if (_commandStructureRegex.IsMatch(commandStructure))
                    {
                        var match = _commandStructureRegex.Match(commandStructure);
                        // The serial is the 12 digits as four 3-digit groups each in 000–255, so
                        // "192168001010" is valid and "256000000000" is not.
                        var component = CommandFactory.Component.Create(match.Groups["snr"].Value);
                        // The hub's names never contain plain spaces, since space separates
                        // fields; non-breaking spaces in them are shown as ordinary spaces.
                        component.Name = match.Groups["name"].Value.Replace('\u00A0', ' '); // non breaking space ==> space
                        component.Status = (Status)int.Parse(match.Groups["status"].Value, CultureInfo.InvariantCulture);
                        component.ReverseOnOff = match.Groups["reverseonoff"].Value != "0";
						int zoneId = int.Parse(match.Groups["zoneid"].Value, CultureInfo.InvariantCulture);
                        // A negative zone id means not assigned to a zone and maps to Guid.Empty;
                        // any other id is looked up or given a new Guid through the mapper.
                        component.ZoneId = zoneId < 0 ? Guid.Empty : idMapper.GetOrAddMapping(zoneId, EntityType.Zone);
						int activeOverrideId = int.Parse(match.Groups["activeoverrideid"].Value, CultureInfo.InvariantCulture);
                        component.ActiveOverrideId = activeOverrideId < 0 ? Guid.Empty : idMapper.GetOrAddMapping(activeOverrideId, EntityType.Override);
						int temperatureSensorForZoneId = int.Parse(match.Groups["temperaturesensorforzoneid"].Value, CultureInfo.InvariantCulture);
                        component.TemperatureSensorForZoneId = temperatureSensorForZoneId < 0 ? Guid.Empty : idMapper.GetOrAddMapping(temperatureSensorForZoneId, EntityType.Zone);
                        return new HubResponse(command, component);
                    }
                    break;

		        case "Y02":
			        if (_updateTemperatureRegex.IsMatch(commandStructure))
			        {
				        var match = _updateTemperatureRegex.Match(commandStructure);
				        var updateComponent = CommandFactory.Component.Create(match.Groups["snr"].Value);
				        var temperatureString = match.Groups["temperature"].Value;
				        float temperature;
				        if (float.TryParse(temperatureString, NumberStyles.Float, CultureInfo.InvariantCulture, out temperature))
				        {
					        // Shown as a whole degree, truncated toward zero: "21.7" gives "21°"
					        // and "-0.5" gives "0°".
					        updateComponent.Temperature = ((int)temperature).ToString() + "°";
				        }
				        else if (temperatureString == "N/A")
				        {
					        // The hub reports "N/A" when no reading is available; it is shown as
					        // "--°".
					        updateComponent.Temperature = "--°";
				        }
				        else
				        {
					        updateComponent.Temperature = "";
				        }

				        return new HubResponse(command, updateComponent);
			        }
			        break;

				case "Y04":
					if (_componentFoundRegex.IsMatch(commandStructure))
					{
						var match = _componentFoundRegex.Match(commandStructure);
						var found = CommandFactory.Component.Create(match.Groups["snr"].Value);
					
						return new HubResponse(command, found);
					}
					break;

				case "Y03":
					if (_componentPairingResultRegex.IsMatch(commandStructure))
					{
						var match = _componentPairingResultRegex.Match(commandStructure);
						var success = match.Groups["success"].Value == "1";
						var pairingResult = CommandFactory.Component.Create(match.Groups["snr"].Value, success);

						return new HubResponse(command, pairingResult);
					}
					break;
            }

            throw new ArgumentOutOfRangeException("commandStructure", "Parameter value was not in the expected format");
        }
	}
}

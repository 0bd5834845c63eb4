using Common;
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using BusinessLogic;


namespace Communication.Parsing
{
    /// <summary>
    /// Parses the hub's own details (H05, V03). Input that does not match throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal class HubParser : IHubResponseParser
    {
        private IIdMapper<EntityType> idMapper;

        public HubParser(IIdMapper<EntityType> idMapper)
        {
            this.idMapper = idMapper;
        }


        // Group 0            :The complete matching
        // Group 1 'snr'      :Hubs Serialnumber (12 digits)
        // Group 2 'name'     : Hub name
        // Group 3 'defaultawayoverridelength' : The DefaultAwayOverrideLength default length for away override in minutes
        // Group 4 'activeoverrideid': Currently active overrideid
        // Group 5 'softwareversion': the software version ex. 1.0.0-test42298
        // Group 6 'hardwareversion': the hardware version ex. 2188-00-00
        // Group 7 'productiondate': the production date of the hub ex. 20130604

        private static readonly Regex _hubCommandRegex = new Regex
        (
            "^((?<commandname>\\w{3})\\x20)?(?<snr>([0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]){4})" + "\\x20(?<name>[^\\x20\\x0D]+)" + "\\x20(?<defaultawayoverridelength>\\d+)" + "\\x20(?<activeoverrideid>\\-?\\d+)" + "\\x20(?<softwareversion>[\\w\\.\\-]*)" + "\\x20(?<hardwareversion>[^ ]+)" + "\\x20(?<productiondate>\\d{8})" + "(.*)?\\x0D?$");

        public HubResponse Parse(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentNullException("command", "parameter cannot be null or empty");
            }

            // Taken before the pattern check, so a non-empty string under three characters throws
            // from Substring rather than as invalid format.
            var outCommandName = command.Substring(0, 3);

            if (!_hubCommandRegex.IsMatch(command))
            {
                throw new ArgumentOutOfRangeException("command", "parameter value is invalid");
            }
            var match = _hubCommandRegex.Match(command);

            var hub = CommandFactory.Hub.Create();

            int activeOverrideId = Int32.Parse(match.Groups["activeoverrideid"].Value, CultureInfo.InvariantCulture);

            // A negative override id means no active override and gives Guid.Empty.
            hub.ActiveOverrideId = activeOverrideId < 0 ? Guid.Empty : idMapper.GetOrAddMapping(activeOverrideId, EntityType.Override);

            hub.DefaultAwayOverrideLength = Int32.Parse(match.Groups["defaultawayoverridelength"].Value, CultureInfo.InvariantCulture);
             
            hub.Name = match.Groups["name"].Value.Replace('\u00A0', ' '); // non breaking space ==> space
            hub.Snr = match.Groups["snr"].Value;
            hub.SoftwareVersion = match.Groups["softwareversion"].Value;
            hub.HardwareVersion = match.Groups["hardwareversion"].Value;
            // The production date is exactly eight digits, year, month and day, e.g. "20130604" is
            // 4 June 2013; an impossible date such as "20131340" throws FormatException.
            hub.ProductionDate = DateTime.ParseExact(match.Groups["productiondate"].Value, "yyyyMMdd", CultureInfo.InvariantCulture);

            return new HubResponse(outCommandName, hub);
        }
    }
}

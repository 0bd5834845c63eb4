/*
 * Turns one override frame of space-separated fields into an IOverride wrapped in a HubResponse.
 * Parse checks the frame against one regex, reads the numeric fields and maps the hub's integer
 * ids to Guids through the injected mapper. It then picks a factory method by override type and
 * parses only the time fields that type needs. Malformed input throws and never yields null.
 */
using Common;
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using BusinessLogic;

namespace Communication.Parsing
{
    public class OverrideParser : IHubResponseParser
    {
        IIdMapper<EntityType> idMapper;


        // Group 0            :The complete matching
        // Group 1 'id'       :The overrides id
        // Group 2 'mode'     :The mode 0=Comfort 1=Eco
        // Group 3 'type'     :The type n of parameters 0,T1 1,T1,T2 3=T2
        // Group 4 'stoptime' :The end time -1 = infinite 
        // Group 5 'starttime':The start time -1 = infinite
        // Group 6 'overridetarget':The overrides target 0=hub 1=zone 2=time controlled 3=component
        // Group 7 'overridetargetid' The id of the target -1 if the target is the hub


        private static readonly Regex _commandStructureRegex = new Regex("^((?<commandname>\\w{3})\\x20)?(?<id>\\d+)" + "\\x20(?<mode>\\d+)" + "\\x20(?<type>[0-3])" + "\\x20(?<stoptime>\\-?\\d|\\d{12})" + "\\x20(?<starttime>\\-?\\d|\\d{12})" + "\\x20(?<overridetarget>[0-3])" + "\\x20(?<overridetargetid>\\-?\\d+)" + "(.*)?\\x0D?$");

        public OverrideParser(IIdMapper<EntityType> idMapper)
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

            // This is the same three-character slice that GeneralHubResponseParser used to route
            // the frame here.
            var command = commandStructure.Substring(0, 3);

            // Each time must be a single digit with an optional minus sign, or twelve digits. For
            // example, B03 7 1 1 -1 -1 1 2 matches with id 7, mode 1, type 1, no times, target 1
            // and target id 2.
            if (!_commandStructureRegex.IsMatch(commandStructure))
            {
                throw new ArgumentOutOfRangeException("commandStructure", "Parameter value was invalid.");
            }

            var match = _commandStructureRegex.Match(commandStructure);

            // The id matches \d+, so it is never negative, but a value beyond the int range throws
            // OverflowException.
            var id = int.Parse(match.Groups["id"].Value, CultureInfo.InvariantCulture);
            var type = (OverrideType)int.Parse(match.Groups["type"].Value, CultureInfo.InvariantCulture);
            var mode = (OverrideMode)int.Parse(match.Groups["mode"].Value, CultureInfo.InvariantCulture);
            var overridetarget = (OverrideTarget)int.Parse(match.Groups["overridetarget"].Value, CultureInfo.InvariantCulture);
            var overridetargetId = int.Parse(match.Groups["overridetargetid"].Value, CultureInfo.InvariantCulture);
            // A negative target id, such as -1 for a hub target, becomes Guid.Empty; any other id
            // is mapped under the entity type that the target kind selects.
            var targetid = overridetargetId < 0 ? Guid.Empty : idMapper.GetOrAddMapping(overridetargetId, overridetarget.ToEntityType());

            IOverride ovr = null;
            switch (type)
            {
                case OverrideType.Now:
                    {
                        ovr = CommandFactory.Override.CreateNowOverride(mode, overridetarget, targetid);
                        break;
                    }
                case OverrideType.Constant:
                    {
                        ovr = CommandFactory.Override.CreateConstantOverride(mode, overridetarget, targetid);
                        break;
                    }
                case OverrideType.Timer:
                    {
                        // Only stoptime is read here; it must be twelve digits in yyyyMMddHHmm
                        // form, because -1 makes ParseExact throw FormatException.
                        var endTime = DateTime.ParseExact(match.Groups["stoptime"].Value, "yyyyMMddHHmm",
                                                          CultureInfo.InvariantCulture);
                        ovr = CommandFactory.Override.CreateTimerOverride(mode, overridetarget, targetid, endTime);
                        break;
                    }
                case OverrideType.FromTo:
                    {
                        // Both times must have twelve digits; starttime is parsed first, so a bad
                        // start time throws before the stop time is read.
                        var startTime = DateTime.ParseExact(match.Groups["starttime"].Value, "yyyyMMddHHmm", CultureInfo.InvariantCulture);
                        var endTime = DateTime.ParseExact(match.Groups["stoptime"].Value, "yyyyMMddHHmm", CultureInfo.InvariantCulture);
                        ovr = CommandFactory.Override.CreateFromToOverride(mode, overridetarget, targetid, startTime, endTime);
                        break;
                    }
                // A type outside the four cases throws here, so ovr is non-null after the switch.
                default:
                    {
                        throw new ArgumentOutOfRangeException("type");
                    }

            }

            // The override's own id is mapped under EntityType.Override, the same kind that the
            // hub, zone and component parsers use for active override ids.
            ovr.Id = idMapper.GetOrAddMapping(id, EntityType.Override);

            return new HubResponse(command, ovr);
        }

        #endregion
    }
}

/*
 * Decodes a week profile frame into seven days of 96 quarter-hour mode slots. After the regex
 * match, the comma-separated hhmmn entries are walked once with an index that all days share. Each
 * entry fills its own slot and every later slot of that day with its mode. An entry that starts
 * with 0000 begins the next day.
 */
using System;
using System.Text.RegularExpressions;
using BusinessLogic;
using Common;
using System.Globalization;

namespace Communication.Parsing
{
    public class WeekProfileParser : IHubResponseParser
    {
        // Group 0            : Complete match
        // Group 1'id'        : The weekprofile's id
        // Group 2'profilename' : The weekprofile's name
        // Group 3'profile'   : The weekprofile data in format hhmmn 
        // hhmm     - time of day in 24 hour format
        // n        - mode (0=eco, 1=comfort) 
        // Group 4  : Internal Group, should not be  used. 
        // Group 5  : Garbage due to buggy Dotnet regex, should not be used.

        private static readonly Regex commandStructureRegex =
            new Regex("^((?<commandname>\\w{3})\\x20)?(?<id>\\d+)\\x20(?<profilename>[^\\x20\\x0D]+)\\x20(?<profile>(\\d{5},?)+)(.*)?\\x0D?$");

        public WeekProfileParser(IIdMapper<EntityType> idMapper)
        {
            this.idMapper = idMapper;
        }

        private IIdMapper<EntityType> idMapper;

        public HubResponse Parse(string commandStructure)
        {
            if (string.IsNullOrEmpty(commandStructure))
            {
                throw new ArgumentNullException("commandStructure", "Parameter cannot be null or empty");
            }

            var command = commandStructure.Substring(0, 3);
            if (!commandStructureRegex.IsMatch(commandStructure))
            {
                throw new ArgumentOutOfRangeException("commandStructure", "Parameter is not a valid command structure");
            }

            Match match = commandStructureRegex.Match(commandStructure);

            string name = match.Groups["profilename"].Value.Replace('\u00A0', ' '); // non breaking space ==> space;
            IWeekProfile weekProfile = CommandFactory.WeekProfile.Create(name);

            var id = int.Parse(match.Groups["id"].Value, CultureInfo.InvariantCulture);
            weekProfile.Id = id < 0 ? Guid.Empty : idMapper.GetOrAddMapping(id, EntityType.WeekProgram);
            weekProfile.IsReadOnly = (0 <= id && id < 20);
            weekProfile.IsDefault = id == 0;
            // The index is declared outside the day loop, so each day resumes at the entry where
            // the previous day stopped.
            int index = 0;
            for (int i = 0; i < 7; i++)
            {
                int[] daySettings = new int[96];
                var day = (WeekDay)i;
                string[] dayCommands = match.Groups["profile"].Value.Split(',');
                for (; index < dayCommands.Length; )
                {
                    var hour = int.Parse(dayCommands[index].Substring(0, 2), CultureInfo.InvariantCulture);
                    // Minutes are floored to a quarter: 0845 gives hour 8 and 45/15 = 3, which is
                    // slot 35, while 0810 gives slot 32; the mode is the entry's last character.
                    var quarters = int.Parse(dayCommands[index].Substring(2, 2), CultureInfo.InvariantCulture) / 15;
                    var mode = int.Parse(dayCommands[index][dayCommands[index].Length - 1].ToString(), CultureInfo.InvariantCulture);

                    // Later entries overwrite the tail: 00001 followed by 08000 leaves slots 0 to
                    // 31 at 1 and slots 32 to 95 at 0.
                    for (int k = hour * 4 + quarters; k < daySettings.Length; k++)
                    {
                        daySettings[k] = mode;
                    }

                    // At the last entry the index does not move, so each remaining day re-reads
                    // that entry and gets its mode from that entry's time on, with 0 before it. A
                    // trailing comma leaves an empty last entry, and Substring then throws on it.
                    if (index + 1 >= dayCommands.Length)
                    {
                        break;
                    }

                    // The 0000 entry is not used for the current day; it becomes the first entry
                    // of the next day.
                    if (dayCommands[++index].StartsWith("0000"))
                    {
                        break;
                    }
                }

                // Every day gets a new array, so slots before a day's first entry stay 0.
                weekProfile.Profile[day] = daySettings;
            }

            return new HubResponse(command, weekProfile);
        }
    }
}

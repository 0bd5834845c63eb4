/*
 * Builds the table that maps prefixes to parsers and passes every message to a
 * GeneralHubResponseParser that uses this table. Each entity parser is created once and shared by
 * all of its prefixes. All of them get the same id mapper.
 */
using System.Collections.Generic;
using BusinessLogic;
using Common;

namespace Communication.Parsing
{
	public class HubResponseParser : IHubResponseParser
	{
		private GeneralHubResponseParser parser;

		public HubResponseParser(IIdMapper<EntityType> idMapper)
		{
			IHubResponseParser componentParser = new ComponentParser(idMapper);
			IHubResponseParser overrideParser = new OverrideParser(idMapper);
			IHubResponseParser zoneParser = new ZoneParser(idMapper);
			IHubResponseParser hubParser = new HubParser(idMapper);
			IHubResponseParser profileParser = new WeekProfileParser(idMapper);
			IHubResponseParser encryptionParser = new EncryptionParser(idMapper);

			IHubResponseParser commandResponseParser = new CommandResponseParser();
			// A prefix that is not in this table makes the lookup throw, and Parse then returns
			// null. A new key must also match a case that its target parser accepts;
			// ComponentParser, for example, throws on codes that its switch does not list.
			IDictionary<string, IHubResponseParser> dictionary = new Dictionary<string, IHubResponseParser>
			{
				{"B01", componentParser},
				{"V01", componentParser},
				{"S01", componentParser},
				{"H02", componentParser},
				{"Y02", componentParser},
				{"Y04", componentParser},

				{"B03", overrideParser},
				{"S03", overrideParser},
				{"H04", overrideParser},

				{"B00", zoneParser},
				{"V00", zoneParser},
				{"S00", zoneParser},
				{"H01", zoneParser},

				{"H00", commandResponseParser}, // Command/Response mode
				{"H05", hubParser},
				{"V03", hubParser},
				{"Y00", commandResponseParser},
				{"Y01", commandResponseParser}, // Pairing session started/cancelled
				{"Y03", componentParser},

				{"V06", encryptionParser}, // Response to H-encryptionkey

				{"B02", profileParser}, // Response structure is exactly the same as push message
				{"V02", profileParser},
				{"S02", profileParser},
				{"H03", profileParser}
			};

			parser = new GeneralHubResponseParser(dictionary, idMapper);
		}

		public HubResponse Parse(string message)
		{
			// Returns null, not an exception, for any message that fails to parse.
			return parser.Parse(message);
		}
	}
}

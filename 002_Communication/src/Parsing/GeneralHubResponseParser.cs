/*
 * Routes each message to the entity parser registered under the message's first three characters.
 */
using System;
using System.Collections.Generic;
using Common;

namespace Communication.Parsing
{
	public class GeneralHubResponseParser : IHubResponseParser
	{
		private IDictionary<string, IHubResponseParser> entityParsers;
		private IIdMapper<Common.EntityType> idMapper;

		public GeneralHubResponseParser(IDictionary<string, IHubResponseParser> entityParsers, IIdMapper<Common.EntityType> idMapper)
		{
			this.entityParsers = entityParsers;
			this.idMapper = idMapper;
		}

		/// <summary>
		/// Null input, fewer than three characters, an unknown prefix or any exception from a
		/// parser is written to the console, and the method returns null.
		/// </summary>
		public BusinessLogic.HubResponse Parse(string message)
		{
			try
			{
				string prefix = message.Substring(0, 3);
				return entityParsers[prefix].Parse(message);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return null;
			}
		}
	}
}

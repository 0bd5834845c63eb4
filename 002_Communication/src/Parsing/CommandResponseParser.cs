using System;
using BusinessLogic;

namespace Communication.Parsing
{
    /// <summary>
    /// Parses the plain acknowledgements that carry no item: H00 (full update starting), Y00 and
    /// Y01 (component search started and stopped). The reply is its three-letter code alone.
    /// </summary>
    public class CommandResponseParser : IHubResponseParser
    {
        public HubResponse Parse(string commandStructure)
        {
            if (string.IsNullOrEmpty(commandStructure))
            {
                throw new ArgumentNullException("commandStructure", "Parameter cannot be null or empty.");
            }

            return new HubResponse(commandStructure.Substring(0, 3));
        }
    }
}

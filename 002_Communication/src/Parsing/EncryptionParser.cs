using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BusinessLogic;
using Common;
using Common.Interfaces;

namespace Communication.Parsing
{
    /// <summary>
    /// Parses the hub's internet access setting (V06): the allow flag, then the 16 key bytes in
    /// decimal, as Encryption.GetCommandStructure writes them for U06. Input that does not match
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public class EncryptionParser : IHubResponseParser
    {
        // Group 'allow' : 1 if internet access is allowed, 0 if not
        // Group 'key'   : the 16 bytes of the client key, each 0-255, separated by spaces
        private static readonly Regex _commandStructureRegex = new Regex("^((?<commandname>\\w{3})\\x20)?(?<allow>[0-1])" + "(?<key>(\\x20\\d{1,3}){16})" + "(.*)?\\x0D?$");

        private IIdMapper<EntityType> idMapper;

        public EncryptionParser(IIdMapper<EntityType> idMapper)
        {
            this.idMapper = idMapper;
        }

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

            IEncryption encryption = CommandFactory.Encryption.Create();
            encryption.AllowInternetAccess = match.Groups["allow"].Value == "1";
            // A byte above 255 throws OverflowException, like any other malformed line.
            encryption.EncryptionKey = match.Groups["key"].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => byte.Parse(b, CultureInfo.InvariantCulture)).ToArray();

            return new HubResponse(command, encryption);
        }
    }
}

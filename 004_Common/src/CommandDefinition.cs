namespace Common
{
    /// <summary>
    /// Codes of the hub protocol that are named rather than written as literals.
    /// </summary>
    public static class CommandDefinition
    {
        /// <summary>
        /// Reply codes: H05 hub info (ends the session start dump), S00-S02 zone, component and
        /// week profile deleted.
        /// </summary>
        public static class HubCommands
        {
            public const string H05 = "H05";
            public const string S00 = "S00";
            public const string S01 = "S01";
            public const string S02 = "S02";
        }

        /// <summary>
        /// Replies of the protocol itself.
        /// </summary>
        public static class HubProtocolCommands
        {
            public const string OK = "OK";
        }

        /// <summary>
        /// Operations of the protocol itself.
        /// </summary>
        public static class ProtocolOperations
        {
            public const string KEEPALIVE = "KEEPALIVE";
        }
    }
}

namespace bbtWebJob
{
    /// <summary>
    /// Keys under which settings are read from the connectionStrings section of the config file.
    /// </summary>
    public static class Constants
    {
        // Constant to represent the connection string
        public const string EventHubConnectionString =  "eventHubConnectionString";

        // Constant to represent Beebotte's private key
        public const string bbtPrivateKey = "bbtSecretKey";

        // Constant to represent Beebotte's public key
        public const string bbtPublicKey = "bbtAPIKey";     
        
        // Constant to represent Beebotten's hostname
        public const string bbtHostname = "bbtHostname";

        // Constant to represent Beebotten's channel/resources
        public const string bbtChannel = "bbtChannel";

        // Constant to represent Channel validation regex
        public const string Channelregex = @"^(([a-zA-Z]+\w*)(\.(([a-zA-Z]+\w*)|(\*{1}))){0,1})(,(([a-zA-Z]+\w*)(\.(([a-zA-Z]+\w*)|\*{1})){0,1}))*$";


    }
}

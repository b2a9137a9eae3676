/*
 * Holds the Event Hub connection string handed to EventHubConnector.
 */
namespace bbtWebJob
{
    public class EventHubConfig
    {
        public string ConnectionString;
    }
}

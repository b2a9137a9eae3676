using Beebotte.API.Client.Net;
using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json;
using System;
using System.Text;

namespace bbtWebJob
{
    class EventHubConnector
    {

        private EventHubConfig _config;
        private EventHubClient _eventHubClient;



        public EventHubConnector(EventHubConfig config)
        {
            try
            {
                _config = config;
                // If creation fails the error is logged and passed on, so the caller does not go on
                // without a client.
                _eventHubClient = EventHubClient.CreateFromConnectionString(_config.ConnectionString);
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Failed to create Event Hub Client. {0}", e.ToString()));
                throw;
            }
        }

        public void SendMessage(Message msg)
        {
            try
            {
                // Create new message object
                bbtMessage bbtMsg = new bbtMessage(msg);

                // Serialize object 
                var serializedString = JsonConvert.SerializeObject(bbtMsg);

                Console.WriteLine(string.Format("Sending data to event hub {0}", serializedString));

                // Write object to Event Hub
                EventData data = new EventData(Encoding.UTF8.GetBytes(serializedString));
                // Any send failure is logged and the message is dropped; there is no retry.
                _eventHubClient.Send(data);

                Console.WriteLine("Message sent");

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}

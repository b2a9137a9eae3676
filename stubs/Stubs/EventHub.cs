// Stand-in for the Event Hub client (namespace Microsoft.ServiceBus.Messaging), which no registry here
// serves: the hub's stream is the file <EntityPath>.log in the working folder, one event a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.ServiceBus.Messaging
{
    /// <summary>
    /// Sends events to the hub that a connection string names.
    /// </summary>
    public class EventHubClient
    {
        private readonly string _path;

        private EventHubClient(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Reads the ';'-separated key=value pairs; Endpoint and EntityPath are required.
        /// </summary>
        public static EventHubClient CreateFromConnectionString(string connectionString)
        {
            var pairs = new Dictionary<string, string>();
            foreach (var part in connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Split('=', 2);
                pairs[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }
            if (string.IsNullOrEmpty(pairs.GetValueOrDefault("Endpoint")) || string.IsNullOrEmpty(pairs.GetValueOrDefault("EntityPath")))
            {
                throw new ArgumentException("The connection string needs Endpoint and EntityPath.");
            }
            return new EventHubClient(pairs["EntityPath"] + ".log");
        }

        public void Send(EventData data)
        {
            File.AppendAllText(_path, Encoding.UTF8.GetString(data.Body) + "\n");
        }
    }

    /// <summary>
    /// One event's body.
    /// </summary>
    public class EventData
    {
        internal byte[] Body { get; }

        public EventData(byte[] body)
        {
            Body = body;
        }
    }
}

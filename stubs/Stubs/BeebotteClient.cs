// Stand-in for the streaming service's client library (namespace Beebotte.API.Client.Net), which no
// registry here serves: a line-based TCP client for stubs/BeebotteServer, with only the members that
// bbtWebJob calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

namespace Beebotte.API.Client.Net
{
    /// <summary>
    /// Connects to the streaming server, subscribes to channels and raises each message it receives.
    /// </summary>
    public class Connector
    {
        private readonly string _hostname;
        private readonly int _port;
        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private StreamWriter _writer;

        public event EventHandler OnConnected;

        public Connector(string apiKey, string secretKey, string hostname, int apiVersion, int port)
        {
            _hostname = hostname;
            _port = port;
        }

        /// <summary>
        /// Returns at once; a background thread connects, reads the session id line, raises
        /// OnConnected and then reads one JSON message a line.
        /// </summary>
        public void Connect()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        public Subscription Subscribe(string channel, string resource, bool isPrivate, bool getCurrentStateRequest, bool retrievePreviousPublishedMessages)
        {
            var subscription = new Subscription((isPrivate ? "private-" : "") + channel, resource);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            _writer.WriteLine(subscription.Channel + "." + resource);
            return subscription;
        }

        private void Run()
        {
            try
            {
                using (var client = new TcpClient(_hostname, _port))
                using (var reader = new StreamReader(client.GetStream()))
                {
                    _writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    if (reader.ReadLine() != null)
                    {
                        OnConnected?.Invoke(this, EventArgs.Empty);
                        var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            var message = JsonConvert.DeserializeObject<Message>(line, settings);
                            lock (_subscriptions)
                            {
                                foreach (var subscription in _subscriptions)
                                {
                                    subscription.Deliver(message);
                                }
                            }
                        }
                    }
                }
                Console.WriteLine(string.Format("Connection to {0}:{1} ended.", _hostname, _port));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Connection to {0}:{1} failed. {2}", _hostname, _port, e.Message));
            }
        }
    }

    /// <summary>
    /// One channel's stream name and resource; raises OnMessage for the messages that match it.
    /// </summary>
    public class Subscription
    {
        public event EventHandler<EventArgs<Message>> OnMessage;

        internal string Channel { get; }

        private readonly string _resource;

        internal Subscription(string channel, string resource)
        {
            Channel = channel;
            _resource = resource;
        }

        internal void Deliver(Message message)
        {
            if (message.channel == Channel && (_resource == "*" || _resource == message.resource))
            {
                OnMessage?.Invoke(this, new EventArgs<Message>(message));
            }
        }
    }

    /// <summary>
    /// A message published on a channel's resource; data holds the parsed JSON.
    /// </summary>
    public class Message
    {
        public string channel;
        public string resource;
        public object data;
    }

    /// <summary>
    /// Event arguments that carry one value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public T Message { get; }

        public EventArgs(T message)
        {
            Message = message;
        }
    }
}

/*
 * Runs the job: it reads five connection strings from the app config and stops with a console
 * message if any is missing or the channel list fails the format check. It then builds an Event
 * Hub sender and two Beebotte connectors. When the client connector raises its connected event,
 * each listed channel and resource pair is subscribed, and every incoming message is forwarded to
 * Event Hub. Main then blocks on console input.
 */
using System;
using System.Configuration;
using System.Text.RegularExpressions;
using Beebotte.API.Client.Net;
using Beebotte.API.Server.Net;

namespace bbtWebJob
{
    class Program
    {

        /// <summary>
        /// Shared by every subscription's message handler and assigned before the Beebotte
        /// connected handler is attached.
        /// </summary>
        private static EventHubConnector _eventHubConnector;
        

        static void Main()
        {

            Console.WriteLine("Started.");
            try
            {
                //Retrieve app settings
                Console.WriteLine("Getting parameters.");
                // Values come from the connectionStrings section, not appSettings; an absent entry
                // comes back as null, which the checks below reject.
                string eventHubConnectionString = GetConnectionString(Constants.EventHubConnectionString);
                string bbtPublicKey = GetConnectionString(Constants.bbtPublicKey);
                string bbtPrivateKey = GetConnectionString(Constants.bbtPrivateKey);
                string bbtHostname = GetConnectionString(Constants.bbtHostname);
                string bbtChannel = GetConnectionString(Constants.bbtChannel);
                
                // Validate app setings
                if (String.IsNullOrEmpty(bbtChannel))
                {
                    Console.WriteLine("Missing Beebotte channel(s).");
                    return;
                }
                if (String.IsNullOrEmpty(eventHubConnectionString))
                {
                    Console.WriteLine("Missing event hub connection string.");
                    return;
                }
                if (String.IsNullOrEmpty(bbtPublicKey))
                {
                    Console.WriteLine("Missing Beebotte access Key.");
                    return;
                }
                if (String.IsNullOrEmpty(bbtPrivateKey))
                {
                    Console.WriteLine("Missing Beebotte secret key.");
                    return;
                }
                if (String.IsNullOrEmpty(bbtHostname))
                {
                    Console.WriteLine("Missing Beebotte hostname.");
                    return;
                }
                // Runs only after the empty check, so the channel list is non-empty here; a list
                // that fails stops the job before any connection is made.
                if (!Regex.IsMatch(bbtChannel, Constants.Channelregex))
                {
                    Console.WriteLine("Channel is not in the required format. e.g. channel1,channel2.resource2,channel3.*");
                    return;
                }
                Console.WriteLine("Getting parameters completed.");

                //Initialise event hub connector
                EventHubConfig eventHubConfig = new EventHubConfig();
                eventHubConfig.ConnectionString = eventHubConnectionString;
                // The constructor logs and rethrows on a bad connection string, which lands in the
                // catch below and skips all Beebotte setup.
                _eventHubConnector = new EventHubConnector(eventHubConfig);

                // Initialise bbt connector
                Beebotte.API.Client.Net.Connector connector = new Beebotte.API.Client.Net.Connector(bbtPublicKey, bbtPrivateKey, bbtHostname, 1, 80);
                connector.Connect();
                string bbtApiHostname = "api.beebotte.com";
                // This second connector uses the fixed API host and is used here only to look up
                // whether a channel is public.
                var bbt = new Beebotte.API.Server.Net.Connector(bbtPublicKey, bbtPrivateKey, bbtApiHostname);

                // Subscribe to bbt on Connected event
                connector.OnConnected += (object sender, EventArgs e) =>
                {
                    Console.WriteLine("connected to Beebotte");
                    bool isPrivateChannel;
                    // Passed to every Subscribe call: ask for the current state and skip
                    // previously published messages.
                    var getCurrentStateRequest = true;
                    var retrievePreviousPublishedMessages = false;
                    string resource;
                    string channel;

                    // Loop through the list of chanel enterd in config file.
                    // Each channel can include a comma delimited list of subsciptions. 
                    string[] channels = bbtChannel.Split(',');
                    foreach (var channelresource in channels)
                    {
                        string[] ch = channelresource.Split('.');
                        // No dot means the whole channel, e.g. "channel1" gives channel "channel1"
                        // and resource "*".
                        if (ch.Length.Equals(1))
                        {
                            channel = channelresource;
                            resource = "*";
                        }
                        else
                        {
                            // With a dot, "channel2.resource2" gives channel "channel2" and
                            // resource "resource2", and "channel3.*" gives resource "*".
                            channel = ch[0];
                            resource = ch[1];
                        }

                        // Check whether the channel is private
                        var channelObj = bbt.GetChannel(channel);
                        // A channel for which the lookup returns null is subscribed as public.
                        isPrivateChannel = channelObj != null && !channelObj.IsPublic;

                        // Subsribe to a channel on beebotte
                        Subscription s = connector.Subscribe(channel, resource, isPrivateChannel, getCurrentStateRequest, retrievePreviousPublishedMessages);
                        // Each message is converted and sent on its own; SendMessage catches and
                        // logs any exception, so this handler does not throw on a failed send.
                        s.OnMessage += (object sender1, EventArgs<Message> e1) =>
                        {
                            _eventHubConnector.SendMessage(e1.Message);
                        };
                    }
                };



            }
            catch (Exception e)
            {
                // Configuration and connection errors end up here, and the process still waits on
                // console input afterwards.
                Console.WriteLine(e.ToString());
            }

            // Wait to see if any input is sent
            Console.ReadLine();
        }

        /// <summary>
        /// Read app setting from config file
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        static string GetConnectionString(string name)
        {
            // An empty name returns the empty string and a missing entry returns null, and Main
            // treats both as missing.
            string value = String.Empty;
            if (!String.IsNullOrEmpty(name))
            {
                value =
               ConfigurationManager.ConnectionStrings[name] == null
               ? null
               : ConfigurationManager.ConnectionStrings[name].ConnectionString;
            }
            return value;
        }
    }
}

/*
 * Flattens a received Beebotte message into the shape that is serialized as JSON and sent to Event
 * Hub.
 */
using System;
using Beebotte.API.Client.Net;


namespace bbtWebJob
{
    /// <summary>
    /// Message sent to event hub
    /// </summary>
    public class bbtMessage
    {
        public string Channel { get; set; }

        public string Resource { get; set; }

        public string MessageDate { get; set; }

        public object Data { get; set; }

        public bbtMessage(Message msg)
        {
            // Removes every "private-" occurrence, so private channels report their bare name.
            Channel = msg.channel.Replace("private-", "");
            Resource = msg.resource;
            MessageDate = DateTime.Now.ToString();
            Data = msg.data;
        }
    }
}

// Stand-in for the streaming service's REST library (namespace Beebotte.API.Server.Net), which no
// registry here serves: channel lookups read channels.json in the working folder, with no network call.
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Beebotte.API.Server.Net
{
    /// <summary>
    /// Looks up channels by name.
    /// </summary>
    public class Connector
    {
        public Connector(string accessKey, string secretKey, string hostname)
        {
        }

        /// <summary>
        /// The channel of that name from channels.json, or null when the file or the name is not there.
        /// </summary>
        public Channel GetChannel(string name)
        {
            if (!File.Exists("channels.json"))
            {
                return null;
            }
            var channels = JsonConvert.DeserializeObject<Channel[]>(File.ReadAllText("channels.json"));
            return channels.FirstOrDefault(c => c.Name == name);
        }
    }

    /// <summary>
    /// A channel and whether it is public.
    /// </summary>
    public class Channel
    {
        public string Name { get; set; }

        public bool IsPublic { get; set; }
    }
}

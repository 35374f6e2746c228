using System.Collections.Generic;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    /// <summary>
    /// An OpenStack network, as the networking service lists it ("id", "name").
    /// </summary>
    public class OpenStackNetworkInfo
    {
        [JsonProperty("id")]
        public string NetworkId { get; set; }

        [JsonProperty("name")]
        public string NetworkName { get; set; }
    }

    /// <summary>
    /// The networks of an OpenStack connection: read from the networking service's "networks"
    /// list, or chosen by the admin and stored as the connection's "Networks" custom property.
    /// </summary>
    public class OpenStackConnectionNetworks
    {
        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public List<OpenStackNetworkInfo> Networks { get; set; }

        public List<string> AvailableNetworks { get; set; }

        [JsonIgnore]
        public List<OpenStackNetworkInfo> ConnectionNetworks
        {
            get { return this.Networks; }
        }

        public OpenStackConnectionNetworks()
        {
            this.Networks = new List<OpenStackNetworkInfo>();
        }
    }
}

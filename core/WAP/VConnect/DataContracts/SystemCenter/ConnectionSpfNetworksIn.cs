using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.SystemCenter
{
    /// <summary>
    /// A VM network of an SPF/VMM cloud connection.
    /// </summary>
    public class SpfNetworkInfo
    {
        public string Name { get; set; }

        /// <summary>The VMM network's id, when the admin's choice carried it.</summary>
        public System.Guid? id { get; set; }
    }

    /// <summary>
    /// The networks chosen for an SPF/VMM cloud connection; stored as its "Networks" custom
    /// property.
    /// </summary>
    public class ConnectionSpfNetworksIn
    {
        public int ConnectionId { get; set; }

        public List<SpfNetworkInfo> Networks { get; set; }

        public List<string> AvailableNetworks { get; set; }

        public ConnectionSpfNetworksIn()
        {
            this.Networks = new List<SpfNetworkInfo>();
        }
    }
}

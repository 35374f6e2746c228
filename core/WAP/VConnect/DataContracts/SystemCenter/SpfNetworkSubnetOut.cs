using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.SystemCenter
{
    /// <summary>
    /// The subnets of an SPF network: its name, id, type and the subnets by id (address as value).
    /// </summary>
    public class SpfNetworkSubnetOut
    {
        public string NetworkName { get; set; }
        public string NetworkId { get; set; }
        public SpfNetworkType NetworkType { get; set; }
        public Dictionary<string, string> Subnet { get; set; }
    }
}

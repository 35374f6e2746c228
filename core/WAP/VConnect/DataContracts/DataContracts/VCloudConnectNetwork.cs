/*
 * PowerShell-serializable network settings, where NetworkDetails holds a list of
 * NetworkAdapterSettings. Each adapter entry has the network name, type, distributed switch
 * details, IP mode or pool, static address fields, and DNS and WINS servers.
 */
using SelbeLix.WAP.Common.PowerShell;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.DataContracts
{

    public class NetworkAdapterSettings : IPowershellSerializable
    {
        public string NetworkName { get; set; }
        public string Type { get; set; }
        public bool IsDistributedSwitch { get; set; }
        public string DistributedSwitchName { get; set; }
        public string IpMode { get; set; }
        public string IpPoolName { get; set; }
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string AlternateGateway { get; set; }
        /// <summary>
        /// Dns and Wins are not created by any constructor and stay null until assigned.
        /// </summary>
        public string[] Dns { get; set; }
        public string[] Wins { get; set; }

    }

    public class NetworkDetails : IPowershellSerializable
    {
        public List<NetworkAdapterSettings> NicSettings { get; set; }

        public NetworkDetails()
        {
            // Starts as an empty list, so adapters can be added without a null check.
            NicSettings = new List<NetworkAdapterSettings>();
        }
    }
}

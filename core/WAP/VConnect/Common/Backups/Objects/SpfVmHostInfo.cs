using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Common.Backups.Objects
{
    /// <summary>
    /// Represents a host with list of VM info for this host
    /// </summary>
    public class SpfVmHostInfo
    {
        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        /// <value>The host name.</value>
        public string HostName { get; set; }
        
        /// <summary>
        /// Gets or sets the VM info list on the hostname.
        /// </summary>
        /// <value>The VM info list.</value>
        public List<HyperVVirtualMachine> VmInfoList { get; set; }
        /// <summary>
        /// Gets or sets the name of the cluster.
        /// </summary>
        /// <value>The name of the cluster.</value>
        public string ClusterName { get; set; }
        
        /// <summary>
        /// Gets or sets the nodes.
        /// </summary>
        /// <value>The nodes.</value>
        public List<string> Nodes { get; set; }
    }
}

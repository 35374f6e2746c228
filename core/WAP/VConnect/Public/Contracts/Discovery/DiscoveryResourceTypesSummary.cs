using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    /// <summary>
    /// Number of discovered resources of each resource type.
    /// </summary>
    public class DiscoveryResourceTypesSummary : Dictionary<ResourceConfigType, int>
    {
    }
}

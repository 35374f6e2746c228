using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceGroups
{
    /// <summary>
    /// A resource group to create (Id 0) or rename.
    /// </summary>
    public class CreateUpdateResourceGroupInput
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string SubscriptionId { get; set; }
    }

    /// <summary>
    /// The identity types and role names a resource group role can be given.
    /// </summary>
    public class CreateResourceGroupRoleOptions
    {
        public List<string> IdentityTypes { get; set; }
        public List<string> RoleNames { get; set; }
    }

    /// <summary>
    /// Totals of a resource group: VMs, their cores and memory, and its service requests.
    /// </summary>
    public class ResourceGroupMetrics
    {
        public int TotalVMResources { get; set; }
        public int TotalCpuCores { get; set; }
        public int TotalMemoryMB { get; set; }
        public int TotalSeviceRequestCount { get; set; }
        public int PendingRequests { get; set; }
        public int DeniedRequests { get; set; }
    }
}

using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class UpdateVMOptions
    {
        /// <summary>
        /// List of available compute instance which fits into available quota of tenant.
        /// </summary>
        public List<ComputeInstanceOut> ComputeInstances { get; set; }

        public List<ResourceGroupInfo> ResourceGroups { get; set; }

        /// <summary>
        /// Both lists start empty, never null, so callers can add to them without checks.
        /// </summary>
        public UpdateVMOptions()
        {
            ComputeInstances = new List<ComputeInstanceOut>();
            ResourceGroups = new List<ResourceGroupInfo>();
        }
    }
}

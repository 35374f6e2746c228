using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class CreateVMOptions
    {
        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        /// <summary>
        /// Always true, whatever ConnectionType holds.
        /// </summary>
        public bool IsVCenter => true;

        public List<VMTemplateDef> TemplateDefs { get; set; }

        /// <summary>
        /// Maximum number CPU cores that can be allocated to VM
        /// </summary>
        public int MaxCpuCores { get; set; }

        /// <summary>
        /// Maximum number Disk size that can be allocated to VM
        /// </summary>
        public int MaxDiskSizeMB { get; set; }

        /// <summary>
        /// Maximum number Memory that can be allocated to VM
        /// </summary>
        public int MaxMemorySizeMB { get; set; }

        /// <summary>
        /// Hide VM Name field for tenants
        /// </summary>
        public bool IsHideVMNameInputFieldForTenants { get; set; }
        
        /// <summary>
        /// Hide Cpu and Memeroy fields for tenants. Their values to run the user API will come from compute instance selected. 
        /// </summary>
        public bool IsHideCpuAndMemoryInputFieldForTenants { get; set; }

        /// <summary>
        /// List of available compute instance which fits into available quota of tenant.
        /// </summary>
        public List<ComputeInstanceOut> ComputeInstances { get; set; }

        public List<string> VCenterConnectionDataStores { get; set; }

    }    
}

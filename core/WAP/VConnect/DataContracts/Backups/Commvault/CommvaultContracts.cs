using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault
{
    /// <summary>
    /// A subclient being rebuilt: its entity and the Hyper-V VMs it holds.
    /// </summary>
    public class SubClientPropertiesInfo
    {
        public CommvaultEntity CommvaultEntity { get; set; }
        public List<HyperVVirtualMachine> ChildList { get; set; }

        public SubClientPropertiesInfo()
        {
            ChildList = new List<HyperVVirtualMachine>();
        }
    }

    /// <summary>
    /// A subclient to create on a Commvault client (named by its command center client name),
    /// with the VMs it gets and the settings it is created with.
    /// </summary>
    public class NewSubClientsInfo
    {
        public string ClientName { get; set; }
        public List<HyperVVirtualMachine> VmInfoList { get; set; }
        public string InstanceId { get; set; }
        public string BackupSubGroupName { get; set; }
        public string StoragePolicyId { get; set; }
        public string PolicyToRun { get; set; }
        public List<string> IncludeTags { get; set; }
        public List<string> ExcludedTags { get; set; }
        public List<string> ExclusionFilters { get; set; }

        public NewSubClientsInfo(string clientName)
        {
            ClientName = clientName;
            VmInfoList = new List<HyperVVirtualMachine>();
        }

        public bool CommandCenterNameEquals(string clientName)
        {
            return string.Equals(ClientName, clientName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// One subclient's backup usage: who owns it, its storage policy and the backed-up size.
    /// </summary>
    public class CommvaultBackupUsageDetails
    {
        public string ClientName { get; set; }
        public string ClientOwners { get; set; }
        public string ApplicationId { get; set; }
        public string InstanceName { get; set; }
        public string SubclientId { get; set; }
        public string SubclientName { get; set; }
        public string StoragePolicyName { get; set; }
        public long TotalBackupSize { get; set; }
    }
}

/*
 * Holds the full view of one platform connection, with its templates, networks, storages and
 * linked backup connections. It also derives Name, Type and Status strings for display.
 * VMCloudBackupConnectionBasicInfo extends the basic connection summary with the VMM stamp taken
 * from a Veeam or Commvault connection input.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class ConnectionDetailedInfo
    {
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }

        public string Name
        {
            get
            {
                // Falls back to "Connection-{id}" only when ConnectionName is null, so id 7 gives
                // "Connection-7". An empty name is returned as it is.
                return ConnectionName?.ToString() ?? String.Format("Connection-{0}", ConnectionId);
            }
        }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public ConnectionScope Scope { get; set; }

        public string ScopeId { get; set; }

        public bool IsAllowManagement { get; set; }

        public bool IsEnabledForProvisioning { get; set; }

        public bool IsEnabledForServiceRequests { get; set; }

        public string Type
        {
            get
            {
                // Uses the enum member name, so a Veeam connection reads "VConnect Veeam
                // Connection".
                return String.Format("{0} {1} {2}", "VConnect", ConnectionType.ToString(), "Connection");
            }
        }

        public string Status
        {
            get
            {
                // Only provisioning decides the status; IsEnabledForServiceRequests has no effect
                // on it.
                if (!IsEnabledForProvisioning)
                    return "Disabled";
                else
                    return "Enabled";
            }
        }

        public List<VMTemplateBasicInfo> VMTemplates { get; set; }
        public List<string> Networks { get; set; }
        public List<string> Storages { get; set; }

        public List<string> BackupConnections { get; set; }

        public List<ResourceTemplateBasicInfo> ResourceTemplates { get; set; }

        public string CreatedByUser { get; set; }

        public bool IsBackupEnabled { get; set; }

        public ConnectionDetailedInfo()
        {
        }
    }

    public class VMCloudBackupConnectionBasicInfo : ConnectionBasicInfo
    {
        public string VmmStampId { get; set; }

        public VMCloudBackupConnectionBasicInfo()
        {
        }

        public VMCloudBackupConnectionBasicInfo(VeeamBackupConnectionIn c) : base(c)
        {
            // Needs VMCloudServerInfo on the input. A null server info throws here, after the base
            // fields have been copied.
            VmmStampId = c.VMCloudServerInfo.VmmStampId;
        }

        public VMCloudBackupConnectionBasicInfo(Commvault.CommvaultConnectionIn c) : base(c)
        {
            VmmStampId = c.VMCloudServerInfo.VmmStampId;
        }
    }
}

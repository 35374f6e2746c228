/*
 * Static helpers for VM backup and restore. GetBackupJobVMList groups runtime VMs into folder
 * buckets and location buckets for a backup job. IsBackupEnabledInAdditionalSettings combines a
 * license feature check with repository settings for each connection type. Two methods read Veeam
 * and Commvault platform connections from the repository and keep those with both Hyper-V and VM
 * cloud backups enabled, either as ids appended to a caller's list or as new ConnectionBasicInfo
 * objects. No state is kept between calls: each method reads what it needs from the repository it
 * is given.
 */
using System.Collections.Generic;
using System.Linq;

using System.Data.Entity;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;

using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    public class BackupJobHelper
    {
        /// <summary>
        /// Folder VMs are added first and the other VMs after them, so every entry with IsFolder
        /// true comes before any entry with IsFolder false.
        /// </summary>
        public static BackupJobVMList GetBackupJobVMList(List<IVMRuntimeData> vms)
        {
            BackupJobVMList list = new BackupJobVMList();

            // Folder VMs are keyed by the path built from their config, so VMs with the same
            // infrastructure path and folder name share one entry; e.g. A and B, both in folder X
            // under path dc/vm, give one entry dc\vm\X with names [A, B].
            var folderVms = vms.Where(p => p.IsFolder).GroupBy(p => GetFolderPath(p.VMConfig)).ToDictionary(k => k.Key, v => v.Select(p => p.Name).ToList());
            if (folderVms != null)
            {
                foreach (var item in folderVms)
                {
                    list.VMList.Add(new VMListInfo()
                    {
                        VMNames = item.Value,
                        LocationName = item.Key,
                        IsFolder = true
                    });
                }
            }

            // Non-folder VMs are grouped by their Location value; a null Location would make
            // ToDictionary throw.
            var otherVms = vms.Where(p => !p.IsFolder).GroupBy(p => p.Location).ToDictionary(k => k.Key, v => v.Select(p => p.Name).ToList());
            if (otherVms != null)
            {
                foreach (var item in otherVms)
                {
                    list.VMList.Add(new VMListInfo()
                    {
                        VMNames = item.Value,
                        LocationName = item.Key,
                        IsFolder = false
                    });
                }
            }

            return list;
        }

        static string GetFolderPath(IVMConfigData p)
        {
            // Turns forward slashes in the VMware infrastructure path into backslashes and joins
            // the folder name to it with a backslash: path dc/vms and folder Web give dc\vms\Web.
            // Both custom property names come from application settings.
            return p.GetCustomProperty(Properties.Settings.Default.InfrastructurePathVMwareProperty).Replace('/', '\\') + "\\" + p.GetCustomProperty(Properties.Settings.Default.InfrastructureFolderNameProperty);
        }

        /// <summary>
        /// Returns true only when the license enables the edition named in settings, additional
        /// settings exist, the global backup switch is not disabled, and the flag for the given
        /// connection type is set.
        /// </summary>
        public static bool IsBackupEnabledInAdditionalSettings(IVConnectRepository context, ConnectionTypeEnum connectionType)
        {
            bool isBackupsEnabled = false;

            IAdditionalConfigSettings additionalSettings = context.GetAdditionalSettings();
            if (VConnectLicenseManager.IsFeatureEnabled(Properties.Settings.Default.VeeamBackupEdition) &&
                additionalSettings != null && !additionalSettings.IsBackupFeatureDisabled)
            {

                // Only VCenter and SpfVmCloud are mapped; any other connection type leaves the
                // result false.
                switch (connectionType)
                {
                    case ConnectionTypeEnum.VCenter:
                        isBackupsEnabled = additionalSettings.IsVMwareBackupsEnabled;
                        break;

                    case ConnectionTypeEnum.SpfVmCloud:
                        isBackupsEnabled = additionalSettings.IsHyperVBackupsEnabled;
                        break;
                }
            }
            return isBackupsEnabled;
        }
        /// <summary>
        /// Appends to backupConnectionIds instead of returning a list, so ids already in the
        /// caller's list are kept, and an id already there can be added again.
        /// </summary>
        public static void GetVMCloudBackupConnections(IVConnectRepository context, List<int> backupConnectionIds, string subscriptionId)
        {
            var subscription = context.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);

            // A quota below 1 stops before any connection is read, except -1, which passes like a
            // positive quota; e.g. 0 returns at once, while -1 and 3 go on.
            if (subscription.TotalBackupJobsQuota < 1 && subscription.TotalBackupJobsQuota != -1)
                return;

            // Only Veeam and Commvault connections are loaded, and ToList runs the query once
            // before the loop.
            var backupConnections = context.PlatformConnections.Where(c =>
                    ((int)c.ConnectionType == (int)ConnectionTypeEnum.Veeam) ||
                    ((int)c.ConnectionType == (int)ConnectionTypeEnum.Commvault)).ToList();

            foreach (var backupConnection in backupConnections)
            {
                // Any connection that is not Veeam is handled as Commvault, which holds because
                // the query above loads only those two types; each is wrapped in its own type to
                // read its two backup flags.
                if (backupConnection.ConnectionType == ConnectionTypeEnum.Veeam)
                {
                    var veeamConnection = new VeeamBackupConnectionIn(backupConnection);
                    AddVMCloudBackupConnectionIds(veeamConnection.IsHyperVBackupsEnabled, veeamConnection.IsVMCloudBackupsEnabled, backupConnectionIds, backupConnection.ConnectionId);
                }
                else
                {
                    var commvaultConnection = new CommvaultConnectionIn(backupConnection);
                    AddVMCloudBackupConnectionIds(commvaultConnection.IsHyperVBackupsEnabled, commvaultConnection.IsVMCloudBackupsEnabled, backupConnectionIds, backupConnection.ConnectionId);
                }
            }
        }

        /// <summary>
        /// Adds connectionId only when both flags are true; e.g. Hyper-V on and VM cloud off adds
        /// nothing.
        /// </summary>
        public static void AddVMCloudBackupConnectionIds(bool isHyperVBackupsEnabled, bool isVMCloudBackupsEnabled,
            List<int> subscriptionBackupConnectionIds, int connectionId)
        {
            if (isHyperVBackupsEnabled && isVMCloudBackupsEnabled)
            {
                subscriptionBackupConnectionIds.Add(connectionId);
            }
        }

        public static void AddVMCloudBackupConnectionId(bool isHyperVBackupsEnabled, bool isVMCloudBackupsEnabled,
           int subscriptionBackupConnectionId, int connectionId)
        {
            if (isHyperVBackupsEnabled && isVMCloudBackupsEnabled)
            {
            }
        }

        /// <summary>
        /// Uses the same connection filter as GetVMCloudBackupConnections but skips the
        /// subscription quota check, returning a new list of ConnectionBasicInfo for the matching
        /// connections.
        /// </summary>
        public static List<ConnectionBasicInfo> GetVMCloudBackupConnectionsInfo(IVConnectRepository context)
        {
            var vmBackupConnectionIds = new List<ConnectionBasicInfo>();

            var backupConnections = context.PlatformConnections.Where(c =>
                    ((int)c.ConnectionType == (int)ConnectionTypeEnum.Veeam) ||
                    ((int)c.ConnectionType == (int)ConnectionTypeEnum.Commvault)).ToList();

            foreach (var backupConnection in backupConnections)
            {
                if (backupConnection.ConnectionType == ConnectionTypeEnum.Veeam)
                {
                    var veeamConnection = new VeeamBackupConnectionIn(backupConnection);
                    if (veeamConnection.IsHyperVBackupsEnabled && veeamConnection.IsVMCloudBackupsEnabled)
                    {
                        vmBackupConnectionIds.Add(new ConnectionBasicInfo(backupConnection));
                    }
                }
                else
                {
                    var commvaultConnection = new CommvaultConnectionIn(backupConnection);
                    if (commvaultConnection.IsHyperVBackupsEnabled && commvaultConnection.IsVMCloudBackupsEnabled)
                    {
                        vmBackupConnectionIds.Add(new ConnectionBasicInfo(backupConnection));
                    }
                }
            }
            return vmBackupConnectionIds;
        }
    }
}

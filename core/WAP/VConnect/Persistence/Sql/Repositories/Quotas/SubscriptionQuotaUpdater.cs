/*
 * Applies a plan's quota settings to a subscription and checks VM changes against its remaining
 * quota. An update sets the basic limits, then the tenant command permissions, then the
 * subscription's connections through SubscriptionConnectionsUpdater. The check methods read
 * current usage from the repository and throw SelbeLixOpError when a non-admin request would go
 * over a limit. Admin callers pass every check.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Quota;
using SelbeLix.WAP.VConnect.DataContracts;
using Microsoft.WindowsAzure.Server.Management;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas
{
    /// <summary>
    /// Shares the repository it is given with the helpers it creates, so their saves also save its
    /// pending changes.
    /// </summary>
    internal class SubscriptionQuotaUpdater
    {
        private readonly IVConnectRepository dbContext;

        public SubscriptionQuotaUpdater(IVConnectRepository dbContext)
        {
            this.dbContext = dbContext;
        }

        public void UpdateQuota(List<QuotaSetting> quotaList, SubscriptionData sub, DateTime currentTime)
        {
            // A null list means there is nothing to apply; the subscription is left as it is.
            if (quotaList == null)
                return;

            var serviceQuotaSettings = quotaList.Select(x => new ServiceQuotaSetting { Key = x.Key, Value = x.Value }).ToList();

            //we need to do the following
            // 1. add or update subscription quota settings
            // 2. add or update subscription permissions
            // 3. add or update subscription connections

            var computeResult = new QuotaUpdateResultBatch
            {
                UpdatedSubscriptionIds = new List<string>(),
                FailedSubscriptionIds = new List<string>()
            };

            // UpdateQuotaSettings records failures in the batch instead of throwing; this method
            // turns a recorded failure into an exception.
            var updatedSub = UpdateQuotaSettings(sub.SubscriptionId, sub, serviceQuotaSettings, computeResult);
            if (computeResult.FailedSubscriptionIds.Count > 0)
                throw new SelbeLixOpError($"Error updating quota for Subscription '{sub.SubscriptionId}'.");
            // The update time moves only when a basic quota value actually changed.
            if (updatedSub)
                sub.QuotaUpdatedTime = currentTime;

            dbContext.SaveChanges();
            var connQuota = serviceQuotaSettings.FirstOrDefault(q => q.Key == "PlatformConnections");
            // With no PlatformConnections setting, or a null value, the connections are not
            // touched.
            if (connQuota == null || connQuota.Value == null)
                return;

            // The setting's value is a JSON array of connection entries; the sync saves its own
            // changes.
            var conns = JsonConvert.DeserializeObject<List<ConnectionDetailedInfo>>(connQuota.Value);

            var updater = new SubscriptionConnectionsUpdater(dbContext);
            updater.UpdateSubscriptionConnections(sub.SubscriptionId, conns);
        }

        //Returns True If any quota is Updated else False
        public bool UpdateQuotaSettings(string subscriptionId, ISubscriptionData existingSub, List<ServiceQuotaSetting> incomingQuotaSettings, QuotaUpdateResultBatch resultBatch, bool isAddOn = false)
        {
            if (existingSub == null)
            {
                EventLogLogger.LogError($"UpdateQuota: Error updating quota for Subscription '{subscriptionId}'. It is not found in VConnect DB.");
                resultBatch.FailedSubscriptionIds.Add(subscriptionId);

                return false;
            }
            bool retVal = false;
            try
            {
                retVal = UpdateBasicQuotas(existingSub, incomingQuotaSettings, isAddOn);

                // The permissions repository receives the raw value of the TenantOperationCommands
                // setting.
                var tocQuota = incomingQuotaSettings.FirstOrDefault(q => q.Key == "TenantOperationCommands");
                if (tocQuota != null)
                {
                    var subPermRepo = new SubscriptionPermissionsRepository(dbContext);
                    subPermRepo.AddOrUpdateSubscriptionPermissions(tocQuota.Value, existingSub.SubscriptionId);
                }
                else if(!isAddOn)
                {
                    // For Add On's it is normal to not have Tenant Operation Commands in Quotas.
                    EventLogLogger.LogWarning("Missing Tenant Operation Commands Quota Setting during Quota Update. Subscription Id: {0}", existingSub.SubscriptionId);
                }

                var connQuota = incomingQuotaSettings.FirstOrDefault(q => q.Key == "PlatformConnections");
                if(connQuota != null && connQuota.Value != null)
                {
                    var conns = JsonConvert.DeserializeObject<List<ConnectionDetailedInfo>>(connQuota.Value);

                    var updater = new SubscriptionConnectionsUpdater(dbContext);
                    // Can throw when a removed connection is still in use; the catch below turns
                    // that into a recorded failure.
                    updater.UpdateSubscriptionConnections(existingSub.SubscriptionId, conns);

                }
                // Reached only when every step before it succeeded.
                resultBatch.UpdatedSubscriptionIds.Add(existingSub.SubscriptionId);
            }
            catch(Exception ex)
            {
                EventLogLogger.LogError("UpdateQuota: Error updating quota: {0}", ex.ToString());
                resultBatch.FailedSubscriptionIds.Add(subscriptionId);
            }
            return retVal;
        }

        //Returns true if quota is updated else False
        private static bool UpdateBasicQuotas(ISubscriptionData existingSub, List<ServiceQuotaSetting> incomingQuotaSettings, bool isAddOn)
        {
            // Each call below names an incoming quota key and then the subscription member it
            // targets. VMExpirySettings is routed to CustomPropertiesString rather than to a
            // member of its own.
            var singleQuotaUpdaterInstance = new SingleQuotaUpdater(existingSub, 
                incomingQuotaSettings, isAddOn, false);

            singleQuotaUpdaterInstance.UpdateSingleQuota("Cores", "CoresQuota");
            singleQuotaUpdaterInstance.UpdateSingleQuota("MemoryMB", "MemoryMBQuota");
            singleQuotaUpdaterInstance.UpdateSingleQuota("TotalVMCount", "TotalVMCountQuota");
            singleQuotaUpdaterInstance.UpdateSingleQuota("StorageGB", "StorageGBQuota");
            singleQuotaUpdaterInstance.UpdateSingleQuota("TotalBackupJobsQuota", "TotalBackupJobsQuota");
            singleQuotaUpdaterInstance.UpdateSingleQuota("RestorePointsPerBackupQuota", "RestorePointsPerBackupQuota");
            singleQuotaUpdaterInstance.UpdateSingleQuota("SnapshotsPerVMQuota", "SnapshotsPerVMQuota");
            singleQuotaUpdaterInstance.UpdateSingleQuota("TotalNetworksQuota", "TotalNetworksQuota");
            singleQuotaUpdaterInstance.UpdateSingleQuota("RootFolderPathForVMFolders", "RootFolderPathForVMFolders");
            singleQuotaUpdaterInstance.UpdateSingleQuota("VMExpirySettings", nameof(SubscriptionData.CustomPropertiesString));

            // The result is the updater's HasChanged after all ten calls.
            return singleQuotaUpdaterInstance.HasChanged;
        }

        /// <summary>
        /// Both compute instance ids must be present in computeInstances. The check counts only the
        /// change: going from 2 cores and 4096 MB to 4 cores and 8192 MB tests +2 cores and +4096
        /// MB against what is left, and a downsize gives negative differences.
        /// </summary>
        public static void CheckCpuAndMemoryQuota(
            IVConnectRepository context,
            bool isAdmin,
            int prevComputeInstanceId, 
            int newComputeInstanceId,
            string subscriptionId, 
            IEnumerable<IComputeInstanceData> computeInstances)
        {
            var oldComputeFromBatch = computeInstances.FirstOrDefault(c => c.Id == prevComputeInstanceId);
            var newComputeFromBatch = computeInstances.FirstOrDefault(c => c.Id == newComputeInstanceId);
            SubscriptionQuotaUsage subQuotaUsages = context.GetSubscriptionQuotaUsage(subscriptionId);

            var cpuCoreDiff = newComputeFromBatch.CPUCores - oldComputeFromBatch.CPUCores;
            var memDiff = newComputeFromBatch.MemoryMB - oldComputeFromBatch.MemoryMB;

            string retMessage;
            // Usage is read even for admins, but only non-admin requests are checked against the
            // limits.
            if (!isAdmin && !subQuotaUsages.IsWithinLimits(cpuCoreDiff, memDiff, 0, 0, out retMessage))
            {
                throw new SelbeLix.WAP.Common.SelbeLixOpError($"Cannot update VM. {retMessage}");
            }
        }

        public void CheckQuota(string subscriptionId, ParameterValues paramValues, string commandName,
            bool isAdmin, int vmConfigId)
        {
            // IsSkipQuotaCheck set to "true", in any letter case, skips the storage check
            // entirely.
            var isSkipQuotaCheck = paramValues.Values.FirstOrDefault(p => p.Name.Equals("IsSkipQuotaCheck", StringComparison.OrdinalIgnoreCase));
            if (isSkipQuotaCheck != null && !string.IsNullOrEmpty(isSkipQuotaCheck.Value) &&
                isSkipQuotaCheck.Value.Equals("true", StringComparison.OrdinalIgnoreCase)) return;

            var quotaNameParam = paramValues.Values.FirstOrDefault(p => p.Name.Equals("StorageQuotaParam", StringComparison.OrdinalIgnoreCase));
            // StorageQuotaParam names the parameter that holds the size. Without it, "DiskSize" is
            // read; for example StorageQuotaParam = "NewSize" makes the check read the NewSize
            // parameter.
            var paramToCheckStorageQuota = quotaNameParam != null ? quotaNameParam.Value : "DiskSize";

            ValidateStorageQuota(subscriptionId, paramValues, commandName,
                isAdmin, vmConfigId, dbContext, paramToCheckStorageQuota);
        }

        private static void ValidateStorageQuota(string subscriptionId, ParameterValues paramValues,
            string commandName, bool isAdmin, int vmConfigId, IVConnectRepository context, string paramToCheckStorageQuota)
        {
            var diskSize = paramValues.Values.FirstOrDefault(p => p.Name.Equals(paramToCheckStorageQuota, StringComparison.OrdinalIgnoreCase));
            #region Added for Expand Disk to avoid wrong Calculations as well as Quota Breach
            int diskCurSize = 0;
            int diskPrevSize = 0;
            // The command name must match "Expand Disk" exactly. For that command the disk's
            // current size is subtracted, so only the growth counts: expanding a 40 GB disk to 60
            // GB checks 20 GB.
            if (commandName == "Expand Disk")
            {
                var diskName = paramValues.Values.FirstOrDefault(p => p.Name.Equals("DiskName", StringComparison.OrdinalIgnoreCase));
                // DiskName is required for Expand Disk, and it is checked even when no size
                // parameter is given.
                if (diskName == null)
                    throw new SelbeLix.WAP.Common.SelbeLixOpError("No Value for the Disk Name Parameter");

                diskPrevSize = GetDiskPrevSize(vmConfigId, context, diskName.Value);
            }
            #endregion
            // A missing or non-integer size skips the check. For other commands the previous size
            // stays 0, so the full size is checked.
            if (diskSize != null && int.TryParse(diskSize.Value, out diskCurSize))
            {
                SubscriptionQuotaUsage subQuotaUsages = context.GetSubscriptionQuotaUsage(subscriptionId);
                string retMessage;
                var storageDiff = diskCurSize - diskPrevSize;
                if (!isAdmin && !subQuotaUsages.IsWithinLimits(0, 0, 0, storageDiff, out retMessage))
                {
                    throw new SelbeLix.WAP.Common.SelbeLixOpError($"Cannot update VM. {retMessage}");
                }
            }
        }

        public static int GetDiskPrevSize(int vmConfigId, IVConnectRepository context, string diskName)
        {
            // Reads the VM's runtime devices with an empty string as the first argument and the
            // config id as the second.
            var runTimeDevices = context.GetVMRuntimeDevices(string.Empty, vmConfigId);
            if (runTimeDevices.Count == 0)
                throw new SelbeLix.WAP.Common.SelbeLixOpError("No Disks are present for the selected Virtual Machine");
            // Only devices of type VirtualDisk are considered, and their names are compared
            // without regard to letter case.
            foreach (var device in runTimeDevices.Where(d => d.Type == "VirtualDisk"))
            {
                if (device.Name.Equals(diskName, StringComparison.OrdinalIgnoreCase))
                    return device.Information["Size (GB)"].TryParseInt();
            }
            // Reached when the VM has devices but no virtual disk with the given name.
            throw new SelbeLix.WAP.Common.SelbeLixOpError($"Cannot find the Disk with name {diskName} for the Virtual Machine");
        }

        /// <summary>
        /// Only adds links for quota ids the subscription does not have yet; existing links not in
        /// quotaIds are kept, and nothing is removed.
        /// </summary>
        public void UpdateSubscriptionQuotas(string subscriptionId, int[] quotaIds)
        {
            var currentQuotas = dbContext.SubscriptionQuotas.Where(s => s.SubscriptionId == subscriptionId).ToList();
            foreach (var quotaId in quotaIds)
            {
                if (!currentQuotas.Any(q => q.QuotaId == quotaId))
                {
                    var current = new SubscriptionQuotas
                                      {
                                          QuotaId = quotaId,
                                          SubscriptionId = subscriptionId
                                      };
                    dbContext.SubscriptionQuotas.Add(current);
                }
            }
            dbContext.SaveChanges();
        }
    }
}

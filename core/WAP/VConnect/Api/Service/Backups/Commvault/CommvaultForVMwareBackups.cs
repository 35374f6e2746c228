/*
 * Replaces the VM content of a VMware backup schedule's subclient in Commvault with the VMs chosen
 * in an update request, and then saves the schedule. The selected VMs are resolved into a VMList
 * through CreateCommvaultBackupJob.AddVMWareVMs. Each of their names becomes a child in a single
 * OVERWRITE request. The schedule is passed to UpdateVMwareSchedule only after Commvault accepts
 * that request.
 */
using SelbeLix.WAP.VConnect.Api.Service.LongRunning;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault
{
    class CommvaultForVMwareBackups
    {
        /// <summary>
        /// Updates a VMware backup schedule by making the selected VMs the content of the first
        /// subclient of the schedule and then saving it. Only subClientIds[0] is read and updated. The call
        /// throws if the schedule has no subclients.
        /// </summary>
        public void UpdateScheduleForCommvault(IVConnectRepositoryFactory repositoryFactory, IConnectionData connectionData, string subscriptionId, int maxRVToolsAgeAllowedMillis, ConnectionTypeEnum connectionType, UpdateBackupScheduleIn updateSchedule, string callingProvider, IVConnectRepository vConnectRepository)
        {
            // Resolves the requested VMs from repository data, using maxRVToolsAgeAllowedMillis
            // and connectionType; each VMList entry supplies a group of VM names.
            BackupJobVMList backupJobVmList = CreateCommvaultBackupJob.AddVMWareVMs(
            vConnectRepository, subscriptionId, maxRVToolsAgeAllowedMillis, connectionType,
            updateSchedule.VirtualMachines);

            CommvaultUpdateScheduleHelper updateScheduleHelper = new CommvaultUpdateScheduleHelper(repositoryFactory, updateSchedule, connectionData, vConnectRepository, subscriptionId);
            UpdateBackupScheduleHelper updateBackupScheduleHelper = new UpdateBackupScheduleHelper();
            var commvaultClient = CommvaultHelpers.GetCommvaultClient(connectionData);
            var subClientIds = CommvaultHelpers.GetSubClientIds(commvaultClient, updateSchedule.Id);
            // The association fields of the request below are copied from this entity, so the
            // update targets the same client, instance and backup set.
            var comEntity = Task.Run(async () => await commvaultClient.GetSubClientAsync(subClientIds[0])).Result.SubClientProperties[0].SubClientEntity;
            var childList = new List<SubChildren>();
            // Every name in every group becomes one child, so a VM that is listed in two groups
            // appears twice.
            foreach (var vmListInfo in backupJobVmList.VMList)
            {
                foreach (var vmName in vmListInfo.VMNames)
                {
                    var children = new SubChildren
                    {
                        SubDisplayName = vmName,
                        Id = vmName,
                        SubEqualsOrNotEquals = @"is",
                        SubType = @"SUBCLIENT"
                    };
                    childList.Add(children);
                }
            }
            var updateSubClientArgs = new CommvaultUpdateSubClientPropertiesXmlReq
            {
                SubAssociation = new SubAssociation
                {
                    SubEntity = new SubEntity
                    {
                        SubAppName = comEntity.AppName,
                        SubInstanceName = comEntity.InstanceName,
                        SubBackupsetName = comEntity.BackupsetName,
                        ClientName = comEntity.ClientName,
                        SubClientName = comEntity.SubClientName,
                    }
                },
                SubSubClientProperties = new SubSubClientProperties
                {
                    SubVmContentOperationType = @"OVERWRITE",
                    SubVmContent = new SubVmContent
                    {
                        SubChildren = childList
                    }
                }
            };
            // Blocks until Commvault answers; only the first response entry is checked for an
            // error.
            var updateSubClientResponse = commvaultClient.UpdateSubClientAsync(updateSubClientArgs, subClientIds[0]).Result;
            if (updateSubClientResponse.Response[0].ErrorCode != 0)
            {
                // Throwing here skips the schedule save below, so a rejected Commvault update
                // leaves the stored schedule unchanged.
                throw new Exception(@"Error in update Sub Client");
            }

            updateBackupScheduleHelper.SubClientIds.AddRange(subClientIds);
            // Set to true whatever the number of subclients, while the Hyper-V path sets it only
            // when there is exactly one subclient.
            updateBackupScheduleHelper.IsDeleteSchedule = true;
            updateScheduleHelper.UpdateVMwareSchedule(subscriptionId, callingProvider, vConnectRepository, updateBackupScheduleHelper);
        }
    }
}

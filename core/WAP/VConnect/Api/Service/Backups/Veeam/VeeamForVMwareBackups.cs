/*
 * Brings a Veeam backup job's VMware machine membership in line with the caller's selection, then
 * saves the schedule. It loads the host, data center and cluster for the connection, and reads the
 * job's current object IDs with a script. GetSelectedVMs maps the selected IDs to VM runtime rows.
 * IDs are compared as the string form of VMConfigDataId: new ones are added, missing ones removed,
 * and any failed script throws. The schedule is updated last, on the same repository.
 */
namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam
{
    using SelbeLix.WAP.VConnect.Api.Backups.Objects;
    using SelbeLix.WAP.VConnect.Api.Service.LongRunning;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using System;
    using System.Data.Entity;
    using System.Linq;

    using Api.Backups.ScriptCommands;
    using SelbeLix.WAP.VConnect.Api.Data;
    using WAP.Common.PowerShell;

    public class VeeamForVMwareBackups
    {
        public void UpdateScheduleForVeeam(IVConnectRepository context, string subscriptionId, int connectionId, Public.Contracts.ConnectionTypeEnum connectionType, ApiClient.DataContracts.Backups.UpdateBackupScheduleIn input, IConnectionData backupSession, string userName)
        {
            // Host server, data center and cluster are used only by the add script.
            var vmWareHostDetail = VmwareConnectionHelper.GetVMwareHostConnectionDetails(context, subscriptionId, connectionId, connectionType);
            var hostServerName = vmWareHostDetail.HostServerName;
            var dataCenter = vmWareHostDetail.DataCenter;
            var cluster = vmWareHostDetail.Cluster;
            var machineIdList = input.FullName;
            var jobId = input.Id;
            var scriptBackupJobObject = new GetBackupJobObjects(machineIdList, jobId);
            var veeamScriptInfo = ServerInfoFactory.GetInstance(context).GetVeeamServerInfo(input.BackupConnectionId);
            var scriptAllList = new WAP.Common.ScriptExecutionTask<Api.Backups.Results.BackupJobObjectResult>(scriptBackupJobObject, veeamScriptInfo);
            var queueAllTask = scriptAllList.QueueAndWaitForCompletion();
            if (!queueAllTask.IsSuccess)
            {
                throw new Exception(ResourceStrings.VeeamBackupScheduleNoMachineNames + queueAllTask.Message);
            }

            var existingVMIDList = scriptAllList.GetResult(queueAllTask).Details.Where(x => x.ObjectId != null).Select(q => q.ObjectId).ToList(); //reading existing VMIDs from backups
            // GetSelectedVMs throws when input.VirtualMachines is null or matches nothing in the
            // subscription, so an empty selection never reaches the removal step. Inputs "12" and
            // "15" become VMConfigDataIds 12 and 15, then "12" and "15" again for the diff.
            var selectedVMIDList = VeeamHelpers.GetSelectedVMs(context, subscriptionId, input.VirtualMachines).Select(x => x.VMId).ToList(); //get selected vmids

            //vms to be add in backup
            var vmidListToAdd = selectedVMIDList.Except(existingVMIDList).ToList();

            //vms which are deselected for backup
            var vmidListToRemove = existingVMIDList.Except(selectedVMIDList).ToList();

            // One query loads the subscription's runtime rows with their config, and both the add
            // and remove filters reuse it, matching on VMConfigDataId.ToString().
            var vmList = context.VMRuntimeDatas.Include(i => i.VMConfig).Where(p => p.VMConfig.SubscriptionId == subscriptionId).ToList();

            //Add new vm in backup

            if (vmidListToAdd.Count > 0)
            {
                // Rows are cast to IVMRuntimeData so BackupJobHelper can build the job's VM list.
                var vmRuntimeList = BackupJobHelper.GetBackupJobVMList(vmList.Where(s => vmidListToAdd.Contains(s.VMConfigDataId.ToString())).Select(x => (Public.Contracts.Provider.IVMRuntimeData)x).ToList());
                var scriptAddBackupJobObject = new AddBackupJobObjectVMWare(machineIdList, vmRuntimeList, hostServerName, dataCenter, cluster);
                var scriptAdd = new WAP.Common.ScriptExecutionTask<WAP.Common.ScriptResult>(scriptAddBackupJobObject, veeamScriptInfo);
                var queueAddTask = scriptAdd.QueueAndWaitForCompletion();

                if (!queueAddTask.IsSuccess)
                {
                    throw new Exception(ResourceStrings.VeeamAddBackupJobObjectError + queueAddTask.Message);
                }
            }

            //for remove from backup vmware
            if (vmidListToRemove.Count > 0)
            {
                // Only existing IDs that still have a runtime row in this subscription are sent to
                // the remove script.
                var vmList2 = vmList.Where(s => vmidListToRemove.Contains(s.VMConfigDataId.ToString())).Select(x => (Public.Contracts.Provider.IVMRuntimeData)x).ToList();
                var scriptRemoveBackupJobObject = new RemoveBackupJobObjectVMWare(machineIdList, vmList2);
                var scriptRemove = new WAP.Common.ScriptExecutionTask<WAP.Common.ScriptResult>(scriptRemoveBackupJobObject, veeamScriptInfo);
                var queueRemoveTask = scriptRemove.QueueAndWaitForCompletion();

                if (!queueRemoveTask.IsSuccess)
                {
                    throw new Exception(ResourceStrings.VeeamRemoveBackupJobObjectError + queueRemoveTask.Message);
                }
            }

            // Reached only when every queued script succeeded.
            VeeamUpdateScheduleHelper.VeeamUpdateSchedule(context, input, backupSession, subscriptionId, userName);
        }
    }
}

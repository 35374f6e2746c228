/*
 * Brings a Veeam backup job's set of Hyper-V virtual machines in line with the caller's selection,
 * then saves the new schedule. A script reads the job's current objects, and their object IDs are
 * diffed against input.VirtualMachines. One script adds the newly selected machines and another
 * removes the deselected ones, and the first failed script throws. The schedule is written only
 * after the membership scripts have succeeded, using a repository created from the factory.
 */
namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam
{
    using SelbeLix.WAP.VConnect.Api.Backups.Objects;
    using SelbeLix.WAP.VConnect.Api.Service.LongRunning;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
    using System;
    using System.Linq;

    using Api.Backups.ScriptCommands;
    using WAP.Common.PowerShell;

    internal class VeeamForHyperVBackups
    {
        public void UpdateScheduleForVeeam(IVConnectRepositoryFactory context, string subscriptionId, ApiClient.DataContracts.Backups.UpdateBackupScheduleIn input, SpfVmCloudConnection backupConnection, Public.Contracts.Provider.IConnectionData backupSession, string enterpiseUserName)
        {
            var machineIdList = input.FullName;
            var jobId = input.Id;
            var scriptBackupJobObject = new GetBackupJobObjects(machineIdList, jobId);
            // Resolved once from input.BackupConnectionId and reused by the read, add and remove
            // scripts, so all three run against the same Veeam server.
            var veeamScriptInfo = ServerInfoFactory.GetInstance(context).GetVeeamServerInfo(input.BackupConnectionId);
            var script = new WAP.Common.ScriptExecutionTask<Api.Backups.Results.BackupJobObjectResult>(scriptBackupJobObject, veeamScriptInfo);
            // Blocks until the script finishes, and a failure here stops the method before the job
            // or schedule is touched.
            var queueTask = script.QueueAndWaitForCompletion();
            if (!queueTask.IsSuccess)
            {
                throw new Exception(ResourceStrings.VeeamBackupScheduleNoMachineNames + queueTask.Message);
            }

            var existingBackupJobObjects = script.GetResult(queueTask).Details;
            // Objects without an ObjectId are skipped, so they never land in the remove list.
            var existingVMIDList = existingBackupJobObjects.Where(x => x.ObjectId != null).Select(t => t.ObjectId).ToList(); //reading existing VMIDs from backups
            // Except yields distinct set differences: for example, selected {A,B} and existing
            // {B,C} give add {A} and remove {C}, while B is left alone.
            var selectedVMIDList = input.VirtualMachines;
            
            //vms to be add in backup
            var vmIDListToAdd = selectedVMIDList.Except(existingVMIDList).ToList();

            //vms which are deselected for backup
            var vmIDListToRemove = existingVMIDList.Except(selectedVMIDList).ToList();

            var VmIdList = new HyperVVirtualMachinesService(false);
            // The subscription's VMs, fetched through backupConnection, filter what can be added
            // and describe what is removed.
            var allVM = VmIdList.GetVMsForSubscription(subscriptionId, backupConnection);
            //Add new vm in backup
            if (vmIDListToAdd.Count > 0)
            {
                // Only selected IDs that match a VM in the subscription are passed on, and IDs
                // with no match in allVM are not added.
                var vmUidToAdd = allVM.Where(VM => vmIDListToAdd.Contains(VM.Id))
                               .Select(x => x.Id)
                               .ToList();
                var scriptAddBackupJobObject = new AddBackupJobObjectHyperV(machineIdList, vmUidToAdd, backupConnection);
                var scriptAdd = new WAP.Common.ScriptExecutionTask<WAP.Common.ScriptResult>(scriptAddBackupJobObject, veeamScriptInfo);
                var queueAddTask = scriptAdd.QueueAndWaitForCompletion();
                if (!queueAddTask.IsSuccess)
                {
                    throw new Exception(ResourceStrings.VeeamAddBackupJobObjectError + queueAddTask.Message);
                }
            }

            //for remove from backup hyperv
            if (vmIDListToRemove.Count > 0)
            {
                // The removal list starts with subscription VMs whose IDs were deselected.
                var vmListToRemove = allVM.Where(VM => VM.Id != null)
                               .Where(VM => vmIDListToRemove.Contains(VM.Id)).ToList();
                foreach (string vmId in vmIDListToRemove)
                {
                    if (allVM.Where(VM => vmId.Equals(VM.Id)).FirstOrDefault() == null)
                    {
                        var existingBackupJobObject = existingBackupJobObjects.Where(job => vmId.Equals(job.ObjectId)).FirstOrDefault();
                        vmListToRemove.Add(new HyperVVirtualMachine() { Id = vmId, Name = existingBackupJobObject.Name, Path = existingBackupJobObject.Location });
                    }
                }

                var scriptRemoveBackupJobObject = new RemoveBackupJobObjectHyperV(machineIdList, vmListToRemove);
                var scriptRemove = new WAP.Common.ScriptExecutionTask<WAP.Common.ScriptResult>(scriptRemoveBackupJobObject, veeamScriptInfo);
                var queueRemoveTask = scriptRemove.QueueAndWaitForCompletion();

                if (!queueRemoveTask.IsSuccess)
                {
                    throw new Exception(ResourceStrings.VeeamRemoveBackupJobObjectError + queueRemoveTask.Message);
                }
            }

            //update schedule for veeam
            using (var dbContext = context.Create())
            {
                // Reached only when every queued script succeeded.
                VeeamUpdateScheduleHelper.VeeamUpdateSchedule(dbContext, input, backupSession, subscriptionId, enterpiseUserName);
            }
        }
    }
}

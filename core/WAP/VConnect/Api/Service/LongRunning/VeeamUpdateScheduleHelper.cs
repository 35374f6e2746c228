/*
 * Applies a schedule update on a Veeam server through PowerShell script tasks, then refreshes the
 * stored resource config from the job the server reports. The update script runs first, and its
 * job detail is mapped into a BackupScheduleOut. A second script then lists that job's objects,
 * and these are turned into the schedule's virtual machine list before the resource config is
 * updated.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.Backups.Results;
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Service;


namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{
    public class VeeamUpdateScheduleHelper
    {
        public VeeamUpdateScheduleHelper()
        {

        }

        /// <summary>
        /// Throws SelbeLixOpError if either script fails. The steps are not rolled back, so a
        /// failure in the object query leaves the Veeam job already changed.
        /// </summary>
        public static void VeeamUpdateSchedule(IVConnectRepository context,UpdateBackupScheduleIn input, IConnectionData backupConnection, string subscriptionId, string userName)
        {
            var updateScript = BackupScheduleUpdater.CreateCommand(input.FullName, input.Id, input);           

            var scriptHostInfo = VeeamHelpers.GetVeeamServerInfo(context, input.BackupConnectionId);
            ScriptExecutionTask<BackupJobDetailResult> setBackupJobTask = new ScriptExecutionTask<BackupJobDetailResult>(updateScript, scriptHostInfo);
            // Blocks until the script host finishes running the update.
            var setBackupJobResult = setBackupJobTask.QueueAndWaitForCompletion();

            if (!setBackupJobResult.IsSuccess)
            {
                throw new SelbeLixOpError("Update Schedule Failed: " + setBackupJobResult.Message);
            }
            BackupJobDetail updatedBackupJob = setBackupJobTask.GetResult(setBackupJobResult).Details;

            var domainModeMapper = new BackupJobDetailsMapper();        

            BackupScheduleOut updatedJobDetails = domainModeMapper.MapOne(updatedBackupJob, subscriptionId);

            // The objects are looked up by the full name the server returned after the update, not
            // by the name in the input.
            string jobName = updatedJobDetails.FullName;            
            ScriptExecutionTask<BackupJobObjectResult> backupJobObjectQuery = new ScriptExecutionTask<BackupJobObjectResult>(new GetBackupJobObjects(jobName), scriptHostInfo);
            var backupJobObjectQueryResult = backupJobObjectQuery.QueueAndWaitForCompletion();

            if (backupJobObjectQueryResult.IsSuccess == false)
            {
                throw new SelbeLixOpError("Get Backup Job Objects failed: " + backupJobObjectQueryResult.Message);
            }
            List<BackupJobObject> jobObjects = backupJobObjectQuery.GetResult(backupJobObjectQueryResult).Details;

            updatedJobDetails.Details.VirtualMachines = VeeamBackupSchedulesService.GetBackupVMs(context,updatedJobDetails.VMPlatform, subscriptionId, jobObjects);
            
            var service = new ResourceConfigsService(false);
            // A ResourceConfigId of 0 skips the resource-config update entirely, while the Veeam
            // job itself has already been changed.
            if (input.ResourceConfigId != 0)
            {
                var resourceConfig = service.GetResourceConfig(input.ResourceConfigId, context);
                VeeamBackupSchedulesService.UpdateResourceConfigBackupScheduleDetails(resourceConfig, updatedJobDetails, context);
            }
        }
    }
}

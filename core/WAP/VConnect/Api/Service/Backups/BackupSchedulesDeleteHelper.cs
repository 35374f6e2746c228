/*
 * Deletes a backup schedule on its backup platform and records the outcome in a call log entry.
 * DeleteSchedule first resolves VM names from the schedule's stored resource ids and opens the log
 * through AddCallLogData. It then branches on the platform connection type. For Commvault, it
 * deletes subclients that have no backup jobs and then removes the schedule or the schedule
 * policy. For Veeam, it runs a RemoveBackupJob script and waits for it to finish. Each failure
 * path updates the call log with an error flag and throws SelbeLixOpError; success updates it with
 * false.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Backups;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups
{
    class BackupSchedulesDeleteHelper
    {
        /// <summary>
        /// jobId and correlationId are used only for the call log, while backupschedule.JobId is
        /// used both to find the stored schedule and to look up Commvault subclients. Failures
        /// throw, so the returned result always has IsSuccess set to true.
        /// </summary>
        public static async Task<OperationResultOut> DeleteSchedule(IVConnectRepositoryFactory repositoryFactory, string jobId, BackupScheduleIn backupschedule, string correlationId)
        {

            using (var vconnectRepository = repositoryFactory.Create())
            {
                List<string> errors = new List<string>();
                var vmNameList = new List<string>();
                BackupScheduleData data = vconnectRepository.BackupSchedules.FirstOrDefault(x => (x.ScheduleId).Equals(backupschedule.JobId));
                if (data != null && !string.IsNullOrEmpty(data.Resources))
                {
                    // Resources holds a JSON array of VMConfigData ids; for example, "[12,15]"
                    // gives two lookups, and ids with no matching row add no name.
                    var vmConfigIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(data.Resources);
                    foreach (var vmConfigId in vmConfigIds)
                    {
                        VMConfigData vmConfigData = vconnectRepository.VMConfigDatas.FirstOrDefault(x => x.Id == vmConfigId);
                        if (vmConfigData != null)
                            vmNameList.Add(vmConfigData.VMName);
                    }
                    // errors is filled here and passed to every later UpdateCallLogData call; when
                    // no schedule row or resources exist, it stays the empty list created above.
                    CreateBackupJobBase.AddCallLogData(vconnectRepository, jobId, correlationId, "BackupSchedulesDeleteHelper.DeleteSchedule", vmNameList, out errors);
                }

                IConnectionData backupPlatform = vconnectRepository.GetPlatformConnection(backupschedule.BackupConnectionId);
                string subClientsStr = string.Empty;
                bool LastSubClient = false;
                List<string> subClientFailed = new List<string>();
                bool isAnySubClientFailed = false;

                // A connection type that matches neither case deletes nothing on a platform, but
                // execution still reaches the resource config update and returns success.
                switch (((SelbeLix.WAP.VConnect.Public.Contracts.Provider.IConnection)backupPlatform).ConnectionType)
                {
                    case (T001ProviderConstants.COMMVAULT_CONN_TYPE):
                        {
                            //commvault
                            CommvaultClient commvaultClient = CommvaultHelpers.GetCommvaultClient(backupPlatform);
                            List<string> subClintIds = CommvaultHelpers.GetSubClientIds(commvaultClient, backupschedule.JobId);
                            foreach (string id in subClintIds)
                            {
                                string subclientId = id;
                                // GetBackupStatus returns a job count, so only subclients with
                                // zero counted jobs are deleted; any others are skipped without
                                // error.
                                int subClientStatus = await GetBackupStatus(commvaultClient, subclientId);
                                if (subClientStatus == 0)
                                {
                                    CommvaultDeleteSubClientResponse deleteSubClientResponse = await commvaultClient.DeleteSubClientAsync(subclientId);
                                    // Only the first element of the delete response is inspected.
                                    SelbeLix.WAP.VConnect.DataContracts.Backups.CommvaultResponse response = deleteSubClientResponse.Response[0];
                                    if (response.ErrorCode != 0)
                                    {
                                        // Errors accumulate with a trailing separator, for example
                                        // "errA, errB, ".
                                        subClientsStr = string.Format("{0}{1}, ", subClientsStr, response.ErrorMessage);
                                        subClientFailed.Add(subclientId);
                                        isAnySubClientFailed = true;
                                        continue;
                                    }
                                }
                                subclientId = null;
                            }
                            string subClientsFailedStr = string.Join(", ", subClientFailed);
                            // Every subclient is attempted before this throw, so one failure does
                            // not stop deletion of the rest. In the message, placeholder {0} holds
                            // the failed ids, {1} the job name, and {2} the collected error
                            // messages.
                            if (isAnySubClientFailed)
                            {
                                CreateBackupJobBase.UpdateCallLogData(vconnectRepository, errors, true, subClientsStr);
                                throw new SelbeLixOpError(string.Format("Subclients {0} creation faild due to Error[{2}] for Schedule[{1}]", subClientsFailedStr, backupschedule.JobName, subClientsStr));
                            }
                            string sechduleName = CommvaultHelpers.GetBackupScheduleName(backupschedule.JobName);
                            // Exactly one subclient id selects schedule policy deletion; zero or
                            // two or more ids select plain schedule deletion.
                            if (subClintIds.Count == 1)
                                LastSubClient = true;
                            CommvaultDeleteScheduleResponse deleteScheduleResponse;
                            try
                            {
                                deleteScheduleResponse = DeleteBackupSchedule(commvaultClient, sechduleName, LastSubClient);
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged first, then rethrown with its original
                                // stack.
                                CreateBackupJobBase.UpdateCallLogData(vconnectRepository, errors, true, ex.Message);
                                throw;
                            }

                            // DeleteBackupSchedule already throws on a non-zero ErrorCode, and the
                            // catch above records that failure in the call log, so this check is
                            // reached only with ErrorCode 0.
                            if (deleteScheduleResponse.ErrorCode != 0)
                            {
                                CreateBackupJobBase.UpdateCallLogData(vconnectRepository, errors, true, deleteScheduleResponse.ErrorMessage);
                                throw new SelbeLixOpError(String.Format("Could not delete schedule. Error:[{0}]", deleteScheduleResponse.ErrorMessage));
                            }
                            // The false flag records success; this is reached only when no
                            // subclient failed and the schedule deletion returned ErrorCode 0.
                            CreateBackupJobBase.UpdateCallLogData(vconnectRepository, errors, false);
                            break;
                        }
                    case (T001ProviderConstants.VEEAM_BACKUP_CONN_TYPE):
                        {
                            RemoveBackupJob command = new RemoveBackupJob(backupschedule.JobName, backupschedule.JobId);
                            var serverInfo = VeeamHelpers.GetVeeamServerInfo(repositoryFactory, backupschedule.BackupConnectionId);
                            var executionTask = new ScriptExecutionTask<ScriptResult>(command, serverInfo);
                            // Blocks until the queued script finishes, then the result's success
                            // flag decides between logging an error and logging success.
                            ExecutionTaskResult result = executionTask.QueueAndWaitForCompletion();
                            if (!result.IsSuccess)
                            {
                                CreateBackupJobBase.UpdateCallLogData(vconnectRepository, errors, true, result.Message);
                                throw new SelbeLixOpError(T001ProviderConstants.ERROR_PREFIX + result.Message);
                            }
                            CreateBackupJobBase.UpdateCallLogData(vconnectRepository, errors, false);
                            break;
                        }
                }
                // Zero means no resource config is linked to the schedule.
                if (backupschedule.ResourceConfigId != 0)
                {
                    ResourceConfigsService rcService = new ResourceConfigsService(false);
                    var operation = rcService.GetResourceConfig(backupschedule.ResourceConfigId, vconnectRepository);
                    // Reached only when the platform deletion did not throw, so the config is
                    // marked removed and deleted after the backup side is gone.
                    rcService.UpdateResourceConfigOpStatus(operation, ResourceConfigOperationStatus.Remove, ResourceConfigState.Deleted, vconnectRepository);
                }
                return new OperationResultOut { IsSuccess = true };
            }
        }

        /// <summary>
        /// Counts backup jobs for a subclient, using only the first entry of SubClientProperties to
        /// get the client and subclient ids. A job is counted when its SubClient is null or has a
        /// non-null BackupsetName; a job with a SubClient but a null BackupsetName is not counted.
        /// A null Jobs list gives 0.
        /// </summary>
        private static async Task<int> GetBackupStatus(CommvaultClient commvaultClient, string subclientId)
        {
            CommvaultGetSubClientResponse Response = await commvaultClient.GetSubClientAsync(subclientId);
            CommvaultEntity entity = Response.SubClientProperties[0].SubClientEntity;
            CommvaultListBackupJobResponse backupJobsResponse = await commvaultClient.GetBackupJobsForSubClientAsync(entity.ClientId.ToString(), entity.SubClientId.ToString());
            return backupJobsResponse.Jobs == null ? 0 : backupJobsResponse.Jobs.Where(job => job.JobSummary.SubClient == null || job.JobSummary.SubClient.BackupsetName != null).Select(job => job).ToList().Count;
        }

        /// <summary>
        /// Each call runs on the thread pool and blocks on Result, so a failure inside the async
        /// call surfaces wrapped in an AggregateException. A non-zero ErrorCode throws with the
        /// response object appended to the error prefix.
        /// </summary>
        public static CommvaultDeleteScheduleResponse DeleteBackupSchedule(CommvaultClient commvaultClient, string scheduleName, bool isLastSubClient)
        {
            CommvaultDeleteScheduleResponse response = null;
            if (isLastSubClient)
            {
                response = Task.Run(async () => await commvaultClient.DeleteSchedulePolicyAsync(scheduleName)).Result;
            }
            else
            {
                response = Task.Run(async () => await commvaultClient.DeleteScheduleAsync(scheduleName)).Result;
            }

            if (response.ErrorCode != 0)
            {
                throw new SelbeLixOpError(T001ProviderConstants.ERROR_PREFIX + response);
            }
            return response;
        }
    }
}

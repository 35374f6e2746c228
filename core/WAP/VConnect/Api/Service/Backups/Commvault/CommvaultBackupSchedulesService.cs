/*
 * Looks up Commvault schedules for a named resource and turns them into generic backup schedule
 * records, and switches backup activity on or off for every sub-client of a job.
 * GetCommvaultBackupSchedules fetches all schedules once, then for each task checks its
 * associations, fetches sub-client details for each match and fills one output record per task. It
 * delegates VM listing to GetBackupVirtualMachines and frequency naming to GetGenericFreqType.
 * EnableDisableCommvaultBackupSchedule reads and updates each sub-client in turn, gathers errors,
 * and writes the outcome to the call log before returning or throwing. Several asynchronous client
 * calls are blocked on with Task.Run(...).Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using Pattern = SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses.SchedulePattern;
using Task = System.Threading.Tasks.Task;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault
{
    class CommvaultBackupSchedulesService
    {
        /// <summary>
        /// Returns one record per task in which at least one association matches resourceName and
        /// the task has sub-tasks; tasks with no associations or no sub-tasks yield nothing, and an
        /// empty list comes back when nothing matches.
        /// </summary>
        public List<BackupScheduleOut> GetCommvaultBackupSchedules(string resourceName, IConnectionData connection, IVConnectRepository targetRepository)
        {
            BackupScheduleOut backupSchedule;
            var commvaultClient = CommvaultHelpers.GetCommvaultClient(connection);

            // Result blocks the calling thread until all schedules arrive; a failed call surfaces
            // as an AggregateException.
            CommvaultGetSchedulesResponse allSchedules = Task.Run(() => commvaultClient.GetSchedulesAsync()).Result;

            bool isResourceIdFound;
            var backupScheduleList = new List<BackupScheduleOut>();
            DateTime? scheduleTime = null;

            foreach (TaskDetail taskDetail in allSchedules.TaskDetail)
            {
                // Reset per task so a match in one task never causes a record for the next.
                isResourceIdFound = false;
                backupSchedule = new BackupScheduleOut();

                if (taskDetail.Associations == null)
                    continue;

                foreach (Association association in taskDetail.Associations)
                {
                    // Contains is an ordinal substring test, so resourceName "web" also matches a
                    // backup set named "web01".
                    if (string.IsNullOrEmpty(association.BackupsetName) || !association.BackupsetName.Contains(resourceName))
                        continue;

                    var subClientDetails = Task.Run(() => commvaultClient.GetSubClientAsync(association.SubclientId.ToString())).Result;

                    if (subClientDetails.SubClientProperties == null)
                        continue;

                    // Only the first sub-client property is examined, both for the name check and
                    // for all mapped values.
                    var subClientProperty = subClientDetails.SubClientProperties[0];

                    if (!subClientProperty.SubClientEntity.SubClientName.Contains(resourceName))
                        continue;

                    //Get vms
                    var vmGuidList = subClientProperty.Content.Children;

                    var backupJobDetailsMapper = new BackupJobDetailsMapper();

                    // Once a match with sub-tasks has set the flag, later matching associations of
                    // the same task reuse this record instead of remapping it, so their VMs pile
                    // up on it and the fields below are overwritten by the last match.
                    if (!isResourceIdFound)
                        backupSchedule = backupJobDetailsMapper.MapOneCommvault(commvaultClient, subClientProperty, resourceName);

                    backupSchedule.Id = taskDetail.Task.TaskId.ToString();
                    backupSchedule.BackupConnectionId = connection.ConnectionId;
                    backupSchedule.BackupConnectionType = ConnectionTypeEnum.Commvault;
                    // The next run time comes from the sub-client's properties, not from the
                    // task's schedule pattern.
                    backupSchedule.NextRunTime = CommvaultHelpers.ConvertUnixTimeToUTCTime(subClientProperty.CommonProperties.NextBackupTime);

                    var virtualMachineName = subClientProperty.SubClientEntity.InstanceName;
                    // Throws for an instance name other than VMware or Hyper-V, which aborts the
                    // whole lookup rather than skipping the association.
                    backupSchedule.Details.VirtualMachines.AddRange(GetBackupVirtualMachines(targetRepository, virtualMachineName, resourceName, vmGuidList));

                    if (taskDetail.SubTasks != null)
                    {
                        // Only the first sub-task supplies the pattern and retention count.
                        Subtask subTask = taskDetail.SubTasks[0];
                        Pattern pattern = subTask.Pattern;
                        int retentionPoints = subTask.Options.BackupOpts.MediaOpt.NumberofDays;
                        scheduleTime = CommvaultHelpers.ConvertUnixTimeToUTCTime(pattern.Active_start_time);

                        // A null converted start time is stored as DateTime.MinValue.
                        backupSchedule.ScheduleTime = scheduleTime ?? default(DateTime);
                        backupSchedule.RetentionPoints = retentionPoints;

                        int scheduleConverted = pattern.Freq_type;

                        CommvaultBackupTypeEnum providerScheduleType;
                        // Parsing the number's text succeeds for any integer, even one the enum
                        // does not name; such a value then maps to "Unknown" below.
                        if (Enum.TryParse(scheduleConverted.ToString(), out providerScheduleType))
                        {
                            backupSchedule.Type = GetGenericFreqType(providerScheduleType);
                            backupSchedule.ScheduleFreq = GetGenericFreqType(providerScheduleType);
                            backupSchedule.ScheduleDayOfWeek = backupJobDetailsMapper.GetScheduleDayOfWeekCommvault(backupSchedule.ScheduleFreq, pattern.Freq_interval);
                            backupSchedule.ScheduleWeekOfMonth = backupJobDetailsMapper.GetScheduleWeekOfMonthCommvault(backupSchedule.ScheduleFreq, pattern.Freq_relative_interval);
                            backupSchedule.ScheduleDayDesc = backupJobDetailsMapper.GetScheduleDayDescriptionCommvault(backupSchedule.ScheduleFreq, backupSchedule.ScheduleDayOfWeek, backupSchedule.ScheduleWeekOfMonth);
                        }
                        // Set only here, so a matching association is reported only when its task
                        // carries sub-tasks.
                        isResourceIdFound = true;
                    }
                }

                if (isResourceIdFound)
                    backupScheduleList.Add(backupSchedule);
            }

            return backupScheduleList;
        }

        /// <summary>
        /// Chooses the VM mapper by exact match of the sub-client's instance name against the two
        /// known constants.
        /// </summary>
        private static List<BackupVirtualMachineOut> GetBackupVirtualMachines(IVConnectRepository targetRepository, string instanceName, string resourceName, List<CommvaultSubClientChild> vmGuidList)
        {
            List<BackupVirtualMachineOut> backupVirtualMachines;
            switch (instanceName)
            {
                case InstanceNameHelpers.VmwareInstanceName:
                    backupVirtualMachines = BackupJobObjectMapper.MapCommvaultVMware(targetRepository, resourceName, vmGuidList);
                    break;
                case InstanceNameHelpers.HyperVInstanceName:
                    backupVirtualMachines = BackupJobObjectMapper.MapCommvaultHyperV(targetRepository, resourceName, vmGuidList);
                    break;
                default:
                    throw new SelbeLixOpError("Invalid Backup VM Instance Name: " + instanceName);
            }

            return backupVirtualMachines;
        }

        /// <summary>
        /// Applies the same enable or disable update to every sub-client of the job, one after
        /// another, and keeps going after failures so that all are attempted. Any failure ends in
        /// the call log being marked as failed and an exception listing the failed ids; otherwise
        /// the log is marked successful and a success result is returned.
        /// </summary>
        public static async Task<OperationResultOut> EnableDisableCommvaultBackupSchedule(IVConnectRepository repository, bool isEnabled, BackupScheduleIn scheduleIn, CommvaultConnection connection, List<string> callLogId)
        {
            string commvaultErrorMessage;
            bool isThrowException = false;
            var commvaultClient = new CommvaultClient(connection.WebConsoleUrl, connection.UserName, connection.Password);

            List<string> subClientIdList = CommvaultHelpers.GetSubClientIds(commvaultClient, scheduleIn.JobId);

            commvaultErrorMessage = string.Empty;

            var subClientIdListFailed = new List<string>();
            string subClientId;
            // Used only in the exception text.
            string resultType = isEnabled ? "Enabled" : "Disabled";
            foreach (var id in subClientIdList)
            {
                // The lambda below captures this variable; it stays correct because Result waits
                // for the call before the next iteration changes it.
                subClientId = id;

                CommvaultGetSubClientResponse subClientResponse = Task.Run( () => commvaultClient.GetSubClientAsync(subClientId)).Result;
                if (subClientResponse.Errors != null)
                {
                    foreach (var error in subClientResponse.Errors)
                    {
                        // Error code 0 counts as success and is skipped.
                        if (error.ErrorCode == 0)
                            continue;
                        // The message always starts with a separator, so errors "A" then "B" give
                        // "; A; B".
                        commvaultErrorMessage = string.Format("{0}; {1}", commvaultErrorMessage, error.ErrorMessage);
                        // An id is added once per error, so it can appear several times in the
                        // failed list.
                        subClientIdListFailed.Add(subClientId);
                        isThrowException = true;
                    }
                }

                // The flag string is "2" when enabling and "1" when disabling.
                CommonProperties commonProp = new CommonProperties(isEnabled ? "2" : "1");
                // Without properties there is no entity to send, so the sub-client is marked
                // failed and no update is attempted.
                if (subClientResponse.SubClientProperties == null || !subClientResponse.SubClientProperties.Any())
                {
                    if (!subClientIdListFailed.Contains(subClientId))
                        subClientIdListFailed.Add(subClientId);
                    isThrowException = true;
                    continue;
                }

                // Runs even when the read above returned errors, as long as properties came back;
                // the update still needs the entity taken from the first sub-client property.
                SubClientEntity subClientEntity = new SubClientEntity(subClientResponse.SubClientProperties[0].SubClientEntity);

                AppUpdateSubClientRequest appRequest = new AppUpdateSubClientRequest(new UpdateSubClientProperties(commonProp, subClientEntity));
                // Updates run one at a time; each is awaited before the next sub-client is read.
                var commvaultDisableResponse = await commvaultClient.UpdateSubClientAsync(appRequest, subClientId);
                foreach (var response in commvaultDisableResponse.Response)
                {
                    if (response.ErrorCode == 0)
                        continue;
                    commvaultErrorMessage = string.Format("{0}; {1}", commvaultErrorMessage, response.ErrorMessage);
                    subClientIdListFailed.Add(subClientId);
                    isThrowException = true;
                }
            }

            // Ids show in the order failures were recorded, duplicates included.
            string failedId = string.Join(", ", subClientIdListFailed);

            if (isThrowException)
            {
                // The call log is written before throwing, so the failure is recorded even though
                // the caller only sees the exception.
                CreateBackupJobBase.UpdateCallLogData(repository, callLogId, true, commvaultErrorMessage);
                throw new SelbeLixOpError(string.Format("Backup schedule could not be {0} for sub clients {1} of job {2}: {3}", resultType, failedId, scheduleIn.JobName, commvaultErrorMessage));
            }

            CreateBackupJobBase.UpdateCallLogData(repository, callLogId, false, null);

            return new OperationResultOut { IsSuccess = true };
        }

        /// <summary>
        /// Both Daily and OneTime collapse to "Daily", and any unlisted value, including unnamed
        /// numbers accepted by the parse above, becomes "Unknown"; the result fills both Type and
        /// ScheduleFreq.
        /// </summary>
        private static string GetGenericFreqType(CommvaultBackupTypeEnum commvaultScheduleType)
        {
            switch (commvaultScheduleType)
            {
                case CommvaultBackupTypeEnum.Monthly:
                    return "Monthly";
                case CommvaultBackupTypeEnum.Weekly:
                    return "Weekly";
                case CommvaultBackupTypeEnum.Daily:
                case CommvaultBackupTypeEnum.OneTime:
                    return "Daily";
                default:
                    return "Unknown";
            }
        }
    }
}

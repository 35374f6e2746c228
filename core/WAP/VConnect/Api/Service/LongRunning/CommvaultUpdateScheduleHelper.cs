/*
 * Rebuilds a Commvault backup schedule after an edit by deleting the old schedule, creating a new
 * one, and storing the new Commvault id on the matching schedule row. The constructor derives the
 * shared schedule name and a CreateBackupScheduleIn copy of the update input, and opens a
 * Commvault connection and client from the backup connection. The VMware path reuses the first
 * subclient id held in the UpdateBackupScheduleHelper. The Hyper-V path first creates subclients
 * for any new clients, appends their ids to that same list, and then builds one task covering
 * every listed subclient. Both paths block on async calls through Task.Run(...).Result and finish
 * in UpdateScheduleDetail.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Service.Backups;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;

namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{
    /// <summary>
    /// Each instance serves one update input; the fields are filled once in the constructor and
    /// shared by both platform paths.
    /// </summary>
    public class CommvaultUpdateScheduleHelper
    {
        /// <summary>
        /// Name passed to BackupSchedulesDeleteHelper so the old Commvault schedule is removed
        /// before its replacement is created.
        /// </summary>
        private readonly string _commonBackupScheduleName;
        protected readonly IVConnectRepositoryFactory _repositoryFactory;
        private readonly UpdateBackupScheduleIn _updatedBackupSchedule;
        private readonly CommvaultConnection _commvaultConnection;
        private readonly CommvaultClient _commvaultClient;
        /// <summary>
        /// Create-style copy of the update input, so CreateCommvaultBackupJob can build the new
        /// schedule the same way it builds a fresh one.
        /// </summary>
        private readonly CreateBackupScheduleIn _createBackupScheduleIn;
        private readonly IConnectionData _backupConnectionData;
        private readonly Public.Contracts.ISubscriptionData _subscriptionData;



        public CommvaultUpdateScheduleHelper(IVConnectRepositoryFactory repositoryFactory, UpdateBackupScheduleIn input,
            IConnectionData backupConnection, IVConnectRepository context, string subscriptionId)
        {
            var idName = input.FullName;
            _commonBackupScheduleName = CommvaultHelpers.GetBackupScheduleName(idName);
            // Takes the element at index 2 of the parts split from FullName, so FullName must
            // split into at least three parts. This short name becomes the new schedule's Name and
            // is also the key UpdateScheduleDetail uses to find the stored row.
            var scheduleName = BackupJobFormats.GetJobNameParts(idName)[2];
            _repositoryFactory = repositoryFactory;
            _updatedBackupSchedule = input;
            _commvaultConnection = new CommvaultConnection(backupConnection);
            _commvaultClient = CommvaultHelpers.GetCommvaultClient(backupConnection);
            // Name here is the short schedule name, not the full name that the delete and
            // backup-set lookups use.
            _createBackupScheduleIn = new CreateBackupScheduleIn
            {
                BackupConnectionId = input.BackupConnectionId,
                ConnectionId = input.ConnectionId,
                DayOfWeek = input.DayOfWeek,
                Name = scheduleName,
                RetentionPoints = input.RetentionPoints,
                ScheduleTime = input.ScheduleTime,
                SchedulingFrequency = input.SchedulingFrequency,
                VirtualMachines = input.VirtualMachines,
                VMPlatform = input.VMPlatform,
                WeekOfMonth = input.WeekOfMonth,
                RunBackupNow = input.RunBackupNow
            };
            _backupConnectionData = backupConnection;
            // Subscription data is read once here and reused by every CreateCommvaultBackupJob
            // this helper builds.
            _subscriptionData = context.GetSubscriptionData(subscriptionId);
        }
        /// <summary>
        /// SubClientIds must hold at least one entry, and only the first is used for the VMware
        /// job.
        /// </summary>
        public void UpdateVMwareSchedule(string subscriptionId, string userNameFromContext,
           IVConnectRepository context, UpdateBackupScheduleHelper updateHelper)
        {

            // The old schedule is deleted before the new job is created, so a failure in
            // AddVMWareBackupJob leaves the subscription with no Commvault schedule for this name.
            BackupSchedulesDeleteHelper.DeleteBackupSchedule(_commvaultClient, _commonBackupScheduleName,updateHelper.IsDeleteSchedule);

            var createCommvaultBackupSchedule = new CreateCommvaultBackupJob(_repositoryFactory,
                subscriptionId, _createBackupScheduleIn,
                _updatedBackupSchedule.Id, _subscriptionData, _commvaultConnection, updateHelper.SubClientIds[0])
            ;

            // .Result blocks until the job is added; its TaskId becomes the ScheduleId stored
            // below.
            var updatedJobDetails = Task.Run(() => createCommvaultBackupSchedule.AddVMWareBackupJob(_updatedBackupSchedule.ConnectionId,
                ConnectionTypeEnum.VCenter, context)).Result;
			UpdateScheduleDetail(context,subscriptionId, _createBackupScheduleIn.Name, updatedJobDetails.TaskId);
        }

        /// <summary>
        /// Unlike the VMware path, this path can grow the subclient list before rebuilding the
        /// schedule, so newly added clients are covered by the new task.
        /// </summary>
        public void UpdateHyperVSchedule(string subscriptionId, string userNameFromContext,
          IVConnectRepository context, UpdateBackupScheduleHelper updateHelper)
        {
            // No single subclient id is passed, because the task is built later from the full
            // SubClientIds list.
            var createCommvaultBackupSchedule = new CreateCommvaultBackupJob(_repositoryFactory,
                subscriptionId, _createBackupScheduleIn,
                _updatedBackupSchedule.Id, _subscriptionData, _commvaultConnection, null);
            
            if (updateHelper.NewSubClientsInfoList.Count > 0)
            {
                // Read once outside the loop and shared by every new subclient.
                var  commonProperties=createCommvaultBackupSchedule.GetCommonProperties(context, _backupConnectionData.ConnectionId);

                foreach (var newSubClientsInfo in updateHelper.NewSubClientsInfoList)
                {
                    var backupSetName = CommvaultHelpers.GetBackupSetName(_updatedBackupSchedule.FullName);
                    // Each created subclient id is appended to SubClientIds, so
                    // CreateCommVaultHyperVJob includes it alongside the existing ones.
                    var subClientId = Task.Run(() => createCommvaultBackupSchedule.CreateSubClientHyperV(_commvaultClient, backupSetName,
                            newSubClientsInfo.ClientName, ScheduleConstants.VMPlatform.HyperV, newSubClientsInfo.VmInfoList, commonProperties)).Result.Response.Entity.SubClientId;
                    updateHelper.SubClientIds.Add(subClientId.ToString());
                }
            }
            // Deletion comes after subclient creation, so if creating a subclient throws, the old
            // schedule is still in place.
            BackupSchedulesDeleteHelper.DeleteBackupSchedule(_commvaultClient, _commonBackupScheduleName,updateHelper.IsDeleteSchedule);

            var updatedJobDetails = CreateCommVaultHyperVJob(_commvaultClient, updateHelper.SubClientIds,createCommvaultBackupSchedule
                );
            // Here TaskId is converted with ToString, whereas the VMware path passes TaskId as
            // returned.
            UpdateScheduleDetail(context,subscriptionId, _createBackupScheduleIn.Name, updatedJobDetails.TaskId.ToString());
        
        }
        /// <summary>
        /// Fetches each subclient by id, builds a "HyperV" association from the entity in its first
        /// properties entry, then creates one task for all associations. The parameter named
        /// _commvaultClient hides the field of the same name; callers pass that field.
        /// </summary>
        private CommvaultCreateTaskResponse CreateCommVaultHyperVJob(CommvaultClient _commvaultClient, List<string> subClientIds, CreateCommvaultBackupJob createCommvaultBackupJob)
        {
            var associations = new List<Associations>();
            foreach (var subClientIdString in subClientIds)
            {
                var getSubClientResponse = Task.Run(() => { return _commvaultClient.GetSubClientAsync(subClientIdString); }).Result;

                // A non-null Errors list stops the whole build with the first error's message, and
                // no task is created.
                if (getSubClientResponse.Errors != null)
                {
                    var error = getSubClientResponse.Errors[0];
                    throw new SelbeLixOpError("Error: " + error.ErrorMessage);
                }
                var subClientDetails = getSubClientResponse.SubClientProperties[0];
                var subClientEntity = subClientDetails.SubClientEntity;

                var association = createCommvaultBackupJob.CreateAssociation(subClientEntity, "HyperV");
                associations.Add(association);
            }
            var response = Task.Run(() => { return createCommvaultBackupJob.CreateTask(_commvaultClient, associations); }).Result;
            return response;
        }
        #region Common Method
        /// <summary>
        /// Writes the Commvault id onto the first schedule row with this subscription and name
        /// whose Status, cast to int, equals 3. If no row matches, nothing is saved and no error is
        /// raised.
        /// </summary>
        private void UpdateScheduleDetail(IVConnectRepository context,string subscriptionId, string scheduleName,
           string commVaultScheduleId)
        {
            var schedule = context.BackupSchedules.FirstOrDefault(x => x.SubscriptionId == subscriptionId &&
                                                                       x.ScheduleName == scheduleName &&
                                                                       (int)x.Status == 3);
            if (schedule != null)
            {
                schedule.ScheduleId = commVaultScheduleId;
                context.SaveChanges();
            }
        }      
        #endregion
    }
}

/*
 * Runs the creation of a Commvault backup schedule as a long-running job. Execute opens a
 * repository, loads the subscription, wraps the stored connection in a CommvaultConnection and
 * hands both to a CreateCommvaultBackupJob, whose VMWare or HyperV method is picked by the input's
 * platform. On success it evicts cached entries under the cache key, marks the job succeeded,
 * records the VMs attached to the new task and closes the call logs as non-errors. On an exception
 * it sets the schedule status to Error, marks the job failed and flags the call logs with the
 * error message. The two constructors fill different fields, so the one used decides whether cache
 * eviction and the user name take effect.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using SCHK = SelbeLix.WAP.VConnect.Public.Contracts.ScheduleConstants;
using System.Collections.Generic;
using WebApi.OutputCache.Core.Cache;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups
{
    /// <summary>
    /// The base receives the repository factory, subscription id and job id; the work itself runs
    /// in the overridden Execute.
    /// </summary>
    class CreateCommvaultBackupLongRunningJob : LongRunningJobBase
    {
        /// <summary>
        /// Optional output cache; when it is null, as with the second constructor,
        /// DeleteCachedResource does nothing.
        /// </summary>
        private readonly IApiOutputCache _cache;
        /// <summary>
        /// Prefix of the cached entries to evict once the job ends, whether it succeeded or failed.
        /// </summary>
        private readonly string _cacheKey;
        /// <summary>
        /// Call-log ids that receive the job's outcome at the end of Execute; the second
        /// constructor leaves this null.
        /// </summary>
        private readonly List<string> callLogIds;

        private readonly CreateBackupScheduleIn _input;

        private readonly IConnectionData _backupConnection;
        /// <summary>
        /// Passed on to CreateCommvaultBackupJob; only the second constructor sets it, so jobs
        /// built by the first pass null.
        /// </summary>
        private readonly string user;

        /// <summary>
        /// Variant that carries a cache, a cache key and call-log ids, but leaves user unset.
        /// </summary>
        public CreateCommvaultBackupLongRunningJob(
            IVConnectRepositoryFactory repositoryFactory,
            string subscriptionId,
            CreateBackupScheduleIn input,
            string jobId,
            IConnectionData backupConnection,
            IApiOutputCache cache,
            string cachekey,
            List<string> callLogIdsList) : base(repositoryFactory, subscriptionId, jobId)
        {

            _input = input;
            _backupConnection = backupConnection;
            _cache = cache;
            _cacheKey = cachekey;
            callLogIds = callLogIdsList;
        }

        /// <summary>
        /// Variant that carries the calling user but no cache, key or call-log list.
        /// </summary>
        public CreateCommvaultBackupLongRunningJob(
            IVConnectRepositoryFactory repositoryFactory,
            string subscriptionId,
            CreateBackupScheduleIn input,
            string jobId,
            IConnectionData backupConnection,
            string user) : base(repositoryFactory, subscriptionId, jobId)
        {

            _input = input;
            _backupConnection = backupConnection;
            this.user = user;

        }

        /// <summary>
        /// A single repository is opened here and used by the backup calls and the status updates
        /// on both the success and failure paths. It is disposed only after the finally block has
        /// run.
        /// </summary>
        protected async override void Execute()
        {
            string msg = String.Empty;

            using (var repository = _repositoryFactory.Create())
            {
                try
                {
                    ISubscriptionData subscription = repository.GetSubscriptionData(this.subscriptionId);

                    BackupJobDetail detail = null;
                    CommvaultConnection commvaultConnectionObject = new CommvaultConnection(_backupConnection);
                    CreateCommvaultBackupJob createBackupJob = new CreateCommvaultBackupJob(_repositoryFactory,
                                                                                            this.subscriptionId,
                                                                                            _input,
                                                                                            this.JobId,
                                                                                            subscription,
                                                                                            commvaultConnectionObject,
                                                                                            this.user);

                    // VMPlatform selects the creation path; any value other than VMWare or HyperV
                    // throws, which lands in the catch block and fails the job.
                    switch (_input.VMPlatform)
                    {
                        case SCHK.VMPlatform.VMWare:
                            detail = await createBackupJob.VMWare(repository);
                            break;
                        case SCHK.VMPlatform.HyperV:
                            detail = await createBackupJob.HyperV(repository);
                            break;
                        default:
                            throw new SelbeLixOpError("Invalid Valiue for VM Platform :"+_input.VMPlatform);
                    }

                    // Done
                    msg = String.Format("{0} backup created successfully.", _input.VMPlatform);

                    // write the task details to database
                    this.ModifyBackupDetailsForJob(detail);

                    this.DeleteCachedResource();

                    LongRunningJobs.JobSucceeded(this.JobId, msg);

                    // This runs after JobSucceeded. If it throws, the catch block still sets the
                    // schedule status to Error and calls JobFailed for the same job.
                    CreateBackupJobBase.UpdateCommvaultBackupScheduleResourceIds(repository, detail.TaskId, createBackupJob.commvaultBackupAttachedVMs);
                    CreateBackupJobBase.UpdateCallLogData(repository, callLogIds, false, null);

                    createBackupJob = null; // to gc
                }
                catch (Exception e)
                {
                    // This short message is stored with the failed job, while the event log gets
                    // the schedule name and the full exception text.
                    string message = String.Format("Failed to create Commvault backup schedule :{0}",e.Message);
                    EventLogLogger.LogError(String.Format("Error creating Commvault backup schedule {0}: subscription id: {1} error: {2} stack trace: {3}", _input.Name, this.subscriptionId, e.Message, e.ToString()));
                    try
                    {
                        repository.UpdateBackupScheduleStatus(this.subscriptionId, this.JobId, ResourceConfigOperationStatus.Error, null);
                        // update the backup JOB status
                        LongRunningJobs.JobFailed(this.JobId, message);
                        CreateBackupJobBase.UpdateCallLogData(repository, callLogIds, true, e.Message);
                    }
                    catch
                    {
                        // A status or call-log write that fails here (the database gone, say) must
                        // not escape this async void method; the job is still marked failed.
                        LongRunningJobs.JobFailed(this.JobId, message);
                    }
                }
                finally
                {
                    // Runs on both paths, so cached entries are removed even when creation failed;
                    // on success this is the second removal.
                    this.DeleteCachedResource();
                }
            }

        }

        /// <summary>
        /// Removes every cache entry whose key begins with _cacheKey, but only when an entry with
        /// exactly that key exists.
        /// </summary>
        private void DeleteCachedResource()
        {
            if ((_cache != null) && (_cache.Contains(_cacheKey)))
            {
                _cache.RemoveStartsWith(_cacheKey);
            }
        }

        /// <summary>
        /// Builds a BackupScheduleOut from the job detail, tagged as a Commvault connection. Its
        /// FullName is derived by BackupJobFormats from the detail name and the subscription id.
        /// </summary>
        private void ModifyBackupDetailsForJob(BackupJobDetail detail)
        {
            BackupScheduleOut dbSchedule = new BackupScheduleOut();
            dbSchedule.SubscriptionId = this.subscriptionId;
            dbSchedule.BackupConnectionId = _input.BackupConnectionId;
            dbSchedule.BackupConnectionType = ConnectionTypeEnum.Commvault;
            dbSchedule.Name = detail.Name;
            dbSchedule.Id = detail.TaskId;
            dbSchedule.FullName = BackupJobFormats.GetJobName(detail.Name, this.subscriptionId);
        }
    }
}

/*
 * Runs the creation of a backup schedule as a background job. Execute opens a repository, builds a
 * CreateVeeamBackupJob from the subscription's connection data, and picks its HyperV or VMWare
 * path from the requested platform. On success it clears the subscription's cached output, stores
 * the returned schedule details, marks the job succeeded and writes the call log. Any exception
 * instead marks the linked resource config and the backup schedule failed, marks the job failed
 * and logs the error. The finally block clears the cache again however the run ends, and the
 * constructor only stores what Execute reads.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.Service.Backups;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using WebApi.OutputCache.Core.Cache;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// _repositoryFactory, subscriptionId and JobId are used here but not declared here, so they
    /// come from LongRunningJobBase.
    /// </summary>
    internal class CreateVeeamBackupLongRunningJob : LongRunningJobBase
    {
        private readonly CreateBackupScheduleIn _createBackupScheduleIn;
        private readonly IApiOutputCache _cache;
        /// <summary>
        /// Cache key for the subscription that gates RemoveCacheForSubscription and also serves as
        /// the prefix it removes.
        /// </summary>
        private readonly string _subscriptionCacheKey;
        /// <summary>
        /// Call-log keys handed to UpdateCallLogData on both the success and the failure path.
        /// </summary>
        private readonly List<string> _keys;
        public CreateVeeamBackupLongRunningJob(IVConnectRepositoryFactory repositoryFactory, 
            string subscriptionId, CreateBackupScheduleIn aScheduleIn, string jobId,
            IApiOutputCache cache, string subscriptionCacheKey, List<string> keys) : base(repositoryFactory, subscriptionId, jobId)
        {
            _createBackupScheduleIn = aScheduleIn;
            _cache = cache;
            _subscriptionCacheKey = subscriptionCacheKey;
            _keys = keys;
        }

        protected override async void Execute()
        {
            string successMessage = string.Empty;
            using (var vconDataContext = _repositoryFactory.Create())
            {
                CreateVeeamBackupJob backupJob=null;
                try
                {
                    BackupJobDetail backupSchedule = null;
                    var spfConnection = vconDataContext.GetSubscriptionData(subscriptionId);
                    backupJob = new CreateVeeamBackupJob(_repositoryFactory, subscriptionId, _createBackupScheduleIn, JobId, spfConnection);
                    switch (_createBackupScheduleIn.VMPlatform)
                    {
                        case Public.Contracts.ScheduleConstants.VMPlatform.HyperV:
                            backupSchedule = await backupJob.HyperV(vconDataContext);
                            // Cached responses are dropped as soon as the platform call returns,
                            // before the details are written, and again in finally after the
                            // database writes.
                            RemoveCacheForSubscription();
                            backupJob.UpdateBackupJobDetails(backupSchedule, vconDataContext);
                            successMessage = "Backup schedule creation succeeded";
                            break;
                        case Public.Contracts.ScheduleConstants.VMPlatform.VMWare:
                            backupSchedule = await backupJob.VMWare(vconDataContext);
                            RemoveCacheForSubscription();
                            backupJob.UpdateBackupJobDetails(backupSchedule, vconDataContext);
                            successMessage = "Backup schedule creation succeeded";
                            break;
                        // Any platform other than HyperV or VMWare throws here, so the request
                        // ends on the failure path in catch.
                        default:
                            throw new SelbeLixOpError("Please select correct VmPlatform type. Selected VM Platform:" + _createBackupScheduleIn.VMPlatform);
                    }
                    // JobSucceeded is reported before the call-log update, so an exception from
                    // UpdateCallLogData still reaches catch, which then also reports the job
                    // failed.
                    LongRunningJobs.JobSucceeded(JobId, successMessage, null);
                    CreateBackupJobBase.UpdateCallLogData(vconDataContext, _keys, false);
                    backupJob = null;
                }
                catch (Exception ex)
                {
                    // The job's message carries only ex.Message, while the event log entry below
                    // gets the full exception text with its stack trace.
                    var errMsg = string.Format("Failed to create Backup Schedule. Reason:{0}", ex.Message);
                    EventLogLogger.LogError(string.Format("Failed to create backup schedule '{0}' for account {1}. Reason:{2}. StackTrace:{3}", _createBackupScheduleIn.Name, subscriptionId, ex.Message, ex.ToString()));
                    try
                    {
                        // A ResourceConfigId of zero or below means no resource config is linked,
                        // so only the schedule status, job and call log are marked failed.
                        if (_createBackupScheduleIn.ResourceConfigId > 0)
                        {
                            var rcService = new ResourceConfigsService(false);
                            var rcData = rcService.GetResourceConfig(_createBackupScheduleIn.ResourceConfigId, vconDataContext);
                            rcService.UpdateResourceConfigOpStatus(rcData, ResourceConfigOperationStatus.Failed, ResourceConfigState.Error, vconDataContext);
                        }
                        vconDataContext.UpdateBackupScheduleStatus(subscriptionId, JobId, ResourceConfigOperationStatus.Failed, null);
                        LongRunningJobs.JobFailed(JobId, errMsg, null);
                        CreateBackupJobBase.UpdateCallLogData(vconDataContext, _keys, true, ex.Message);
                    }
                    catch
                    {
                        // A status or call-log write that fails here (the database gone, say) must
                        // not escape this async void method; the job is still marked failed.
                        LongRunningJobs.JobFailed(JobId, errMsg, null);
                    }
                }
                finally
                {
                    // Runs after both paths, so the cache is cleared even when creation fails or
                    // the catch block's own writes fail.
                    RemoveCacheForSubscription();
                }
            }
        }

        private void RemoveCacheForSubscription()
        {
            // A null cache makes this a no-op. Removal happens only when the exact key is cached:
            // with key "s1", cached "s1" and "s1/vms" are both removed, but if only "s1/vms" is
            // cached nothing is removed.
            if (this._cache != null && this._cache.Contains(this._subscriptionCacheKey))
            {
                this._cache.RemoveStartsWith(this._subscriptionCacheKey);
            }
        }
    }

}

/*
 * Runs a backup schedule update as a long-running job, sending it to a VMware or Hyper-V updater
 * according to the input's VMPlatform. On success the job is marked succeeded and the call log
 * records are updated. Any failure, including an unsupported platform, is logged, recorded in the
 * call log as failed and rethrown as SelbeLixOpError. Afterwards, cached entries under the given
 * cache key are cleared in every case.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Service.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Common.Service;
using System;
using System.Collections.Generic;
using WebApi.OutputCache.Core.Cache;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using static SelbeLix.WAP.VConnect.Api.Service.Backups.CreateBackupJobBase;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Update backup long running job
    /// </summary>
    internal class UpdateBackupLongRunningJob : LongRunningJobBase
    {
        /// <summary>
        /// _callLogGuidCollection holds the call log records that UpdateCallLogData marks with the
        /// job's outcome.
        /// </summary>
        private readonly UpdateBackupScheduleIn _backupInput;
        private readonly IApiOutputCache _cache;
        private readonly string _cacheEntityKey;
        private readonly List<string> _callLogGuidCollection;
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateBackupLongRunningJob"/> class.
        /// </summary>
        /// <param name="connectionFactory">The connection string.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="input">The input.</param>
        /// <param name="ownerUserId">The owner user id.</param>
        /// <param name="cache">The cache.</param>
        /// <param name="cacheEntityKey">The cache entity key.</param>
        /// <param name="callLogGuidCollection">The call log guid collection.</param>
        public UpdateBackupLongRunningJob(
            IVConnectRepositoryFactory connectionFactory,
            string subscriptionId,
            UpdateBackupScheduleIn input,
            string ownerUserId,
            IApiOutputCache cache,
            string cacheEntityKey,
            List<string> callLogGuidCollection)
            : base(connectionFactory, subscriptionId, ownerUserId)
        {
            _backupInput = input;
            _cache = cache;
            _cacheEntityKey = cacheEntityKey;
            _callLogGuidCollection = callLogGuidCollection;
        }

        /// <summary>
        /// The actual job execution
        /// </summary>
        protected override void Execute()
        {
            string errorMsg = string.Empty;

            // The repository serves the SPF connection lookup and the call log updates. It is
            // disposed only after the finally block below has run.
            using (var repository = _repositoryFactory.Create())
            {
                try
                {
                    switch (_backupInput.VMPlatform)
                    {
                        case ScheduleConstants.VMPlatform.VMWare:
                            VMwareBackupVMListUpdater vmwareBackupVMListUpdater = new VMwareBackupVMListUpdater();
                            // The VMware path takes the subscription's default vCenter connection,
                            // not the ConnectionId in the input.
                            var connectionInfo = BackupSchedulesService.GetDefaultVCenterSubscriptionConnectionInfo(_repositoryFactory, subscriptionId);
                            vmwareBackupVMListUpdater.Update(_repositoryFactory, subscriptionId, connectionInfo.ConnectionId, connectionInfo.ConnectionType, this._backupInput, ownerUserId);
                            break;
                        case ScheduleConstants.VMPlatform.HyperV:
                            HyperVBackupVMListUpdater hyperVBackupVMListUpdater = new HyperVBackupVMListUpdater();
                            // The Hyper-V path resolves SPF connection details from the input's
                            // ConnectionId and passes that connection to the updater.
                            var spfconnection = SpfConnectionHelper.GetSpfConnectionDetails(repository, _backupInput.ConnectionId);
                            hyperVBackupVMListUpdater.Update(_repositoryFactory, subscriptionId, spfconnection.ConnectionType,
                            _backupInput, spfconnection, this.ownerUserId);
                            break;
                        default:
                            // This throw lands in the catch below, so an unsupported platform is
                            // reported like any other failure.
                            throw new Exception("Platform type is not supported: " + _backupInput.VMPlatform);
                    }

                   
                    // errorMsg is still empty here. Both calls sit inside the try, so if either
                    // throws, the job goes through the failure path too.
                    LongRunningJobs.JobSucceeded(this.JobId, errorMsg);
                    UpdateCallLogData(repository, _callLogGuidCollection, false);
                }
                catch (Exception ex)
                {
                    // The original exception is logged in full, but only its message is carried in
                    // the rethrown SelbeLixOpError.
                    string errorMessage = string.Format(Localized.CsspFailedForCreateBackupJob, ex.Message);
                    EventLogLogger.LogError(string.Format(Localized.CreateBackupJobModificationFailed, subscriptionId, ex.Message, ex.ToString()));
                    // The true flag marks the call log records as failed, carrying the exception's
                    // message.
                    UpdateCallLogData(repository, _callLogGuidCollection, true, ex.Message);
                    throw new SelbeLixOpError(errorMessage);
                }
                finally
                {
                    // Entries starting with the key are removed only when the exact key is
                    // present. If it is absent, any entries under that prefix stay.
                    if (_cache.Contains(_cacheEntityKey))
                    {
                        _cache.RemoveStartsWith(_cacheEntityKey);
                    }
                }
            }
        }
    }
}

/*
 * Runs a Veeam VM restore as a background long-running job, choosing one of four restore classes
 * by VM platform and restore mode. After the restore returns, it marks the job succeeded with a
 * mode label and then updates the call log. Exceptions thrown here reach LongRunningJobBase.Run,
 * which marks the job failed, and in that case the call log update is not reached.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Api.DataContext;
using System;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{    
    class VeeamRestoreVMLongRunningJob : LongRunningJobBase
    {
        private readonly BackupRestorePointIn _restorePointIn;
        private readonly ConnectionTypeEnum _connectionType;
        private readonly string _callLogId;

        public VeeamRestoreVMLongRunningJob(IVConnectRepositoryFactory repositoryFactory, string subscriptionId, BackupRestorePointIn restorePointIn, string ownerUserId, ConnectionTypeEnum connectionType, string callLogId) : base(repositoryFactory, subscriptionId, ownerUserId)
        {
            // The connection type is checked at construction, so a wrong type fails before any job
            // is registered or thread started.
            if (connectionType != ConnectionTypeEnum.Veeam)
                throw new InvalidOperationException("Connection type can only be VeeamVSPC. Current type is " + connectionType);

            _restorePointIn = restorePointIn;
            _connectionType = connectionType;
            _callLogId = callLogId;
        }
    
        protected override void Execute()
        {
            var restoreMode = "";
            // The comparison goes through ToLower, so "New" or "NEW" pick a new location and any
            // other value, including empty, picks the original location. A null RestoreMode throws
            // here, and Run reports it as a failure.
            var restoreModeCondition = _restorePointIn.RestoreMode.ToLower() == "new";

            // Platform matching is case-sensitive: for example, "vmware" falls to the default
            // branch and throws.
            switch (_restorePointIn.VMPlatform)
            {
                case "VMWare":
                    if (restoreModeCondition)
                    {
                        var restoreVMToNewLocation = new RestoreVMToNewLocationVMware();
                        // New-location restores take ownerUserId; original-location restores below
                        // do not.
                        restoreVMToNewLocation.Restore(_repositoryFactory, _restorePointIn, subscriptionId, ownerUserId);
                        restoreMode = "VMWare-New";
                    }
                    else
                    {
                        var restoreVMToOrigLocation = new RestoreVMToOrigLocationVMware();
                        restoreVMToOrigLocation.Restore(_repositoryFactory, _restorePointIn, subscriptionId);
                        restoreMode = "VMWare-Orig";
                    }
                    break;
                case "HyperV":
                    if (restoreModeCondition)
                    {
                        var restoreVMToNewLocation = new RestoreVMToNewLocationHyperV();
                        restoreVMToNewLocation.Restore(_repositoryFactory, _restorePointIn, subscriptionId, ownerUserId);
                        restoreMode = "VMWare-New";
                    }
                    else
                    {
                        var restoreVMToOrigLocation = new RestoreVMToOrigLocationHyperV();
                        restoreVMToOrigLocation.Restore(_repositoryFactory, _restorePointIn, subscriptionId);
                        restoreMode = "VMWare-Orig";
                    }
                    break;
                default:
                    throw new SelbeLixOpError("VM platform is not available: " + _restorePointIn.VMPlatform);
            }

            // Success is recorded before the call-log update, so an exception from the update
            // still reaches Run's catch, which then reports the job failed.
            LongRunningJobs.JobSucceeded(JobId, restoreMode);
            // The repository from the factory is cast to VConnectDataContext; any other
            // IVConnectRepository implementation throws InvalidCastException here.
            var callLogs = new CallLogsRepository((VConnectDataContext)_repositoryFactory.Create());
            callLogs.UpdateCallLog(_callLogId, false);
        }
    }  
}

/*
 * Creates backup jobs for a subscription's virtual machines on VMware or Hyper-V and records their
 * progress and results. The constructor fixes the request, the job's full name and a UTC-stamped
 * description. The VMware and HyperV entry points call the abstract Add methods that subclasses
 * implement, then mark the schedule in progress with the returned task id. UpdateBackupJobDetails
 * runs two scripts on the Veeam server, one to apply the schedule and one to read back the job's
 * objects, and stores the outcome on the resource config. If either script fails, the resource
 * config is marked failed before the method throws. Static helpers resolve virtual machine ids for
 * Commvault schedules, map virtual machine names per platform, and write one call-log entry per
 * virtual machine.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Api.Backups.Results;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Common.Service;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups
{
    public abstract class CreateBackupJobBase
    {
        protected readonly IVConnectRepositoryFactory _repositoryFactory;
        protected string subscriptionId;
        protected string jobId;
        protected string jobFullName;
        protected string jobDesc;
        protected CreateBackupScheduleIn input;
        protected ISubscriptionData subscriptionData;
        /// <summary>
        /// Created empty in the constructor, so callers can append names without a null check.
        /// </summary>
        public List<string> commvaultBackupAttachedVMs;

        public CreateBackupJobBase(IVConnectRepositoryFactory repositoryFactory, string _subscriptionId,
            CreateBackupScheduleIn _input, string _jobId, ISubscriptionData _sub)
        {
            _repositoryFactory = repositoryFactory;
            subscriptionId = _subscriptionId;
            input = _input;
            jobId = _jobId;
            // Derived once from the request name and subscription id, so later changes to
            // input.Name do not rename the job.
            jobFullName = BackupJobFormats.GetJobName(input.Name, subscriptionId);
            // The creation time is formatted by DateTime.ToString, so its layout follows the
            // current culture.
            jobDesc = $"Created by Cloud Panel UTC {DateTime.UtcNow}";
            subscriptionData = _sub;
            this.commvaultBackupAttachedVMs = new List<string>();
        }

        public async Task<BackupJobDetail> VMWare(IVConnectRepository context)
        {
            // Only an SpfVmCloud connection is looked up; a null result stops the call before any
            // job is added, with a plain Exception rather than SelbeLixOpError.
            ISubscriptionConnectionsData connectionDetails = context.GetSubscriptionConnectionInfo(subscriptionId, input.ConnectionId, ConnectionTypeEnum.SpfVmCloud);
            if (connectionDetails == null)
            {
                throw new Exception($"Connection details couldn't be fetched for sub {subscriptionId}");
            }
            var backupDetails = await AddVMWareBackupJob(connectionDetails.ConnectionId, connectionDetails.ConnectionType, context);
            // Reached only if AddVMWareBackupJob returned without throwing; the TaskId links the
            // schedule row to the background task that is still running.
            context.UpdateBackupScheduleStatus(subscriptionId, jobId, ResourceConfigOperationStatus.OperationInProgress, backupDetails.TaskId);
            return backupDetails;
        }

        public async Task<BackupJobDetail> HyperV(IVConnectRepository context)
        {
            // No connection lookup happens here, unlike VMware; the subclass resolves whatever it
            // needs from the context.
            var backupDetails = await AddHyperVBackupJob(context);
            context.UpdateBackupScheduleStatus(subscriptionId, jobId, ResourceConfigOperationStatus.OperationInProgress, backupDetails.TaskId);
            return backupDetails;
        }

        public abstract Task<BackupJobDetail> AddHyperVBackupJob(IVConnectRepository context);

        public abstract Task<BackupJobDetail> AddVMWareBackupJob(int connectionId, ConnectionTypeEnum connectionType, IVConnectRepository context);

        public void UpdateBackupJobDetails(BackupJobDetail backupSchedule, IVConnectRepository context)
        {
            var serviceObj = new ResourceConfigsService(false);
            // Fetched before either script runs, so every failure branch below can mark this same
            // resource config as failed.
            var resourceConfig = serviceObj.GetResourceConfig(input.ResourceConfigId, context);

            // The first script applies the schedule from the request to the job identified by name
            // and id, on the Veeam server chosen by input.BackupConnectionId.
            var createBackupScheduleTask = new ScriptExecutionTask<BackupJobDetailResult>
                (
                    BackupScheduleUpdater.CreateCommand(backupSchedule.Name, backupSchedule.Id.ToString(), input),
                    GetVeeamServerInfo(_repositoryFactory, input.BackupConnectionId)
                );

            // The call blocks until the script finishes; on failure nothing is mapped or saved
            // beyond the failed status.
            var updateResult = createBackupScheduleTask.QueueAndWaitForCompletion();
            if (!updateResult.IsSuccess)
            {
                serviceObj.UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.OperationFailed, ResourceConfigState.Error, context);
                throw new SelbeLixOpError($"Backup schedule update Failed. {updateResult.Message}");
            }

            BackupJobDetail backupJobDetail = (createBackupScheduleTask.GetResult(updateResult) as BackupJobDetailResult).Details;
            var backupDetailsMapper = new BackupJobDetailsMapper();
            // The mapper yields a sequence, and First throws if it is empty, so the script must
            // return at least one job.
            var backupSchedulePartial = backupDetailsMapper.Map(backupJobDetail, subscriptionId).First();
            // The request's backup connection is copied onto the mapped schedule so the stored
            // details name the connection that was used.
            backupSchedulePartial.BackupConnectionId = input.BackupConnectionId;
            backupSchedulePartial.BackupConnectionType = input.BackupConnectionType;

            // The second script lists the job's objects by the full name taken from the mapped
            // result, not from jobFullName.
            var getBackupJobObjectsTask = new ScriptExecutionTask<BackupJobObjectResult>
                (
                    new GetBackupJobObjects(backupSchedulePartial.FullName),
                    GetVeeamServerInfo(_repositoryFactory, input.BackupConnectionId)
                );
            var getBackupJobObjectsResult = getBackupJobObjectsTask.QueueAndWaitForCompletion();
            if (!getBackupJobObjectsResult.IsSuccess)
            {
                serviceObj.UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.OperationFailed, ResourceConfigState.Error, context);
                throw new SelbeLixOpError($"Backup schedule update Failed. {getBackupJobObjectsResult.Message}");
            }

            var getBackupJobObjectsResultDetails = (getBackupJobObjectsTask.GetResult(getBackupJobObjectsResult) as BackupJobObjectResult).Details;
            // Fewer objects than requested virtual machines means some were not added. For
            // example, 3 requested and 2 returned fails, while the partial details are still saved
            // first. An equal or higher count passes.
            if (getBackupJobObjectsResultDetails.Count() < this.input.VirtualMachines.Count)
            {
                serviceObj.UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.OperationFailed, ResourceConfigState.Error, context);
                VeeamBackupSchedulesService.UpdateResourceConfigBackupScheduleDetails(resourceConfig, backupSchedulePartial, context);
                throw new SelbeLixOpError("Failed to fetch all backup jobs on Veeam . Background schedule operation failed.");
            }

            // The stored virtual machine list is rebuilt from the objects Veeam reports rather
            // than from the request.
            backupSchedulePartial.Details.VirtualMachines = VeeamBackupSchedulesService.GetBackupVMs(context, backupSchedulePartial.VMPlatform, subscriptionId, getBackupJobObjectsResultDetails);
            VeeamBackupSchedulesService.UpdateResourceConfigBackupScheduleDetails(resourceConfig, backupSchedulePartial, context);
        }

        /// <summary>
        /// Each entry is matched first by VMName or UniqueId, and failing that by Id if it parses
        /// as an integer. For example, "42" that matches no name or unique id resolves to the
        /// config with Id 42. Entries that match nothing are left out of the list passed on.
        /// </summary>
        public static void UpdateCommvaultBackupScheduleResourceIds(IVConnectRepository context, string jodId, List<string> attachedVMs)
        {
            List<int> VirtualMachines = new List<int>();
            attachedVMs.ForEach(x =>
            {
                var vm = context.VMConfigDatas.FirstOrDefault(q => q.VMName.Equals(x) || q.UniqueId == x);
                if (vm == null)
                {
                    if (int.TryParse(x, out int resConfigId))
                    {
                        vm = context.VMConfigDatas.FirstOrDefault(q => q.Id == resConfigId);
                    }
                }
                if (vm != null)
                {
                    VirtualMachines.Add(vm.Id);
                }
            });
            context.UpdateBackupScheduleResources(VirtualMachines, jodId);
        }

        /// <summary>
        /// The platform string picks the lookup. VMware uses the Veeam helper and VMConfig names.
        /// HyperV resolves the SPF connection from connectionId and uses Commvault's lookup. Any
        /// other value yields an empty list, and connectionId matters only for HyperV.
        /// </summary>
        public static List<string> GetBackupVMNames(IVConnectRepository context, string subscriptionId, string connectionType, int connectionId, List<string> virtualMachines)
        {
            switch (connectionType)
            {
                case ScheduleConstants.VMPlatform.VMWare:
                    return VeeamHelpers.GetSelectedVMs(context, subscriptionId, virtualMachines).Select(q => q.VMConfig.VMName).ToList();
                case ScheduleConstants.VMPlatform.HyperV:
                    var spfConnectionDetails = SpfConnectionHelper.GetSpfConnectionDetails(context, connectionId);
                    return CommvaultHelpers.GetSelectedVMs(subscriptionId, virtualMachines, spfConnectionDetails).Select(q => q.Name).ToList();
                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// Adds one call log per name, with the tracking ids returned in the same order. An empty
        /// name list gives an empty id list. The context must be a VConnectDataContext, or the cast
        /// throws InvalidCastException.
        /// </summary>
        public static void AddCallLogData(IVConnectRepository context, string subscriptionId, string userName, string operationName, List<String> vmNameList, out List<string> callLogIds)
        {
            callLogIds = new List<string>();
            var callLogsRepository = new CallLogsRepository((VConnectDataContext)context);
            foreach (var vm in vmNameList)
            {
                var logData = callLogsRepository.AddCallLog(subscriptionId, userName, operationName, vm, null, null, false);
                callLogIds.Add(logData.TrackingId);
            }
        }

        /// <summary>
        /// Every listed log gets the same error flag and message, so partial success cannot be
        /// recorded per virtual machine in a single call.
        /// </summary>
        public static void UpdateCallLogData(IVConnectRepository context, List<string> callLogIds, bool isError, string msg = null)
        {
            var callLogsRepository = new CallLogsRepository((VConnectDataContext)context);
            foreach (var id in callLogIds)
            {
                callLogsRepository.UpdateCallLog(id, isError, msg);
            }
        }


        /// <summary>
        /// Resolved again on each call, so both scripts in UpdateBackupJobDetails look up the
        /// server for the same backup connection.
        /// </summary>
        protected static ScriptServerInfo GetVeeamServerInfo(IVConnectRepositoryFactory repositoryFactory, int backupConnectionId)
        {
            return ServerInfoFactory
                .GetInstance(repositoryFactory)
                .GetVeeamServerInfo(backupConnectionId);
        }
    }
}

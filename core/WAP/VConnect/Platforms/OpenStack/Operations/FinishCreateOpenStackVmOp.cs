/*
 * Finishes a VM deployment and supplies the shared error handling that the OpenStack deploy
 * operation also calls. Execute loads the VM config and runs InternalExecute, which opens a usage
 * record for the VM's compute instance when none is open and writes a success call-log entry. Any
 * exception goes to OnError, which logs, marks the VM config as errored and returns a
 * completed-with-error result unless the caller asks for a retryable one.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Linq;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations
{
    public class FinishCreateOpenStackVmOp : AbstractOpenStackVmOperation
    {
        public override string OpDescription => "FinishCreateOpenStackVmOp";

        /// <summary>
        /// Together with SubscriptionId, this selects the VM config that Execute loads.
        /// </summary>
        public int VMConfigDataId { get; set; }

        public FinishCreateOpenStackVmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                // This is kept outside the try so the catch can pass it to OnError; it is null
                // when GetVMConfig itself throws.
                IVMConfigData vmConfigData = null;
                try
                {
                    vmConfigData = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    return InternalExecute(context, vmConfigData);
                }
                catch (Exception exp)
                {
                    string opMessage = "Exception: " + exp.Message;
                    return FinishCreateOpenStackVmOp.OnError(OpDescription, context, vmConfigData, opMessage, exp.ToString());
                }
            }
        }

        private OperationResult InternalExecute(IVConnectOpsProviderRepository context, IVMConfigData vmConfigData)
        {
            // If no compute instance matches, the usage step is skipped but the success call log
            // is still written.
            var computeInstance = context.GetComputeInstances(ci => ci.Id == vmConfigData.ComputeInstanceId).FirstOrDefault();
            if (computeInstance != null)
            {
                var cpuCores = computeInstance.CPUCores;
                // A usage row counts as open while UsageEndTime is null, and one is added only
                // when the count is zero; if one open row already exists, the count is 1 and
                // nothing is added on a rerun.
                if (context.GetRawUsagesCount(ru => ru.VMConfigId == vmConfigData.Id && ru.UsageEndTime == null) == 0)
                {
                    // Both core fields take the compute instance's CPUCores, and disk size is
                    // recorded as 0.
                    var ru = new RawUsageInfo
                    {
                        VMConfigId = vmConfigData.Id,
                        ComputeInstanceName = computeInstance.Name,
                        ComputeCores = cpuCores,
                        AllocatedCPUCores = computeInstance.CPUCores,
                        AllocatedMemoryMB = computeInstance.MemoryMB,
                        DiskSizeMB = 0,
                        UsageStartTime = DateTime.UtcNow
                    };

                    context.AddRawUsage(ru);
                    context.SaveChanges();
                }
            }

            // The cast requires the repository to be a VConnectDataContext; any other type throws
            // here and is handled by Execute's catch.
            var callLogRepository = new CallLogsRepository((Api.DataContext.VConnectDataContext)context);
            CallLogIn callLog = new CallLogIn
            {
                SubscriptionId = vmConfigData.SubscriptionId,
                CallingUserId = vmConfigData.UpdatedByUser,
                CallingMethodName = $"{vmConfigData.VMName}-VMDeployment",
                TargetResourceName = vmConfigData.VMName,
                IsError = false,
                Message = "Operation completed successfully",
                Timestamp = DateTime.Now
            };
            callLogRepository.AddCallLogData(callLog);

            return OperationResult.GetSuccess("FinishCreateOpenStackVmOp: VM Created.");
        }

        public static OperationResult OnError(string opName, IVConnectOpsProviderRepository context, IVMConfigData vmConfigData, string opMessage, string stackTrace = null, bool isRetryable = false)
        {
            // The message is prefixed here, so "Exception: boom" from operation "X" becomes "Error
            // creating VM. Operation 'X' failed. Exception: boom".
            opMessage = $"Error creating VM. Operation '{opName}' failed. {opMessage}";

            // Null-conditional access lets this log line work when the VM config was never loaded.
            EventLogLogger.LogError(
                $"Error while creating VM. Id: {vmConfigData?.Id} | Name: '{vmConfigData?.VMName}' | SubscriptionId: {vmConfigData?.SubscriptionId}.\n" +
                        $"{opMessage}\nIs Retryable error: {isRetryable}\nStackTrace:\n{stackTrace}");

            return OnErrorInternal(context, vmConfigData, ResourceConfigOperationStatus.Error, opMessage, stackTrace, isRetryable);
        }

        /// <summary>
        /// Callers get isRetryable from OnError, which defaults it to false even though this
        /// method's own default is true.
        /// </summary>
        private static OperationResult OnErrorInternal(IVConnectOpsProviderRepository context, IVMConfigData vmConfigData, ResourceConfigOperationStatus configOpStatus, string opMessage, string stackTrace = null, bool isRetryable = true)
        {
            if (vmConfigData != null)
            {
                vmConfigData.CurrentState = ResourceConfigState.Error;
                // A second prefix is added, giving for example "Deployment Error. Error creating
                // VM. Operation 'X' failed. Exception: boom".
                vmConfigData.LastOperationMessage = "Deployment Error. " + opMessage;
                vmConfigData.OperationStatus = ResourceConfigOperationStatus.Error;
                vmConfigData.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfigData.LastOperationTime = DateTime.UtcNow;
                // Saving happens only when a VM config exists; with none, only the result below is
                // produced.
                context.SaveChanges();
            }

            if (isRetryable)
            {
                return OperationResult.GetRetryableError(opMessage, null);
            }
            else
            {
                return OperationResult.GetCompletedWithError(opMessage, null);
            }
        }
    }
}

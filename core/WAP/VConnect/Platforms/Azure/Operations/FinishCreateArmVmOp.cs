/*
 * Completes a VM creation by recording usage and a call log entry, and supplies the shared failure
 * path for VM creation operations. Execute loads the VM configuration and passes it to
 * InternalExecute. On an exception, Execute calls OnError, which logs the error and marks any
 * loaded configuration as errored and failed. OnError then returns a completed-with-error result.
 * InternalExecute opens a usage record only when none is open, so a repeated run does not start a
 * second usage period.
 */
using System;
using System.Linq;
using Microsoft.Azure.Management.Compute;
using Microsoft.Azure.Management.Compute.Models;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure;
using SelbeLix.WAP.Common;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class FinishCreateArmVmOp : AbstractAzureOperation
    {
        #region Properties

        public override string OpDescription => "FinishCreateArmVmOp";

        public int VMConfigDataId { get; set; }

        public string ResourceGroupName { get; set; }
        #endregion

        #region Constructor
        public FinishCreateArmVmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }
        #endregion

        #region Other Methods

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                // Kept outside the try so OnError gets the loaded configuration, or null if
                // loading failed.
                IVMConfigData vmConfig = null;

                try
                {
                    vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    return InternalExecute(context, vmConfig);
                }
                catch (Exception ex)
                {
                    string opMessage = "Exception: " + ex.Message;

                    return OnError(OpDescription, context, vmConfig,
                        opMessage, ex.ToString(), false);
                }
            }
        }


        private OperationResult InternalExecute(IVConnectOpsProviderRepository context, IVMConfigData v)
        {
            // If no compute instance matches, instanceData is null and the next line throws;
            // Execute's catch turns that into a failed result.
            var instanceData = context.GetComputeInstances(ci => ci.Id == v.ComputeInstanceId).FirstOrDefault();
            int computeCores = instanceData.CPUCores;

            // Counts open usage records, meaning those with no end time. A record is added only on
            // a count of 0, so a rerun after a successful pass finds 1 and adds nothing.
            int ruData = context.GetRawUsagesCount(ru => ru.VMConfigId == v.Id && ru.UsageEndTime == null);
            if (ruData == 0)
            {
                // Cores and memory come from the compute instance; the disk size is stored as 0
                // and the start time in UTC.
                context.AddRawUsage(new RawUsageInfo()
                {
                    VMConfigId = v.Id,
                    ComputeInstanceName = instanceData.Name,
                    ComputeCores = computeCores,
                    AllocatedCPUCores = instanceData.CPUCores,
                    AllocatedMemoryMB = instanceData.MemoryMB,
                    DiskSizeMB = 0,
                    UsageStartTime = DateTime.UtcNow,
                    UsageEndTime = null
                });
                context.SaveChanges();
            }

            // The cast requires the repository to be a VConnectDataContext; any other
            // implementation throws InvalidCastException here.
            var callLogs = new CallLogsRepository((VConnectDataContext)context);
            var logs = new CallLogIn
            {
                SubscriptionId = v.SubscriptionId,
                CallingUserId = v.UpdatedByUser,
                CallingMethodName = $"{v.VMName}-VMDeployment",
                TargetResourceName = v.VMName,
                IsError = false,
                Message = "Operation completed successfully",
                Timestamp = DateTime.Now
            };
            callLogs.AddCallLogData(logs);
            return OperationResult.GetSuccess("FinishCreateArmVmOp: VM Created.");
        }

        /// <summary>
        /// Wraps the message, logs it and updates the configuration. For example, "Exception:
        /// timeout" from DeployArmTemplateOp becomes "Error creating VM. Operation
        /// 'DeployArmTemplateOp' failed. Exception: timeout". The stored LastOperationMessage then
        /// gains a further "Deployment Error. " prefix.
        /// </summary>
        public static OperationResult OnError(string opName, IVConnectOpsProviderRepository context, IVMConfigData v,
                 string opMessage, string stackTrace = null, bool isRetryable = false)
        {
            opMessage = $"Error creating VM. Operation '{opName}' failed. {opMessage}";

            // Null-conditional access keeps this logging working when the configuration was never
            // loaded.
            EventLogLogger.LogError(
                $"Error while creating VM. Id: {v?.Id} | Name: '{v?.VMName}' | SubscriptionId: {v?.SubscriptionId}.\n" +
                $"{opMessage}\nIs Retryable error: {isRetryable}" + $"\nStackTrace:\n{stackTrace}");

            return OnErrorInternal(context, v, ResourceConfigOperationStatus.Failed, opMessage, stackTrace, isRetryable);
        }

        private static OperationResult OnErrorInternal(IVConnectOpsProviderRepository context, IVMConfigData v,
            ResourceConfigOperationStatus configOpStatus, string opMessage, string stackTrace = null, bool isRetryable = true)
        {
            // With no loaded configuration, nothing is saved and only the result is returned.
            if (v != null)
            {
                v.CurrentState = ResourceConfigState.Error;
                v.LastOperationMessage = "Deployment Error. " + opMessage;
                v.OperationStatus = ResourceConfigOperationStatus.Failed;
                v.LastConfigUpdatedTime = DateTime.UtcNow;
                v.LastOperationTime = DateTime.UtcNow;
                context.SaveChanges();
            }

            // OnError passes false unless its caller asks otherwise, which gives a
            // completed-with-error result.
            if (isRetryable)
            {
                return OperationResult.GetRetryableError(opMessage);
            }
            else
            {
                return OperationResult.GetCompletedWithError(opMessage);
            }
        }

        #endregion
    }
}

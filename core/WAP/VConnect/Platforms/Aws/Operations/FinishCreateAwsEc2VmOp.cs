/*
 * Completes a VM creation by opening a usage record and writing a call log, and provides the error
 * handler the deploy operation also uses. Execute loads the record and runs InternalExecute,
 * sending any exception to OnError. InternalExecute adds a RawUsage row only when the compute
 * instance exists and the VM has no open usage row. OnError logs the failure and marks the record
 * as errored.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    public class FinishCreateAwsEc2VmOp : AbstractAwsEc2VmOperation
    {
        public override string OpDescription
        {
            get
            {
                return "FinishCreateAwsEc2VMOp";
            }
        }

        /// <summary>
        /// Used with SubscriptionId to load the record in Execute.
        /// </summary>
        public int VMConfigDataId { get; set; }

        public FinishCreateAwsEc2VmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                // Stays null if loading fails, and OnError then skips the record update.
                IVMConfigData v = null;
                try
                {
                    v = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    return InternalExecute(context, v); 
                }
                catch (Exception ex)
                {
                    string msg = "Exception: " + ex.Message;
                    return OnError(this.OpDescription, context, v, msg, ex.ToString());
                }
            }
        }

        private OperationResult InternalExecute(IVConnectOpsProviderRepository context, IVMConfigData v)
        {
            var ci = context.GetComputeInstances(ci1 => ci1.Id == v.ComputeInstanceId).FirstOrDefault();
            if (ci != null)
            {
                var ccores = ci.CPUCores;
                // Counting rows with no end time keeps a rerun from opening a second usage row.
                // The delete operation's PostVmDelete later closes these open rows.
                if (context.GetRawUsagesCount(ru => ru.VMConfigId == v.Id && ru.UsageEndTime == null) == 0)
                {
                    context.AddRawUsage(new RawUsageInfo()
                    {
                        VMConfigId = v.Id,
                        ComputeInstanceName = ci.Name,
                        ComputeCores = ccores,
                        AllocatedCPUCores = ci.CPUCores,
                        AllocatedMemoryMB = ci.MemoryMB,
                        DiskSizeMB = 0,
                        UsageStartTime = DateTime.UtcNow,
                        UsageEndTime = null
                    });
                    context.SaveChanges();
                }
            }

            // Log call
            var logsRepo = new CallLogsRepository((VConnectDataContext)context);
            // The call log is written whether or not a usage row was added.
            var log = new CallLogIn()
            {
                SubscriptionId = v.SubscriptionId,
                CallingUserId = v.UpdatedByUser,
                CallingMethodName = $"{v.VMName}-VMDeployment",
                TargetResourceName = v.VMName,
                IsError = false,
                Message = "Operation completed successfully",
                Timestamp = DateTime.Now,
            };
            logsRepo.AddCallLogData(log);

            return OperationResult.GetSuccess($"FinishCreateSpfVMOp: VM Created.");
        }

        /// <summary>
        /// Prefixes the message with the operation name, logs it with the stack trace, and marks
        /// the record Failed. It is non-retryable unless the caller says otherwise, and always
        /// passes its own flag past OnErrorInternal's default.
        /// </summary>
        public static OperationResult OnError(string opName, IVConnectOpsProviderRepository context, IVMConfigData v, string opMessage, string stackTrace = null,
            bool isRetryable = false)
        {
            opMessage = $"Error creating VM. Operation '{opName}' failed. {opMessage}";
            EventLogLogger.LogError($"Error while creating VM. Id: {v?.Id} | Name: '{v?.VMName}' | SubscriptionId: {v?.SubscriptionId}.\n{opMessage}\nIs Retryable error: {isRetryable}\nStackTrace:\n{stackTrace}");
            return OnErrorInternal(context, v, ResourceConfigOperationStatus.Failed, opMessage, stackTrace, isRetryable);
        }

        private static OperationResult OnErrorInternal(IVConnectOpsProviderRepository context, IVMConfigData v, ResourceConfigOperationStatus configOpStatus, string opMessage,
            string stackTrace = null, bool isRetryable = true)
        {
            // Sets the state to Error and stamps both config and operation times with the same
            // kind of UTC value before saving.
            if (v != null)
            {
                v.CurrentState = ResourceConfigState.Error;
                v.LastOperationMessage = "Deployment Error. " + opMessage;
                v.OperationStatus = configOpStatus;
                v.LastConfigUpdatedTime = DateTime.UtcNow;
                v.LastOperationTime = DateTime.UtcNow;
                context.SaveChanges();
            }

            // A retryable error lets the caller run the operation again; otherwise the result is a
            // final completed-with-error.
            if (isRetryable)
                return OperationResult.GetRetryableError(opMessage);
            return OperationResult.GetCompletedWithError(opMessage);
        }
    }
}

/*
 * Completes VM creation by starting usage metering and writing a call log entry. Execute loads the
 * VM config and runs InternalExecute, which opens a raw usage record sized from the VM's compute
 * instance unless an open one already exists, then logs the deployment and reports success. Any
 * exception is caught and routed to OnError, which marks the config as Error with CreateError
 * status and returns a non-retryable result. OnDeleteError uses the same OnErrorInternal path with
 * DeleteError status.
 */
namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    using System;
    using System.Linq;

    using SelbeLix.Operations.Common;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
    using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

    public class FinishCreateSpfVmOp : AbstractSpfVmCloudOperation
    {
        public override string OpDescription
        {
            get { return "FinishCreateSpfVMOp"; }
        }

        public int VMConfigDataId { get; set; }

        public FinishCreateSpfVmOp(
            IVConnectOpsProviderRepositoryFactory repository,
            JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            using (var context = this.RepositoryFactory.Create())
            {
                // Declared outside the try so the catch can pass it to OnError; it stays null if
                // GetVMConfig throws, and OnErrorInternal then leaves the config untouched.
                IVMConfigData v = null;
                try
                {
                    v = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);
                    return InternalExecute(context, v);
                }
                catch (Exception ex)
                {
                    var errorMsg = $"Exception: {ex.Message}";
                    return OnError(this.OpDescription, context, v, errorMsg, ex.ToString());
                }
            }
        }

        private OperationResult InternalExecute(IVConnectOpsProviderRepository context, IVMConfigData v)
        {
            var computeInstance = context
                .GetComputeInstances(ci => ci.Id == v.ComputeInstanceId)
                .FirstOrDefault();

            // Without a matching compute instance no usage record is created, but the call log and
            // success result still follow.
            if (computeInstance != null)
            {
                var cores = computeInstance.CPUCores;
                // An open record (null UsageEndTime) means usage is already being tracked, so
                // repeating this operation does not start a second one; DeleteSpfVmOp closes such
                // records when the VM is deleted.
                var isComputeAlreadySaved = context.GetRawUsagesCount(ru => ru.VMConfigId == v.Id && ru.UsageEndTime == null) > 0;

                if (!isComputeAlreadySaved)
                {
                    //Save rawusage 
                    context.AddRawUsage(new RawUsageInfo
                                        {
                                            VMConfigId = v.Id,
                                            ComputeInstanceName = computeInstance.Name,
                                            ComputeCores = cores,
                                            AllocatedCPUCores = computeInstance.CPUCores,
                                            AllocatedMemoryMB = computeInstance.MemoryMB,
                                            DiskSizeMB = 0,
                                            UsageStartTime = DateTime.UtcNow,
                                            UsageEndTime = null
                    });
                    context.SaveChanges();
                }
            }
            
            // The cast requires the repository to be a VConnectDataContext; an
            // InvalidCastException here is caught by Execute and reported through OnError.
            var docRepo = new CallLogsRepository((VConnectDataContext)context);
            var callLogData = new CallLogIn
            {
                SubscriptionId = v.SubscriptionId,
                CallingUserId = v.UpdatedByUser,
                CallingMethodName = $"{v.VMName}-VMDeployment",
                TargetResourceName = v.VMName,
                IsError = false,
                Message = "Operation completed successfully",
                Timestamp = DateTime.Now
            };

            docRepo.AddCallLogData(callLogData);
            
            return OperationResult.GetSuccess("FinishCreateSpfVMOp: VM Created.");
        }

        /// <summary>
        /// Defaults to a non-retryable result, unlike OnErrorInternal's own default of true; v may
        /// be null, and the null-conditional accesses then leave those fields empty in the log
        /// text.
        /// </summary>
        public static OperationResult OnError(string opName, IVConnectOpsProviderRepository context, IVMConfigData v, string opMessage, string stackTrace = null, bool isRetryable = false)
        {
            opMessage = $"Error creating VM. Operation '{opName}' failed. {opMessage}";
            EventLogLogger.LogError($"Error while creating VM. Id: {v?.Id} | Name: '{v?.VMName}' | SubscriptionId: {v?.SubscriptionId}.\n{opMessage}\nIs Retryable error: {isRetryable}\nStackTrace:\n{stackTrace}");
            return OnErrorInternal(context, v, ResourceConfigOperationStatus.CreateError, opMessage, stackTrace, isRetryable);
        }

        /// <summary>
        /// Prefixes the message with the operation name only, e.g. "DeleteOp: timeout", and records
        /// DeleteError instead of CreateError.
        /// </summary>
        public static OperationResult OnDeleteError(string opName, IVConnectOpsProviderRepository context, IVMConfigData v, string opMessage, string stackTrace = null, bool isRetryable = false)
        {
            opMessage = $"{opName}: {opMessage}";
            EventLogLogger.LogError($"Error while deleting VM. Id: {v?.Id} | Name: '{v?.VMName}' | SubscriptionId: {v?.SubscriptionId}.\n{opMessage}\nIs Retryable error: {isRetryable}\nStackTrace:\n{stackTrace}");
            return OnErrorInternal(context, v, ResourceConfigOperationStatus.DeleteError, opMessage, stackTrace, isRetryable);
        }

        /// <summary>
        /// When v is present, sets its state to Error, prefixes the stored message with "Deployment
        /// Error." for both create and delete failures, stamps both times and saves; isRetryable
        /// chooses between a retryable error and a completed-with-error result.
        /// </summary>
        private static OperationResult OnErrorInternal(IVConnectOpsProviderRepository context, IVMConfigData v, ResourceConfigOperationStatus configOpStatus, string opMessage, string stackTrace = null, bool isRetryable = true)
        {
            if (v != null)
            {
                v.CurrentState = ResourceConfigState.Error;
                v.LastOperationMessage = $"Deployment Error. {opMessage}";
                v.OperationStatus = configOpStatus;
                v.LastConfigUpdatedTime = DateTime.UtcNow;
                v.LastOperationTime = DateTime.UtcNow;

                context.SaveChanges();
            }

            return isRetryable
                       ? OperationResult.GetRetryableError(opMessage)
                       : OperationResult.GetCompletedWithError(opMessage);
        }
    }
}

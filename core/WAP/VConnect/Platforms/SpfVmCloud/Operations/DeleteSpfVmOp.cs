/*
 * Deletes a virtual machine through the SPF client and records the deletion locally. Execute loads
 * the VM config, stops the machine first when SPF reports it as Running, and then hands off to
 * DeleteSpfVm. When the VM has no UniqueId, SPF returns nothing, or the lookup fails with a 404,
 * SPF is skipped and the config is marked deleted directly. Marking deleted saves the status,
 * writes a call log entry and then closes open raw usage records through PostSpfVmDelete.
 */
namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    using System;
    using System.Data.Services.Client;
    using System.Linq;

    using SelbeLix.Operations.Common;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.SpfClient.Common;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
    using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;

    public class DeleteSpfVmOp : SpfVmCloudVmOperationBase
    {
        public string UserEmailId { get; set; }

        public override string OpDescription
        {
            get { return "DeleteSpfVmOp"; }
        }

        public DeleteSpfVmOp(
            IVConnectOpsProviderRepositoryFactory repository,
            JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            using (var context = this.RepositoryFactory.Create())
            {
                // The config is read outside the try, so a failure here propagates instead of
                // being treated as a missing VM.
                var v = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);
                try
                {
                    // Without a UniqueId the VM cannot be looked up in SPF, so control falls
                    // through to marking it deleted.
                    if (v.UniqueId != null)
                    {
                        SpfVirtualMachine spfVm = this.SpfClient.GetVirtualMachineById(
                            this.Connection.VmmStampId,
                            v.SubscriptionId,
                            v.UniqueId);
                        if (spfVm != null)
                        {
                            // Only the exact status "Running" triggers a stop; any other status
                            // goes straight to deletion.
                            if (spfVm.Status == "Running")
                            {
                                this.SpfClient.StopVm(
                                    Guid.Parse(this.Connection.VmmStampId),
                                    Guid.Parse(v.SubscriptionId),
                                    Guid.Parse(v.UniqueId),
                                    this.UserEmailId);
                            }

                            return DeleteSpfVm(v, this.Connection, context, this.SpfClient, this.UserEmailId);
                        }
                    }
                }
                catch (DataServiceQueryException exception)
                {
                    var isNotFoundError = false;
                    // Only a 404 on a DataServiceClientException inner exception is swallowed; any
                    // other case is rethrown by the bare throw, which keeps the original stack
                    // trace.
                    if (exception.InnerException is DataServiceClientException &&
                        ((DataServiceClientException)exception.InnerException).StatusCode == 404)
                    {
                        isNotFoundError = true;
                    }

                    if (!isNotFoundError)
                    {
                        throw;
                    }

                    // If client exception due to 404. VM doesnt exist. Mark it as deleted.
                }

                // Reached when UniqueId is null, SPF returned null, or a 404 was caught; for a VM
                // named web01 the message reads "VM Name:web01. VM doesnt seem to exist in System
                // Center."
                return MarkVmAsDeletedAndCallPostDelete(string.Format(
                    "VM Name:{1}. {0}",
                    "VM doesnt seem to exist in System Center.",
                    v.VMName), v, context);
            }
        }

        /// <summary>
        /// All three ids go through Guid.Parse, which throws FormatException on a value that is not
        /// a GUID.
        /// </summary>
        public static OperationResult DeleteSpfVm(
            IVMConfigData v,
            SpfVmCloudConnection connection,
            IVConnectOpsProviderRepository context,
            ICASpfClient spfClient,
            string userName)
        {
            var response = spfClient.DeleteVm(
                Guid.Parse(connection.VmmStampId),
                Guid.Parse(v.SubscriptionId),
                Guid.Parse(v.UniqueId),
                userName);
            // A null response counts as failure; a non-null one means the delete was started, and
            // its JobId is put into the success message.
            if (response != null)
            {
                return MarkVmAsDeletedAndCallPostDelete(
                        string.Format(
                            "{0} VM Name:{1}. Request Id:{2}.",
                            "Successfully initiated delete.",
                            v.VMName,
                            response.JobId),
                        v,
                        context);
            }

            var msg = string.Format("{0} VM Name:{1}.", "Failed deleting.", v.VMName);

            EventLogLogger.LogWarning(msg);

            // On failure the VM's CurrentState is left as it was, only DeleteError is recorded,
            // and a retryable error is returned instead of a completed one.
            v.OperationStatus = ResourceConfigOperationStatus.DeleteError;
            v.LastOperationMessage = msg;
            v.LastOperationTime = DateTime.UtcNow;
            UpdateStatus(v, context, msg, ResourceConfigOperationStatus.DeleteError);
            context.SaveChanges();

            return OperationResult.GetRetryableError(msg);
        }

        /// <summary>
        /// UpdateStatus also moves CurrentState to Deleted; the config is saved before the call log
        /// and usage records are written.
        /// </summary>
        private static OperationResult MarkVmAsDeletedAndCallPostDelete(string msg, IVMConfigData v, IVConnectOpsProviderRepository context)
        {
            EventLogLogger.LogInfo(msg);

            v.OperationStatus = ResourceConfigOperationStatus.DeleteCompleted;
            v.LastOperationMessage = msg;
            v.LastOperationTime = DateTime.UtcNow;
            UpdateStatus(v, context, msg, ResourceConfigOperationStatus.DeleteCompleted, ResourceConfigState.Deleted);
            context.SaveChanges();

            // The cast requires the repository to be a VConnectDataContext, otherwise
            // InvalidCastException is thrown.
            var docRepo = new CallLogsRepository((VConnectDataContext)context);
            var callLogData = new CallLogIn
            {
                TrackingId = Guid.NewGuid().ToString(),
                SubscriptionId = v.SubscriptionId,
                CallingUserId = v.UpdatedByUser,
                CallingMethodName = $"{v.VMName}-VMDeletion",
                TargetResourceName = v.VMName,
                IsError = false,
                Message = "Operation completed successfully",
                Timestamp = DateTime.Now
            };

            docRepo.AddCallLogData(callLogData);
            PostSpfVmDelete(v, context);

            return OperationResult.GetSuccess(msg, null);
        }

        /// <summary>
        /// Closes each raw usage record for the VM that has no UsageEndTime by stamping the current
        /// UTC time; the zero and multiple cases are only logged, and every match is still closed.
        /// </summary>
        private static void PostSpfVmDelete(IVMConfig vm, IVConnectOpsProviderRepository context)
        {
            vm.CurrentState = ResourceConfigState.Deleted;

            var rawUsageData = context
                .GetRawUsages()
                .Where(ru => ru.VMConfigId == vm.Id && !ru.UsageEndTime.HasValue).ToList();

            if (rawUsageData.Count == 0)
            {
                EventLogLogger.LogWarning($"No last RawUsage record found for VMConfig {vm.Id}");
            }
            else if (rawUsageData.Count > 1)
            {
                EventLogLogger.LogWarning($"More than one RawUsage record found with endtime as null, for VMConfig {vm.Id}");
            }

            foreach (var ru in rawUsageData)
            {
                ru.UsageEndTime = DateTime.UtcNow;
            }

            context.SaveChanges();
        }

        /// <summary>
        /// The state text is captured before any change, so moving a Running VM to Deleted gives
        /// "In State: Running. Moving to State: Deleted"; when currentState is null or already
        /// equal, only the current state is named.
        /// </summary>
        public static void UpdateStatus(
            IVMConfigData v,
            IVConnectOpsProviderRepository context,
            string opMessage,
            ResourceConfigOperationStatus currentStatus,
            ResourceConfigState? currentState = null,
            bool isError = false,
            string stackTrace = null)
        {
            var opStatusMessage = "Moving to opState: " + currentStatus.ToString();
            var stateMessage = "In State: " + v.CurrentState.ToString();
            v.OperationStatus = currentStatus;
            if (currentState.HasValue && v.CurrentState != currentState.Value)
            {
                v.CurrentState = currentState.Value;
                stateMessage = stateMessage + ". Moving to State: " + currentState.Value.ToString();
            }

            var message = string.Format("{0}. {1}. {2}", opMessage, opStatusMessage, stateMessage);
            context.UpdateVMConfigLastOperation(v, message, stackTrace, null, "INFO", null);
        }
    }
}

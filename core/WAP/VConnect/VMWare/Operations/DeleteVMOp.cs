/*
 * Deletes a VMware virtual machine and keeps its config record, IP allocation and call log in
 * step. Execute loads the VM config and hands it to the static CallDeleteVm. CallDeleteVm resolves
 * the vSphere connection, marks the delete as in progress, then either takes a shortcut for a VM
 * with no folder placement or runs the OnDeleteVM script. GetOperationResult shapes the script
 * outcome into the result. After a success, a call log entry is written and PostVMDelete runs.
 * After a failure, OnFailure can adjust the status. Cleanup messages from either path are appended
 * to the result as warnings.
 */
using System;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Common;

namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    public class DeleteVMOp : AbstractVCenterOperation
    {
        public DeleteVMOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override string OpDescription { get; } = "Deletes a virtual machine from cloud";

        public int VMConfigDataId { get; set; }
        public string SubscriptionId { get; set; }

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                IVMConfigData vmConfig = null;
                try
                {
                    // If no config is found, the null dereference on the next line is caught below
                    // and returned as completed-with-error.
                    vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    return CallDeleteVm(RepositoryFactory, context, vmConfig, vmConfig.UpdatedByUser, true);
                }
                catch (Exception ex)
                {
                    return OperationResult.GetCompletedWithError("Error occurred:" + ex.Message, ex.ToString());
                }
            }
        }

        /// <summary>
        /// The userName argument only fills CallingUserId in the success call log. When
        /// isCallDeleteFailed is false, a failed script skips OnFailure and is handled only through
        /// GetOperationResult.
        /// </summary>
        public static OperationResult CallDeleteVm(IVConnectOpsProviderRepositoryFactory repository, IVConnectOpsProviderRepository context, IVMConfigData vmConfig, string userName = null, bool isCallDeleteFailed = true)
        {
            string message;

            var vSphereConnectionData = context.GetVSphereConnection(vmConfig.ConnectionId);
            // A missing connection returns before any status change, so the config keeps its
            // previous state.
            if (vSphereConnectionData == null)
            {
                string message1 = "Failed to get VSphere Connection data. Connection Id:" + vmConfig.ConnectionId;
                EventLogLogger.LogError(message1);
                return OperationResult.GetCompletedWithError(message1);
            }
            // Runtime data is read before the delete so PostVMDelete can still use it afterwards.
            var vmRuntimeData = context.GetVMRuntimeData(vmConfig.Id);

            vmConfig.UpdateStatus(context, string.Empty, ResourceConfigOperationStatus.DeleteInProgress, null, false);

            // With neither folder custom property set, the VM is treated as absent: it is marked
            // Deleted and its IP is released without running the script.
            if (string.IsNullOrEmpty(vmConfig.GetCustomProperty(PlatformConstants.CustomPropertyInFoldername)) && string.IsNullOrEmpty(vmConfig.GetCustomProperty(PlatformConstants.CustomPropertyNetworkFoldername)))
            {
                message = "VM is already deleted";
                vmConfig.UpdateStatus(context, message, ResourceConfigOperationStatus.DeleteSuccess, ResourceConfigState.Deleted, true);
                IpAddressPoolsService.DeAllocateIP(context, vmConfig.Id);
                return OperationResult.GetSuccess(message);
            }
            var subs = context.GetSubscriptionData(vmConfig.SubscriptionId);
            var vSphereVmLocation = new VConnect.DataContracts.VM.VMwareVMLocation(vmConfig, subs);
            string uniqueId = null;
            if (!string.IsNullOrEmpty(vmConfig.UniqueId))
            {
                // UniqueId must have at least three colon-separated segments, and the third one is
                // used; for example, "a:b:c" gives "c".
                uniqueId = vmConfig.UniqueId.Split(':')[2];
            }
            var deleteVm = new OnDeleteVM(vSphereConnectionData, vSphereVmLocation, vmConfig.SubscriptionId, vmConfig.VMName, uniqueId);

            // This cast requires the factory passed in to also implement
            // IVConnectRepositoryFactory.
            var result = ((IVConnectRepositoryFactory)repository).ExecuteScriptOperation<ScriptResult>(deleteVm, context.GetAdditionalSettings(), scriptTimeout);

            // The result is built before branching, so each later warning is appended to the same
            // message.
            var opResult = GetOperationResult(result, vmConfig, context, "DeleteVM");
            if (result.IsSuccess)
            {
                // The call log repository needs the context to be the concrete
                // VConnectDataContext.
                var callLogRepository = new CallLogsRepository((VConnectDataContext)context);
                var data = new CallLogIn
                {
                    TrackingId = Guid.NewGuid().ToString(),
                    SubscriptionId = vmConfig.SubscriptionId,
                    CallingUserId = userName,
                    CallingMethodName = string.Format(CallLogOperationNames.DeleteVM, vmConfig.VMName),
                    TargetResourceName = vmConfig.VMName,
                    IsError = false,
                    Message = "VM deleted successfully",
                    Timestamp = DateTime.Now
                };
                callLogRepository.AddCallLogData(data);

                // A non-empty message from PostVMDelete is reported as a warning and does not fail
                // the operation.
                message = new DeleteVMHelper().PostVMDelete(vmConfig, vmRuntimeData, result.Message, context);
                if (!string.IsNullOrEmpty(message))
                {
                    opResult.ResultMessage += " . Warning: " + message;
                }
            }
            else
            {
                if (isCallDeleteFailed)
                {
                    message = OnFailure(vmConfig, result, context);
                    if (!string.IsNullOrEmpty(message))
                    {
                        opResult.ResultMessage += " . Warning: " + message;
                    }
                }
            }
            return opResult;
        }

        /// <summary>
        /// A script message starting with "DELETE PRE-IN-PROGRESS:" counts as a successful delete,
        /// so the VM is marked Deleted and its IP is released. Any other failure sets DeleteFailed,
        /// passes a null state, and logs a warning only when exception text is present. The
        /// returned message becomes the caller's warning.
        /// </summary>
        private static string OnFailure(IVMConfigData config, ExecutionTaskResult result, IVConnectOpsProviderRepository offerRepository)
        {
            var resultMessage = result.Message;
            string message;
            if (resultMessage != null && resultMessage.StartsWith("DELETE PRE-IN-PROGRESS:"))
            {
                message = "Delete is in progress. " + resultMessage;
                config.UpdateStatus(offerRepository, message, ResourceConfigOperationStatus.DeleteSuccess, ResourceConfigState.Deleted, true);
                IpAddressPoolsService.DeAllocateIP(offerRepository, config.Id);
            }
            else
            {
                message = $"Delete failed. Error: {resultMessage}";
                config.UpdateStatus(offerRepository, message, ResourceConfigOperationStatus.DeleteFailed, null, true);
                if (!string.IsNullOrEmpty(result.Exception))
                {
                    EventLogLogger.LogWarning($"Delete vm '{config.VMName}' Failed. VmId='{config.Id}' SubscriptionId='{config.SubscriptionId}' Error= '{message}' , Exception = '{result.Exception}'");
                }
            }

            return message;
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// On failure, the step name is folded into the message. For example, "DeleteVM" with
        /// script message "timeout" gives "DeleteVM: Failed step: Dst_VM_DELETE_DESTINATION_VM.
        /// Error:timeout". That message goes to OnDeleteError together with the exception text and
        /// the retryable flag.
        /// </summary>
        private static OperationResult GetOperationResult(ExecutionTaskResult result, IVMConfigData vmConfig, IVConnectOpsProviderRepository opsProviderRepository, string operationName)
        {
            if (!result.IsSuccess)
            {
                var message = $"{operationName}: Failed step: Dst_VM_DELETE_DESTINATION_VM. Error:{result.Message}";
                return FinishCreateVMOp.OnDeleteError("Deletes a virtual machine from cloud", opsProviderRepository, vmConfig, message, result.Exception, result.IsRetryable);
            }
            return OperationResult.GetSuccess(result.Message);
        }
    }

}

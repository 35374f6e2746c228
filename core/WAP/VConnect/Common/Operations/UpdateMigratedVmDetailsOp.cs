/*
 * Moves a VM configuration record from one subscription and resource group to another after a
 * migration, then refreshes its vSphere details. Execute loads the record under the old
 * SubscriptionId and VMConfigDataId and passes it to the instance Finish. That method reassigns
 * the record, looks the VM up in vSphere using the new subscription's placement settings, stores
 * folder and path properties, saves, and writes a success call log. Failures become error results
 * and status updates rather than exceptions.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.VMWare.Operations;
using System;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SimpleClient;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SimpleClient.Providers;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class UpdateMigratedVmDetailsOp : AbstractVCenterOperation
    {
        public UpdateMigratedVmDetailsOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        /// <summary>
        /// Passed as the operation name when Execute reports an error through
        /// FinishCreateVMOp.OnError.
        /// </summary>
        public override String OpDescription
        {
            get
            {
                return "Updating Migrated VMs Details";
            }
        }

        private int vmConfigDataId;

        public int VMConfigDataId
        {
            get
            {
                return vmConfigDataId;
            }
            set
            {
                vmConfigDataId = value;
            }
        }

        /// <summary>
        /// The subscription the record belongs to before migration; it is used only to load the
        /// record.
        /// </summary>
        private string subscriptionId;

        public string SubscriptionId
        {
            get
            {
                return subscriptionId;
            }
            set
            {
                subscriptionId = value;
            }
        }

        private string newSubscriptionId;

        public string NewSubscriptionId
        {
            get
            {
                return newSubscriptionId;
            }
            set
            {
                newSubscriptionId = value;
            }
        }

        private long newResourceGroupId;

        public long NewResourceGroupId
        {
            get
            {
                return newResourceGroupId;
            }
            set
            {
                newResourceGroupId = value;
            }
        }

        public override OperationResult Execute()
        {
            // The repository is disposed when Execute returns, so both Finish methods work within
            // this one repository lifetime.
            using (var repo = RepositoryFactory.Create())
            {
                // Declared outside the try so the error path can still pass it on; it stays null
                // if GetVMConfig throws.
                IVMConfigData vmConfig = null;
                try
                {
                    vmConfig = repo.GetVMConfig(SubscriptionId, VMConfigDataId);

                    return Finish(repo, vmConfig);
                }
                catch (Exception exc)
                {
                    var message = "Error while Updating Migrated VM Details - " + exc.Message;
                    return FinishCreateVMOp.OnError(OpDescription, repo, vmConfig, message, exc.ToString(), false);
                }
            }
        }

        private OperationResult Finish(IVConnectOpsProviderRepository repo, IVMConfigData vmConfigDataObject)
        {
            OperationResult returnValue;
            try
            {
                // If GetVMConfig returned null, this dereference throws; the static Finish then
                // skips the status update because of its null check.
                var connData = repo.GetVSphereConnection(vmConfigDataObject.ConnectionId);
                var subscriptionData = repo.GetSubscriptionData(NewSubscriptionId);
                // The record is reassigned before logging, so with SubscriptionId "A" and
                // NewSubscriptionId "B" the call log entry carries "B".
                vmConfigDataObject.SubscriptionId = NewSubscriptionId;
                vmConfigDataObject.ResourceGroupId = NewResourceGroupId;

                // The VM is searched for under the new subscription's resource pool and folders.
                var vmLocationInfo = new VMwareVMLocation(subscriptionData.ResourcePoolName, subscriptionData.FolderName, subscriptionData.RootFolderPathForVMFolders);
                var result = new VSphereClient(connData, vmLocationInfo, null).GetVMInfo(vmConfigDataObject.VMName, vmConfigDataObject.UniqueId, true);
                // A failed lookup does not end the operation: runtime data and VM path are left as
                // they were, and the folder properties below are still written.
                if(result.IsSuccess)
                {
                    VMInfo vmInfo = result.GetResult<VMInfo>();
                    VirtualMachinesService.UpdateVMRuntimeData(repo, vmInfo, vmConfigDataObject);
                    String anchorOrPath = vmInfo.VMPathName;
                    // The VM path property is only set when vSphere reports a non-empty path.
                    if (!String.IsNullOrEmpty(anchorOrPath))
                    {
                        vmConfigDataObject.SetCustomProperty(VMProvisionExtensions.CUSTOM_PROP_VMPATH, vmInfo.VMPathName, false, null);
                    }
                }
                vmConfigDataObject.SetCustomProperty(VMProvisionExtensions.CUSTOM_PROP_FOLDERNAME, subscriptionData.FolderName, false, null);
                vmConfigDataObject.SetCustomProperty(VMProvisionExtensions.CUSTOM_PROP_ROOT_FOLDERPATHFORVMFOLDERS, subscriptionData.RootFolderPathForVMFolders, false, null);
                // This save stores the reassignment before the call log is built, so a failure in
                // the logging step leaves the migration already saved.
                repo.SaveChanges();

                // The cast succeeds only when the repository object is itself a
                // VConnectDataContext; otherwise it throws into the catch below.
                var callLogsRepo = new CallLogsRepository((VConnectDataContext)(object)repo);
                var callLogData = new CallLogIn
                {
                    SubscriptionId = vmConfigDataObject.SubscriptionId,
                    CallingUserId = "VConnect Ops API",
                    CallingMethodName = String.Format("Update VM details Operation succeeded for - '{0}'", vmConfigDataObject.VMName),
                    TargetResourceName = vmConfigDataObject.VMName,
                    IsError = false,
                    Message = "VM is successfully provisioned.",
                    Timestamp = DateTime.Now,
                };
                callLogsRepo.AddCallLogData(callLogData);
                repo.SaveChanges();

                returnValue = OperationResult.GetSuccess("Finished updating Migrated VM details Successfully.", null);
            }
            catch (Exception exc)
            {
                var message = "Error while Updating Migrated VM Details - " + exc.Message;
                // This overload's return value is not used; its effect here is the Error status
                // update on the record, while the caller gets a completed-with-error result.
                Finish(repo, vmConfigDataObject, ResourceConfigOperationStatus.Error, message, null, true);
                returnValue = OperationResult.GetCompletedWithError(message, exc.ToString(), null);
            }
            return returnValue;
        }

        private static OperationResult Finish(IVConnectOpsProviderRepository repo, IVMConfigData vmConfigDataObject, ResourceConfigOperationStatus resourceConfigOperationStatus, string reason, string exceptionInfo, bool retry)
        {
            if(vmConfigDataObject != null)
            {
                vmConfigDataObject.UpdateStatus(repo, reason, resourceConfigOperationStatus, ResourceConfigState.Error, true, exceptionInfo);
            }

            // The reason becomes the message of either a retryable error or a completed-with-error
            // result.
            if(retry)
            {
                return OperationResult.GetRetryableError(reason, null, null);
            }
            else
            {
                return OperationResult.GetCompletedWithError(reason, null, null);
            }
        }
    }
}

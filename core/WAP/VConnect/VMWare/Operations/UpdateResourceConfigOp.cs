/*
 * Loads the VM config, sets its status and state according to the update id, then saves once. A
 * missing config or an unknown id returns completed with error and saves nothing.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    /// <summary>
    /// Records the end of a vCenter deployment on the VM's configuration: update id 105 (deploy)
    /// marks the VM created and active, 103 (delete) marks it deleted.
    /// </summary>
    public class UpdateResourceConfigOp : AbstractVCenterOperation
    {
        public UpdateResourceConfigOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override string OpDescription => CAConstants.OperationDescription_SuccessAndFinishUp;

        public int VMConfigDataId { get; set; }
        public string SubscriptionId { get; set; }
        /// <summary>
        /// Compared exactly and case-sensitively with CAConstants.Msg_105 and Msg_103; null matches
        /// neither and goes to the default branch.
        /// </summary>
        public string UpdateId { get; set; }

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                // There is no try block here, so an exception from the repository leaves Execute
                // instead of becoming a completed-with-error result.
                var vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                if (vmConfig == null)
                {
                    return OperationResult.GetCompletedWithError($"{OpDescription}: VM config {VMConfigDataId} was not found.");
                }
                switch (UpdateId)
                {
                    case CAConstants.Msg_105:
                        vmConfig.UpdateStatus(context, "VM deployed.", ResourceConfigOperationStatus.VMCreationCompleted, ResourceConfigState.Active);
                        break;
                    case CAConstants.Msg_103:
                        vmConfig.UpdateStatus(context, "VM deleted.", ResourceConfigOperationStatus.DeleteSuccess, ResourceConfigState.Deleted);
                        break;
                    default:
                        // Returning here skips SaveChanges, so an unknown id changes nothing in
                        // the store.
                        return OperationResult.GetCompletedWithError($"{OpDescription}: unknown update id '{UpdateId}'.");
                }
                context.SaveChanges();
                return OperationResult.GetSuccess($"VM '{vmConfig.VMName}' updated ({UpdateId}).");
            }
        }
    }
}

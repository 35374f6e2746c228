/*
 * Resolves the approval tier a request should use as this activity's string result, or null when
 * approval steps should be skipped. The incoming tier is first translated by the
 * ApprovalTierMapProvider extension. It is then checked against the tier list returned by the
 * admin client. Finally, the routing service's approval matrix for that tier is inspected for
 * participants.
 */
using System;
using System.Activities;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using SelbeLix.WAP.VConnect.Workflows.Activities.Providers;
using Trisul.Workflows.Contracts.Providers;

namespace SelbeLix.WAP.VConnect.Workflows.Activities.Approval
{
    /// <summary>
    /// Applies RMS approval tier translation, verifies that the tier name exists in the Admin DB.
    /// Return null if associated approvalMatrix defines no participants
    /// </summary>
    public sealed class AssignApprovalTier : CodeActivity<string>
    {
        #region -- Arguments --

        public InArgument<string> Tier { get; set; }
        public InArgument<SubmittedRequestFormDetails> RequestForm { get; set; }
        public InArgument<string> VConnectApiConnectionName { get; set; }

        protected override string Execute(CodeActivityContext context)
        {
            var tier = Tier.Get(context);
            var requestForm = RequestForm.Get(context);

            // The provider falls back to the raw tier when its delegate yields null; e.g. tier
            // "Manager" for a user with business unit "Sales" becomes "Sales-Manager" under the
            // business-unit delegate.
            var requestFormTier = context.GetExtension<ApprovalTierMapProvider>().GetApprovalTier(requestForm, tier);

            var vConnectClientProvider = VConnectClientProvider.GetVConnectClientProvider(context, VConnectApiConnectionName);
            // Blocks on the asynchronous call; a failed request surfaces here as an
            // AggregateException.
            var approvalTiers = vConnectClientProvider.GetAdminClient().GetApprovalTiers().Result;
            if (!approvalTiers.Contains(requestFormTier))
            {
                requestFormTier = null;
                Result.Set(context, requestFormTier);
                return requestFormTier;
            }

            var approvalMatrix = context.GetExtension<IRoutingService>().GetApprovalMatrix(requestFormTier);

            // A null matrix or a null participant list makes this comparison false, so the tier is
            // kept; only an explicitly empty list yields null.
            if (approvalMatrix?.Participants?.Count == 0)
            {
                // if participants count is zero skip approval steps
                requestFormTier = null;
            }

            Result.Set(context, requestFormTier);
            return requestFormTier;
        }

        #endregion
    }
}

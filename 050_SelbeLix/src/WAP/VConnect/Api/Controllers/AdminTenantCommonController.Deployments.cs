using System;
using System.Linq;
using System.Web;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// What the admin's DeploymentsController takes from its base: the messages it leaves on a
    /// deployment or VM config, and the approval of a deployment request.
    /// </summary>
    public abstract partial class AdminTenantCommonController
    {
        public const string ApprovedByAdmin = "Approved by admin";
        public const string CancelledByUser = "Cancelled by user";
        public const string RetryDeployment = "Deployment retried";

        /// <summary>
        /// Marks the request approved; one set to deploy on approval is deployed at once and its
        /// deployment returned, otherwise null.
        /// </summary>
        protected DeploymentInfoOut ApproveDeploymentRequest(long deploymentRequestId)
        {
            using (var context = GetDataContext())
            {
                var deploymentRequest = context.DeploymentRequests.SingleOrDefault(d => d.Id == deploymentRequestId);
                if (deploymentRequest == null)
                {
                    throw new ApplicationException(string.Format("Failed to approve Deployment Request. Deployment Request Id:{0} is not found", deploymentRequestId));
                }
                deploymentRequest.Status = DeploymentRequestStatus.Approved;
                context.SaveChanges();
                if (!deploymentRequest.IsAutoDeployOnApproval) return null;
            }
            var userId = SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current).UserId;
            return CreateDeploymentInfoOut(DeployApprovedDeploymentRequest(null, new DeployDeploymentRequestInput { DeploymentRequestId = deploymentRequestId }, userId));
        }
    }
}

using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// What the admin's DeploymentsController takes from its base: the messages it leaves on a
    /// deployment or VM config, and the approval of a deployment request; and the call of this API
    /// that an approved workflow request makes (AdminTenantCommonController.ApprovedDeployments).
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
                // One deployed at once goes from waiting to deploying (DeployApprovedDeploymentRequest
                // deploys a manifest request only while it waits for approval).
                if (!deploymentRequest.IsAutoDeployOnApproval)
                {
                    deploymentRequest.Status = DeploymentRequestStatus.Approved;
                    context.SaveChanges();
                    return null;
                }
            }
            var userId = SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current).UserId;
            return CreateDeploymentInfoOut(DeployApprovedDeploymentRequest(null, new DeployDeploymentRequestInput { DeploymentRequestId = deploymentRequestId }, userId));
        }

        /// <summary>
        /// Posts the value as JSON to a path of this API, as the caller signed in, and reads the answer.
        /// </summary>
        protected async Task<T> PostAsJsonAsync<T>(string name, object value, string path)
        {
            var root = new Uri(Request.RequestUri, RequestContext.VirtualPathRoot.TrimEnd('/') + "/");
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = Request.Headers.Authorization;
                var response = await client.PostAsJsonAsync(new Uri(root, path), value);
                if (!response.IsSuccessStatusCode)
                {
                    throw new ApplicationException(string.Format("{0}: {1} answered {2}", name, path, (int)response.StatusCode));
                }
                return await response.Content.ReadAsAsync<T>();
            }
        }
    }
}

using System.Data.Entity;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Administrator operations (discovery jobs, assessments) stored as system-created deployment
    /// requests that deploy at once.
    /// </summary>
    public abstract partial class AdminTenantCommonController
    {
        // Inputs of the operations on one discovered resource of a platform connection.
        protected const string discoveredResourceIdPropName = "DiscoveredResourceId";
        protected const string platformConnectionIdPropName = ConnectionOperation.ConnectionIdParamKey;

        /// <summary>
        /// The request's deployment; a system-created request that deploys on approval gets it
        /// queued here when it has none yet.
        /// </summary>
        protected DeploymentData GetDeploymentByRequestId(long deploymentRequestId)
        {
            using (var context = GetDataContext())
            {
                var request = context.DeploymentRequests.Include(r => r.Deployment).Single(r => r.Id == deploymentRequestId);
                if (request.Deployment == null && request.IsAutoDeployOnApproval && request.CreatedBy == VConnectConstants.DefaultSystemAdmin)
                {
                    QueueDeployment(context, request);
                }
                return request.Deployment;
            }
        }

        /// <summary>
        /// Queues the deployment of the stored request (once) and returns it as a long-running job.
        /// </summary>
        protected LongRunningJobInfo ExecuteDeployment(long deploymentRequestId)
        {
            DeploymentData deployment;
            using (var context = GetDataContext())
            {
                var request = context.DeploymentRequests.Include(r => r.Deployment).Single(r => r.Id == deploymentRequestId);
                deployment = request.Deployment ?? QueueDeployment(context, request);
            }
            return new LongRunningJobInfo { JobId = deployment.DeploymentId.ToString(), DeploymentId = deployment.DeploymentId };
        }

        private static DeploymentData QueueDeployment(VConnectDataContext context, DeploymentRequestData request)
        {
            var json = request.IsEncrypted ? DataProtector.Unprotect(request.DeploymentTemplateJson, VConnectConstants.VMDeploymentEncryptionDesc) : request.DeploymentTemplateJson;
            var deployment = new DeploymentData(json.DeserializeJson<DeploymentInfo>()) { DeploymentRequestId = request.Id, Status = DeploymentStatus.Created };
            request.Deployment = context.Deployments.Add(deployment);
            request.Status = DeploymentRequestStatus.Deploying;
            context.SaveChanges();
            return request.Deployment;
        }
    }
}

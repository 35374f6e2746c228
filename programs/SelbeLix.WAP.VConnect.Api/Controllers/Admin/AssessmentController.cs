/*
 * Starts an assessment job for one discovered resource through an admin endpoint.
 * CreateAssessmentJob loads the resource from a repository and builds deployment data when the
 * resource is an IIS website. It then records an assessment deployment request in that same
 * repository, starts it and returns the deployment id. CreateDeployDataForWebsite supplies that
 * data from a two-item template: a discovery operation followed by an assessment operation. An
 * unknown id or any other resource type ends in an ApplicationException before any request is
 * recorded.
 */
using System;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using System.Collections.Generic;
using SelbeLix.Operations.Common;
using System.IO;
using SelbeLix.WAP.VConnect.Platforms.WindowsServer.Operations;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Platforms.WindowsServer;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers.Admin
{
    public class AssessmentController : AdminTenantCommonController
    {
        public AssessmentController()
            : base(true) {}

        [ActionName("CreateAssessmentJob")]
        [HttpPost]
        public long CreateAssessmentJob([FromUri] long discoveredResourceId)
        {
            // The repository stays open until the method returns, so the lookup and the request
            // insert below both run against it before it is disposed.
            using (var repo = RepositoryFactory.Create())
            {
                var discRes = repo.GetDiscoveredResource(discoveredResourceId);
                if (discRes == null)
                {
                    throw new ApplicationException(string.Format(Resources.Strings.Exceptions_DisoveredResourceCouldNotBeFound, discoveredResourceId));
                }

                IDeploymentData deployData = null;

                // Only IIS websites have a template here; every other ResourceType is rejected
                // rather than left with null deployment data.
                if (discRes.ResourceType == ResourceConfigType.IISWebsite)
                    {
                    deployData = CreateDeployDataForWebsite(discRes, repo);
                    }
                else
                {
                    throw new ApplicationException(string.Format(Resources.Strings.Exceptions_AssessmentForResourceTypeNotSupported,(discRes.ResourceType.ToString())));
                }

                // The cast requires the factory to hand back a VConnectDataContext; any other
                // repository type throws InvalidCastException here.
                long deploymentRefId = InsertDeploymentRequest((VConnectDataContext)repo, deployData, RequestType.AssessmentRequest, true, true, null, null);

                // ExecuteDeployment receives only the id, so the request must be inserted first
                // for the job to find it.
                LongRunningJobInfo jobInfo = ExecuteDeployment(deploymentRefId);
                return jobInfo.DeploymentId;
           }
        }

        /// <summary>
        /// Both template items name IISWebsiteOperationsProvider, allow one retry attempt and carry
        /// the resource id and platform connection id as strings. The assessment item additionally
        /// gets the storage root, and the resulting template is converted into the deployment data
        /// that is returned.
        /// </summary>
        static IDeploymentData CreateDeployDataForWebsite(IDiscoveredResourceData aDiscoveredResource, IVConnectRepository repo)
        {  
            //build template
            string userName = SelbeLix.Api.SelbeLixApi.GetCurrentUserName(HttpContext.Current);
            var tempItems = new List<OperationTemplateItem>();
        
            // Added to the list before the assessment item, so the discovery operation comes first
            // in the template.
            var tempItemDiscover = new OperationTemplateItem()
            {
                Name = typeof(DiscoverIISWebsiteConfigOp).Name,
                Desc = typeof(DiscoverIISWebsiteConfigOp).Name,
                Label = typeof(DiscoverIISWebsiteConfigOp).Name,
                MaxRetryAttempts = 1,
                Type = OperationTemplateItemType.Operation,
                Provider = typeof(IISWebsiteOperationsProvider).Name,
                Params = new JsonParameters()	
			    {
                    { discoveredResourceIdPropName, aDiscoveredResource.Id.ToString() },
				   { platformConnectionIdPropName , aDiscoveredResource.PlatformConnectionId.ToString()}
				   }
            };
            tempItems.Add(tempItemDiscover);

            // The storage root is resolved under the application's base directory, so it follows
            // wherever the API is hosted.
            string assesmentStorageRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, VConnectConstants.AssessmetStorage);
     
            var tempItemAssess = new OperationTemplateItem()
            {
                Name = typeof(AssessIISWebsiteOp).Name,
                Desc = typeof(AssessIISWebsiteOp).Name,
                Label = typeof(AssessIISWebsiteOp).Name,
                MaxRetryAttempts = 1,
                Type = OperationTemplateItemType.Operation,
                Provider = typeof(IISWebsiteOperationsProvider).Name,
                Params = new JsonParameters()	
			    {
                   { discoveredResourceIdPropName, aDiscoveredResource.Id.ToString() },
				   { platformConnectionIdPropName , aDiscoveredResource.PlatformConnectionId.ToString()},
				   { AssessIISWebsiteOp.assessmentRootPath , assesmentStorageRoot}
				}
            };
            tempItems.Add(tempItemAssess);

            string tempName = string.Format(Resources.Strings.Labels_ReDiscoveryJobForSpecificResource, (aDiscoveredResource.ResourceName));

            var template = new SelbeLix.Operations.Common.AdminOperationTemplate(userName, tempName, tempItems, null, true, null, null);

            return template.GetDeploymentData();
        }

    }
}

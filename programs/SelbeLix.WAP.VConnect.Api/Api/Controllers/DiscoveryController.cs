using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using SelbeLix.WAP.Common;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Operations;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations;
using SelbeLix.WAP.VConnect.Platforms.SqlServer;
using SelbeLix.WAP.VConnect.Platforms.WindowsServer;
using SelbeLix.WAP.VConnect.Platforms.WindowsServer.Operations;
using SelbeLix.WAP.VConnect.Platforms.WapWebsites;
using SelbeLix.WAP.VConnect.Platforms.WapWebsites.Operations;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.Api.Controllers
{
    public class DiscoveryController : AdminTenantCommonController
    {

        private SqlOperationsRepository _sqlRepo;
        private DeploymentDataService _service;

        public DiscoveryController()
            : base(true)
        {
        }

        private SqlOperationsRepository GetSqlRepository()
        {
            // Lazily creates the repository and caches it for the lifetime of this controller
            // instance.
            return _sqlRepo ?? (_sqlRepo = new SqlOperationsRepository(RepositoryFactory));
        }

        private DeploymentDataService GetDataService()
        {
            // Built on the same cached repository, so both share one SqlOperationsRepository.
            return _service ?? (_service = new DeploymentDataService(GetSqlRepository()));
        }

        /// <summary>
        /// Create and queue a discovery job including a list of platform-specific discovery operations
        /// </summary>
        /// <param name="input">Should have at least 1 config</param>
        /// <returns>The discovery job request</returns>
        [ActionName("CreateDiscoveryJob"), HttpPost]
        public DiscoveryJobOut CreateDiscoveryJob(DiscoveryJobInput input)
        {
            // Rejects null input, a null config list and an empty list alike, since a job with no
            // discovery operations would only start and complete. The exception is raised before
            // any database row is written.
            if (input?.Configs?.Any() != true)
                throw new ArgumentNullException(Strings.DiscoveryConfigIsNull);

            // Get name of current user:
            var currentUser = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            // Create discovery job registered into the database:
            using (var db = RepositoryFactory.Create())
            {
                // The job is saved before the operations are built because its generated Id is
                // needed as a parameter for every template item and in the deployment name.
                var jobData = new DiscoveryJobData
                {
                    CreatedDate = DateTime.UtcNow,
                    SubmittedByUser = currentUser,
                };
                jobData.SetDiscoveryJobConfigs(input.Configs);
                var job = db.AddDiscoveryJob(jobData);

                // Template of tasks for the admin operation running the discovery:
                var operationTemplateItems = new List<OperationTemplateItem>();

                // Marks the start of the discovery job
                var startItem = new OperationTemplateItem
                {
                    Name = typeof(UpdateDiscoveryJobStartOp).Name,
                    Desc = typeof(UpdateDiscoveryJobStartOp).Name,
                    Label = typeof(UpdateDiscoveryJobStartOp).Name,
                    MaxRetryAttempts = 1,
                    Type = OperationTemplateItemType.Code,
                    Provider = typeof(CommonOperationsProvider).Name
                };
                // The job id is passed as a string parameter to every operation so that each one
                // can find and update the same discovery job record.
                startItem.Params.AddOrUpdate(Strings.JobIdParamKey, job.Id.ToString());
                operationTemplateItems.Add(startItem);


                // Each config adds one discovery operation, in input order, between the start and
                // complete items. A connection id that appears twice yields two operations for the
                // same connection.
                foreach (var connId in input.Configs.Select(t => t.ConnectionId))
                {
                    var connection = db.GetPlatformConnection(connId);
                    // The licence check runs per connection inside the loop, so a violation on a
                    // later connection aborts the request after the job row has already been added
                    // by AddDiscoveryJob. The feature lookup is indexed by connection type, so a
                    // type missing from ProductFeatures fails here before the switch is reached.
                    VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[connection.ConnectionType]);
                    Type type = null;
                    string serviceName;
                    switch (connection.ConnectionType)
                    {
                        case ConnectionTypeEnum.VCenter:
                            type = typeof(DiscoverVCenterVMsOp);
                            serviceName = typeof(VConnectOperationsProvider).Name;
                            break;
                        case ConnectionTypeEnum.Azure:
                            type = typeof(DiscoverAzureVMsOp);
                            serviceName = typeof(AzureOperationsProvider).Name;
                            break;
                        case ConnectionTypeEnum.SpfVmCloud:
                            type = typeof(DiscoverSpfVMsOp);
                            serviceName = typeof(SpfVmCloudOperationsProvider).Name;
                            break;
                        case ConnectionTypeEnum.WapWebsites:
                            type = typeof(DiscoverWapWebsitesOp);
                            serviceName = typeof(WapWebsitesOperationsProvider).Name;
                            break;
                        case ConnectionTypeEnum.WindowsServer:
                            type = typeof(DiscoverIISWebsitesOp);
                            serviceName = typeof(IISWebsiteOperationsProvider).Name;
                            break;
                        case ConnectionTypeEnum.SqlServer:
                            type = typeof(DiscoverSqlServerDatabasesOp);
                            serviceName = typeof(SqlServerOperationsProvider).Name;
                            break;
                        // Unsupported connection types stop the whole request, and no deployment
                        // is queued for any connection. The job row written above remains in the
                        // database.
                        default:
                            throw new SelbeLixOpError($"{connection.ConnectionType} is not supported in {typeof(DiscoverVCenterVMsOp).Name} operation.  " +
                                $"Connection '{connection.ConnectionName}', id '{connection.ConnectionId}'");
                    }

                    // Discovery operation for the platform connection
                    var discoveryItem = new OperationTemplateItem
                    {
                        Name = type.Name,
                        Desc = type.Name,
                        Label = type.Name,
                        MaxRetryAttempts = 1,
                        Type = OperationTemplateItemType.Code,
                        Provider = serviceName
                    };
                    discoveryItem.Params.AddOrUpdate(Strings.JobIdParamKey, job.Id.ToString());
                    // Discovery operations also carry the connection id, which the start and
                    // complete items do not need.
                    discoveryItem.Params.AddOrUpdate(ConnectionOperation.ConnectionIdParamKey, connection.ConnectionId.ToString());
                    operationTemplateItems.Add(discoveryItem);
                }

                // The complete item is added last, so it follows every discovery operation in the
                // template order.
                var completeItem = new OperationTemplateItem
                {
                    Name = typeof(CompleteDiscoveryJobOp).Name,
                    Desc = typeof(CompleteDiscoveryJobOp).Name,
                    Label = typeof(CompleteDiscoveryJobOp).Name,
                    MaxRetryAttempts = 1,
                    Type = OperationTemplateItemType.Code,
                    Provider = typeof(CommonOperationsProvider).Name
                };
                completeItem.Params.AddOrUpdate(Strings.JobIdParamKey, job.Id.ToString());
                operationTemplateItems.Add(completeItem);

                // The deployment name is built from the job id, so each job's deployment gets a
                // distinct name.
                var deploymentName = String.Format(Strings.VmMacAddressDeploymentName, job.Id);
                // Create admin operation deployment
                var template = new AdminOperationTemplate(currentUser, deploymentName, operationTemplateItems);

                // The cast assumes RepositoryFactory.Create returns a VConnectDataContext; any
                // other context type throws InvalidCastException here.
                var requestId = InsertDeploymentRequest((VConnectDataContext)db, template.GetDeploymentData(),
                    RequestType.DiscoveryRequest, true, true, null, null);

                // Save admin operation deployment id in the discovery job
                var deploymentId = GetDeploymentByRequestId(requestId).DeploymentId;
                // The deployment id is only known once the request has been inserted, so the job
                // is saved a second time to link it. A failure between the two writes leaves a job
                // with no deployment id.
                job.DiscoveryJobDeploymentId = deploymentId;
                db.UpdateDiscoveryJob(job);

                return new DiscoveryJobOut(job);
            }
        }

        /// <summary>
        /// Returns latest discoveries based on platform connection.
        /// </summary>
        /// <param name="platformConnectionId"></param>
        /// <param name="take">How many populated on the immediate first page if users are not paging</param>
        /// <param name="lessThanOrEqualId">The current last discovery id in the list if users are paging</param>
        /// <returns>Latest discoveries with an id not greater than the specified id</returns>
        [HttpGet, ActionName("GetPlatformDiscoveryJobsLatest")]
        public List<DiscoveryJobOut> GetPlatformDiscoveryJobsLatest(int platformConnectionId, int take = 10, int? lessThanOrEqualId = null)
        {
            // When the database setting is invalid, an empty list is returned instead of an error,
            // so callers cannot tell this case apart from a connection that has no jobs.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return new List<DiscoveryJobOut>();
            }
            using (var db = RepositoryFactory.Create())
            {
                // Paging uses the id as a cursor. For example, take = 10 with lessThanOrEqualId =
                // 50 asks for up to 10 jobs with ids of 50 or less; with a null id, the newest
                // jobs are returned.
                return new List<DiscoveryJobOut>(db.GetPlatformDiscoveryJobsLatest(platformConnectionId, take, lessThanOrEqualId).ToList().Select(t=>new DiscoveryJobOut(t)));
            }
        }


        /// <summary>
        /// Loads the discovery history with details.
        /// </summary>
        /// <param name="queryIn">Parameters for creating IQueryable objects for paging and filter</param>
        /// <returns>The record set matching the search queryIn.</returns>
        [ActionName("GetDiscoveredJobsLatest"), HttpPost]
        public DataTablesQueryResult<DiscoveryJobOut> GetDiscoveredJobsLatest([FromBody] DiscoveryJobQuery queryIn)
        {
            // This returns null rather than an empty result, unlike the list endpoints.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }
            using (var db = RepositoryFactory.Create())
            {
                // A missing body is replaced by a default query, so the repository never receives
                // null.
                queryIn = queryIn ?? new DiscoveryJobQuery()
                {
                };
                return db.GetDiscoveredJobsLatest(queryIn);
            }
        }

        /// <summary>
        /// Returns the latest discovery jobs
        /// </summary>
        /// <param name="take">How many populated on the immediate first page if users are not paging</param>
        /// <param name="lessThanOrEqualId">The current last discovery id in the list if users are paging</param>
        /// <returns>Latest discovery jobs</returns>
        [ActionName("GetDiscoveryJobsLatest"), HttpGet]
        public List<DiscoveryJobOut> GetDiscoveryJobsLatest(int take = 10, int? lessThanOrEqualId = null)
        {
            // Returns an empty list when the database setting is invalid, matching
            // GetPlatformDiscoveryJobsLatest.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return new List<DiscoveryJobOut>();
            }
            using (var db = RepositoryFactory.Create())
            {
                return new List<DiscoveryJobOut>(db.GetDiscoveryJobsLatest(take, lessThanOrEqualId).ToList().Select(t=>new DiscoveryJobOut(t)));
            }
        }


        /// <summary>
        /// Check status of a discovery job
        /// </summary>
        /// <param name="jobId">The id of a discovery job</param>
        /// <returns>The discovery job record</returns>
        [HttpGet, ActionName("GetDiscoveryJob")]
        public DiscoveryJobOut GetDiscoveryJob(long jobId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }
            using (var db = RepositoryFactory.Create())
            {
                var job = db.GetDiscoveryJob(jobId);
                // An unknown id gives null, the same result as an invalid database setting.
                if (job == null)
                    return null;

                return new DiscoveryJobOut(job);
            }
        }

        /// <summary>
        /// Get number of rows in the discovery history that users can see
        /// </summary>
        /// <returns>Number of discovery job registered in the system</returns>
        [HttpGet, ActionName("CountDiscoveryJobs")]
        public int CountDiscoveryJobs()
        {
            // Zero is returned both for an invalid database setting and for an empty history.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return 0;
            }
            using (var db = RepositoryFactory.Create())
            {
                return db.CountDiscoveryJobs();
            }
        }

        /// <summary>
        /// Delete a discovery job in the system.
        /// </summary>
        /// <param name="jobId">The id of a discovery job</param>
        [HttpPost, ActionName("DeleteDiscoveryJob")]
        public void DeleteDiscoveryJob([FromBody] long jobId)
        {
            // With an invalid database setting this returns silently, so the caller gets no sign
            // that nothing was deleted.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return;
            }
            using (var db = RepositoryFactory.Create())
            {
                db.DeleteDiscoveryJob(jobId);
            }
        }
    }
}

/*
 * Web API endpoints that manage Data Domain platform connections and the MTrees of tenant
 * subscriptions on them. Listing, adding and updating connections go through
 * VConnectConnectionsService, and deletion goes through a data context, as in the
 * custom-connection controller. Each MTree action first runs a license feature check, then loads
 * the stored connection by id from a data context, wraps it in a DataDomainConnection and hands it
 * to a DataProtectionService built by GetDataDomainService. The data context stays open until the
 * service call returns, and the save and delete calls block the request until their asynchronous
 * work finishes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.DataContext;

using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SimpleClient;

namespace SelbeLix.Api.Controllers
{
    /// <summary>
    /// Controller for the Data Domain Connections
    /// </summary>
    public class DataDomainConnectionsController : VConnectCommonController
    {
        public DataDomainConnectionsController()
            : base()
        {
        }

        private VConnectConnectionsService vs()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        /// <summary>
        /// Get list of all connections
        /// </summary>
        [HttpGet]
        public List<DataDomainConnectionOut> Get()
        {
            // Returns null, not an empty list, when the database setting check fails.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;
            return vs().GetDataDomainConnections();
        }

        /// <summary>
        /// Add a data protection connection
        /// </summary>
        [HttpPost]
        public async Task Add(DataDomainConnectionIn connection)
        {
            // Only the connection type is forced on add; unlike custom connections, the
            // service-request flag is left as the client sent it, and Update forces nothing.
            connection.ConnectionType = ConnectionTypeEnum.DataDomain;

            // The second argument is false here and true in Update, which is the only difference
            // between the two paths.
            await vs().AddOrUpdatePlatformConnection(connection, false);

        }

        /// <summary>
        /// Update the connection
        /// </summary>
        [HttpPut]
        public async Task Update(DataDomainConnectionIn c)
        {
            await vs().AddOrUpdatePlatformConnection(c, true);
        }

        [HttpPost]
        public void Delete([FromBody] int connectionId)
        {
            using (VConnectDataContext vConnectDataContext = GetDataContext())
            {
                // Deletes by id only; the using block disposes the context once the delete
                // returns.
                vConnectDataContext.DeletePlatformConnection(connectionId);
            }
        }

        /// <summary>
        /// Initializes and returns the dataprotection object using the specified data domain connection
        /// </summary>
        protected DataProtectionService GetDataDomainService(string subscriptionId, DataDomainConnection connection)
        {
            // Each call creates a new DataDomainManager from the given connection and pairs it
            // with the inherited RepositoryFactory, so service instances are not reused across
            // actions.
            DataDomainManager dataDomainManager = new DataDomainManager(connection);
            DataProtectionService dapro = new DataProtectionService(RepositoryFactory, dataDomainManager);
            return dapro;
        }

        /// <summary>
        /// Gets the MTrees for the specified subscription
        /// </summary>
        [HttpGet, ActionName("GetMTreesForSubscription")]
        public TenantSubscriptionMTrees GetMTreesForSubscription(string subscriptionId, int connectionId)
        {
            // Runs before the data context is opened or any connection is loaded; every MTree
            // action in this controller begins with the same check.
            SelbeLix.WAP.VConnect.Api.License.VConnectLicenseManager.CheckFeatureValidity(SelbeLix.Operations.License.LicenseFeatures.VConnectFeatures.FT_763486355);

            using (VConnectDataContext vConnectDataContext = GetDataContext())
            {
                // Only the id is set on the subscription object; no other subscription data is
                // loaded before the call.
                Subscription subscription = new Subscription()
                {
                    SubscriptionId = subscriptionId
                };

                // The stored connection record is wrapped for the Data Domain layer while the
                // context is still open.
                DataDomainConnection dataDomainConnection = new DataDomainConnection(vConnectDataContext.GetPlatformConnection(connectionId));
                return GetDataDomainService(subscriptionId, dataDomainConnection).GetTenantSubscriptionMTrees(subscription, null, true);
            }
        }

        /// <summary>
        /// Creates an M Tree for the specified subscription
        /// </summary>
        [HttpPost, ActionName("CreateMTree")]
        public void CreateMTree(string subscriptionId, int connectionId, MTree mtree)
        {
            SelbeLix.WAP.VConnect.Api.License.VConnectLicenseManager.CheckFeatureValidity(SelbeLix.Operations.License.LicenseFeatures.VConnectFeatures.FT_763486355);

            using (VConnectDataContext vConnectDataContext = GetDataContext())
            {
                Subscription subscription = new Subscription()
                {
                    SubscriptionId = subscriptionId
                };

                DataDomainConnection dataDomainConnection = new DataDomainConnection(vConnectDataContext.GetPlatformConnection(connectionId));
                // Task.Run moves the asynchronous save onto a thread-pool thread, and Wait blocks
                // this void action until it finishes, so the response is sent only after the MTree
                // is saved; the data context is disposed afterward.
                Task.Run(async () => await GetDataDomainService(subscriptionId, dataDomainConnection).SaveTenantSubscriptionMTree(subscription, mtree, null)).Wait();
            }
        }

         /// <summary>
        /// Updates an existing M Tree for the specified subscription
        /// </summary>
        [HttpPut, ActionName("UpdateMTree")]
        public void UpdateMTree(string subscriptionId, int connectionId, MTree mtree)
        {
            SelbeLix.WAP.VConnect.Api.License.VConnectLicenseManager.CheckFeatureValidity(SelbeLix.Operations.License.LicenseFeatures.VConnectFeatures.FT_763486355);

            using (VConnectDataContext vConnectDataContext = GetDataContext())
            {
                Subscription subscription = new Subscription()
                {
                    SubscriptionId = subscriptionId
                };

                DataDomainConnection dataDomainConnection = new DataDomainConnection(vConnectDataContext.GetPlatformConnection(connectionId));
                // Makes the same save call as CreateMTree with the same arguments, so create and
                // update differ only in HTTP verb and action name.
                Task.Run(async () => await GetDataDomainService(subscriptionId, dataDomainConnection).SaveTenantSubscriptionMTree(subscription, mtree, null)).Wait();
            }
        }

        /// <summary>
        /// Deletes an M Tree for the specified subscription
        /// </summary>
        [HttpPost, ActionName("DeleteMTree")]
        public void DeleteMTree(string subscriptionId, int connectionId, MTree mtree)
        {
            SelbeLix.WAP.VConnect.Api.License.VConnectLicenseManager.CheckFeatureValidity(SelbeLix.Operations.License.LicenseFeatures.VConnectFeatures.FT_763486355);

            using (VConnectDataContext vConnectDataContext = GetDataContext())
            {
                Subscription subscription = new Subscription()
                {
                    SubscriptionId = subscriptionId
                };

                DataDomainConnection dataDomainConnection = new DataDomainConnection(vConnectDataContext.GetPlatformConnection(connectionId));
                // Blocks until the asynchronous delete completes, in the same way as the save in
                // CreateMTree.
                Task.Run(async () => await GetDataDomainService(subscriptionId, dataDomainConnection).DeleteTenantSubscriptionMTree(subscription, mtree)).Wait();
            }
        }
    }
}

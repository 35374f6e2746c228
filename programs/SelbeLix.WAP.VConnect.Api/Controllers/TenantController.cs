/*
 * Serves the tenant side of backup-target and file-share management: Data Domain backup targets,
 * MTrees, CIFS shares, NFS exports and DD Boost storage units and users, and Isilon shared
 * folders. A typical action first checks the licensed feature, then opens a data context and loads
 * the subscription. It wraps the stored platform connection for the given connectionId in a
 * DataDomainConnection and builds a fresh DataProtectionService for that single call. Async
 * service calls are made synchronous with Task.Run(...).Wait() or .Result. When the subscription
 * is not found, the read actions return an empty result and the write actions do nothing. Quota
 * settings linked to the subscription feed the MTree listing and the creation of MTrees and
 * storage units.
 */
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;
using SelbeLix.WAP.VConnect.Services;
using SelbeLix.WAP.VConnect.VMWare.Operations;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Platforms.SqlServer;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Platforms.VSphere;
using SelbeLix.WAP.VConnect.Api.Service;
using System.Collections.Concurrent;
using WebApi.OutputCache.Core.Cache;
using WebAPI.OutputCache;
using SelbeLix.WAP.VConnect.Platforms.CommVault;
using Microsoft.Azure.Management.Storage.Models;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        readonly Dictionary<int, AzureConnectionProvider> connectionProviders = new Dictionary<int, AzureConnectionProvider>();
        readonly object lockObject = new object();
        // The screenshot and image bases of the tenant's VM listings, as CommonVirtualMachineService.GetVirtualMachinesTenant passes them.
        const string VMProducer = "virtualMachines/Screenshots/";
        const string VMProvider = "virtualMachines/Images/";
        #region Constructor
        public TenantController()
			: base(false)
		{
		    // MakeBaseCachekey joins the controller's full type name and the action name into the
		    // key prefix that WebAPI.OutputCache uses for the GetBackupSchedules action's cached
		    // responses, so this key reaches those entries.
		    var config = Configuration.CacheOutputConfiguration();
		    GetBackupSchedulesCacheKey = config.MakeBaseCachekey(typeof(TenantController).FullName, "GetBackupSchedules");
        }
        #endregion End of Constructor

        /// <summary>The call log entry (CallLogAttribute) takes the subscription and the method name from the request's properties.</summary>
        private void UpdateCallLogSubscriptionAndMethodProperties(string subscriptionId, string methodName)
        {
            // Request is null when the controller is constructed and called outside the Web API
            // pipeline, so the method returns early instead of throwing.
            if (Request == null) return;
            Request.Properties["SubscriptionId"] = subscriptionId;
            Request.Properties["CallingMethodName"] = methodName;
        }
        #region DataDomain 
        #region Helpers

        /// <summary>
        /// Builds a DataProtectionService over a DataDomainManager for one stored platform
        /// connection. The context is disposed when this method returns, so it serves only to read
        /// the connection record.
        /// </summary>
        protected DataProtectionService GetDataDomainService(string subscriptionId, int connectionId)
        {
                using (var context = GetDataContext())
                {
                    var dataDomainService = new DataDomainManager(new DataDomainConnection(context.GetPlatformConnection(connectionId)));
                    return new DataProtectionService(RepositoryFactory, dataDomainService);
                }
        }

        /// <summary>
        /// Overload for callers that already hold a DataDomainConnection from their own open
        /// context; it loads nothing itself.
        /// </summary>
        protected DataProtectionService GetDataDomainService(string subscriptionId, DataDomainConnection connection)
        {
            var dataDomainService = new DataDomainManager(connection);
            return new DataProtectionService(RepositoryFactory, dataDomainService);
        }

        #endregion

        [HttpGet, ActionName("GetBackupTargetsForSubscription")]
        public List<DataDomainConnectionOut> GetBackupTargetsForSubscription(string subscriptionId)
        {
            // The service here is built from RepositoryFactory alone, with no DataDomainManager,
            // and the list comes from GetBackupTargetsList for the subscription.
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            var service = new DataProtectionService(RepositoryFactory);
            return service.GetBackupTargetsList(subscriptionId);
        }

        [HttpPost, ActionName("AddBackupTarget")]
        public async Task AddBackupTarget(DataDomainConnectionIn connection)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            // AddStorageTarget stores the connection under ScopeId and returns the
            // DataDomainConnection used to enable the target. The await sits inside the using, so
            // the context stays open until EnableBackupTarget finishes.
            using (var context = GetDataContext())
                await GetDataDomainService(connection.ScopeId, context.AddStorageTarget(connection.ScopeId, connection)).EnableBackupTarget(null);
        }

        [ActionName("UpdateBackupTarget")]
        [HttpPut]
        public async Task UpdateBackupTarget(DataDomainConnectionIn connection)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            // Same flow as AddBackupTarget, but the stored target is found by ConnectionId and
            // rewritten, then enabled again with EnableBackupTarget(null).
            using (var context = GetDataContext())
                await GetDataDomainService(connection.ScopeId, context.UpdateStorageTarget(connection.ConnectionId, connection)).EnableBackupTarget(null);
        }

        [ActionName("DeleteBackupTarget")]
        [HttpPost]
        public void DeleteBackupTarget([FromBody] int connectionId)
        {
            // connectionId is bound from the request body ([FromBody]), so the client posts a bare
            // integer rather than a query parameter.
            using (var context = GetDataContext())
            {
                context.DeletePlatformConnection(connectionId);
            }
        }

        [HttpGet, ActionName("GetMTreesForSubscription")]
        public TenantSubscriptionMTrees GetMTreesForSubscription(string subscriptionId, int connectionId)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            using (var context = GetDataContext())
            {
                // Starts as an empty TenantSubscriptionMTrees, which is what the caller gets back
                // for an unknown subscription.
                var mtrees = new TenantSubscriptionMTrees();
                var subscriptionsRepository = new SubscriptionsRepository(context);
                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                // The connection is loaded before the subscription check, so GetPlatformConnection
                // runs even when the subscription does not exist.
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                if (subscription != null)
                {
                    // The quota ids linked to the subscription are resolved to their settings, and
                    // the MTree listing receives those settings alongside the subscription.
                    var quotaIds = context.GetSubscriptionLinkedQuotaIds(subscriptionId).ToArray();
                    var quotaSettings = new QuotasService(RepositoryFactory, true).GetQuotaSettings(quotaIds);
                    mtrees = GetDataDomainService(subscriptionId, dataProtectionConnection).GetTenantSubscriptionMTrees(subscription, quotaSettings, false);
                }
                return mtrees;
            }
        }

        [HttpPost, ActionName("CreateMTree")]
        public void CreateMTree(string subscriptionId, int connectionId, MTree mtree)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            using (var context = GetDataContext())
            {
                var subscriptionsRepository = new SubscriptionsRepository(context);
                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                if (subscription != null)
                {
                    // quotaId holds the integer value of the subscription's Capacity quota
                    // setting, taken from GetFirstQuotaValue.
                    var quotaId = GetFirstQuotaValue(subscriptionId, context);
                    // Task.Run moves the async call onto a thread-pool thread, so the blocking
                    // Wait does not hold the ASP.NET request context that the awaited continuation
                    // would need. A failure surfaces from Wait as an AggregateException.
                    Task.Run(async () => await GetDataDomainService(subscriptionId, dataProtectionConnection).CreateMTree(quotaId, subscriptionId, mtree)).Wait();
                }
            }
        }

        [ActionName("UpdateMTree")]
        [HttpPut]
        public void UpdateMTree(string subscriptionId,int connectionId, MTree mtree)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            using (var context = GetDataContext())
            {
                var subscriptionsRepository = new SubscriptionsRepository(context);
                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                if (subscription != null)
                {
                    // The update goes through the same per-call service and the same blocking
                    // Task.Run(...).Wait() pattern as CreateMTree. It needs no quota lookup.
                    Task.Run(async () => await GetDataDomainService(subscriptionId, dataProtectionConnection).UpdateMTree(subscriptionId, mtree)).Wait();
                }
            }
        }

        [ActionName("DeleteMTree")]
        [HttpPost]
        public void DeleteMTree(string subscriptionId, int connectionId, MTree mtree)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            using (var context = GetDataContext())
            {
                var subscriptionsRepository = new SubscriptionsRepository(context);
                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                if (subscription != null)
                {
                    // The MTree to delete arrives in the POST body. The call is skipped silently
                    // when the subscription is unknown.
                    Task.Run(async () => await GetDataDomainService(subscriptionId, dataProtectionConnection).DeleteMTree(subscriptionId, mtree)).Wait();
                }
            }
        }

        [HttpGet]
        public List<CifsShareOut> GetCifsSharesForMTrees(string subscriptionId, int connectionId)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);
                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);

                // Defaults to an empty list, so an unknown subscription yields [] rather than
                // null.
                var retVal = new List<CifsShareOut>();
                if (subscription != null)
                    retVal = Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).GetCifsSharesForTenantMTrees(subscriptionId)).Result;
                return retVal; 
            }
        }

        [HttpPost]
        public void CreateCifsShare(string subscriptionId, int connectionId, CifsShareIn cifsShareIn)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);

                // The create call runs only for a known subscription, and the action returns only
                // after the CIFS share call completes.
                if (subscription != null)
                    Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).CreateCifsShare(subscriptionId, cifsShareIn)).Wait();
            }
        }

        [HttpPut]
        public void UpdateCifsShare(string subscriptionId, int connectionId, CifsShareUpdateDef cifsShareUpdateDef)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);

                // cifsShareUpdateDef is handed through unchanged to UpdateCifsShare, together with
                // the subscription id.
                if (subscription != null)
                    Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).UpdateCifsShare(subscriptionId, cifsShareUpdateDef)).Wait();
            }
        }

        [HttpDelete]
        public void DeleteCifsShare(string subscriptionId, int connectionId, string cifsShareId)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.DataProtectionManager);
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);

                // cifsShareId is an identifier string from the query; the delete is scoped by
                // subscriptionId in the service call.
                if (subscription != null)
                    Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).DeleteCifsShare(subscriptionId, cifsShareId)).Wait();
            }
        }

        [HttpGet]
        public List<NfsExport> ListNfsExports(string subscriptionId, int connectionId)
        {
            // The NFS and DD Boost actions from here on follow the same lookup-then-call pattern
            // as the CIFS actions, without a CheckFeatureValidity call at the start.
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);
                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                // Empty list returned as-is when the subscription is not found.
                var retVal = new List<NfsExport>();
                if (subscription != null)                    
                    retVal = Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).ListNfsExports(subscriptionId)).Result;
                return retVal;
            }
        }

        [HttpPost]
        public void CreateNfsExport(string subscriptionId, int connectionId, NfsExportIn nfsExportIn)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                if (subscription != null)
                    Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).CreateNfsExport(subscriptionId, nfsExportIn)).Wait();
            }
        }

        [HttpPut]
        public void UpdateNfsExport(string subscriptionId, int connectionId, NfsExportUpdate nfsExportUpdate)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                if (subscription != null)
                    Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).UpdateNfsExport(subscriptionId, nfsExportUpdate)).Wait();
            }
        }

        [HttpPost]
        public void DeleteNfsExport(string subscriptionId, int connectionId, NfsExport nfsExport)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                if (subscription != null)
                    Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).DeleteNfsExport(subscriptionId, nfsExport)).Wait();
            }
        }

        [HttpGet]
        public List<StorageUnit> ListDdBoostStorageUnits(string subscriptionId, int connectionId)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                var retVal = new List<StorageUnit>();
                if (subscription != null)                
                    retVal = Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).ListDDBoostStorageUnits(subscriptionId)).Result;
                return retVal;
            }
        }

        [HttpPost]
        public void CreateDdBoostStorageUnit(string subscriptionId, int connectionId, StorageUnitIn storageUnitIn)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                // GetFirstQuotaValue runs before the subscription check. A subscription without a
                // Capacity quota setting therefore makes this action throw even when the
                // subscription lookup would have returned null.
                var quotaId = GetFirstQuotaValue(subscriptionId, context);
                if (subscription != null)
                    Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).CreateDDBoostStorageUnit(subscriptionId, quotaId, storageUnitIn)).Wait();
            }
        }

        [HttpPut]
        public void UpdateDdBoostStorageUnit(string subscriptionId, int connectionId, StorageUnitUpdate storageUnitUpdate)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                if (subscription != null)
                    Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).UpdateDDBoostStorageUnit(subscriptionId, storageUnitUpdate)).Wait();
            }
        }

        [HttpDelete]
        public void DeleteDdBoostStorageUnit(string subscriptionId, int connectionId, string storageUnitId)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                if (subscription != null)
                  Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).DeleteDDBoostStorageUnit(subscriptionId, storageUnitId)).Wait();
            }
        }

        [HttpGet]
        public List<string> GetDdBoostUsers(string subscriptionId, int connectionId)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                var retVal = new List<string>();
                if (subscription != null)                
                    retVal = Task.Run(() => GetDataDomainService(subscriptionId, dataProtectionConnection).GetDDBoostUsers()).Result;
                return retVal;               
            }
        }

        [HttpPost]
        public void CreateDdBoostUser(string subscriptionId, int connectionId, DDBoostUser ddBoostUser)
        {
            using (var context = GetDataContext())
            {
                var dataProtectionConnection = new DataDomainConnection(context.GetPlatformConnection(connectionId));
                var subscriptionsRepository = new SubscriptionsRepository(context);

                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                if (subscription != null)
                    Task.Run(async () => await GetDataDomainService(subscriptionId, dataProtectionConnection).CreateDdBoostUser(subscriptionId, ddBoostUser)).Wait();
            }
        }
        /// <summary>
        /// Returns the integer value of the "Capacity" setting among the subscription's linked
        /// quotas. The key match is ordinal and case-sensitive, and First throws
        /// InvalidOperationException when no setting has that key. The string value is converted
        /// with TryParseInt(0).
        /// </summary>
        private int GetFirstQuotaValue(string subscriptionId, VConnectDataContext context)
        {
            var quotaIds = context.GetSubscriptionLinkedQuotaIds(subscriptionId).ToArray();
            var quotaSetting = new QuotasService(RepositoryFactory, true).GetQuotaSettings(quotaIds).First(qs => qs.Key == "Capacity");
            return quotaSetting.Value.TryParseInt(0);
        }
        #endregion
        #region IILON one fs
        protected FileShareService GetFileShareService(string subscriptionId)
        {
            // Each call creates a new FileShareService for the subscription through
            // IsilonRPSetting.CreateFileShareService, with RepositoryFactory and the flag true.
            return IsilonRPSetting.CreateFileShareService(RepositoryFactory, subscriptionId, true);
        }


        [HttpGet, ActionName("GetSharedFoldersForSubscription")]
        public TenantSubscriptionSharedFolders GetSharedFoldersForSubscription(string subscriptionId)
        {
            // The Isilon actions are gated by the FileStorageManager feature, not by
            // DataProtectionManager.
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.FileStorageManager);

            using (var context = GetDataContext())
            {
                var sharedfolders = new TenantSubscriptionSharedFolders();
                var subscriptionsRepository = new SubscriptionsRepository(context);
                var subscription = subscriptionsRepository.GetSubscription(subscriptionId);
                if (subscription != null)
                {
                    var quotaIds = context.GetSubscriptionLinkedQuotaIds(subscriptionId).ToArray();
                    var quotaSettings = new QuotasService(RepositoryFactory, true).GetQuotaSettings(quotaIds);
                    // .Result blocks directly on the async listing without Task.Run. The
                    // subscription and its quota settings are passed in the same way as for the
                    // MTree listing.
                    sharedfolders = GetFileShareService(subscriptionId).GetTenantSubscriptionFolders(subscription, quotaSettings).Result;
                }
                return sharedfolders;
            }
        }

        [HttpPost, ActionName("GetSharedFolder")]
        public SharedFolderOut GetSharedFolder(string subscriptionId, SharedFolderIn folderInput)
        {
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.Common.VConnect.Constants.Features.FileStorageManager);

            using (var context = GetDataContext())
            {
                var fileShareService = GetFileShareService(subscriptionId);
                // folderInput arrives in the POST body and is passed unchanged to GetSharedFolder;
                // the action blocks on .Result for the folder.
                return fileShareService.GetSharedFolder(folderInput).Result;
            }
        }
        #endregion End
    }
}

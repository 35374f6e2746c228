/*
 * Lists and manages a subscription's Data Domain resources. Backup targets come from the
 * repository, as the Data Domain platform connections exclusive to the subscription. Everything
 * else is a REST call through DataDomainManager.Send, with the path built by Unit so that it lands
 * under the subscription's tenant unit. Most methods return the pending Task from Send without
 * awaiting it; only GetTenantSubscriptionMTrees blocks on .Result. The manager is optional in the
 * constructor, so an instance built without one can only list backup targets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// A subscription's backup storage on a Data Domain appliance: its backup targets (Data Domain connections
    /// scoped to the subscription) and, through the appliance's tenant unit named after the subscription, its
    /// MTrees, CIFS shares, NFS exports and DD Boost storage units; DD Boost users are appliance-wide.
    /// </summary>
    public partial class DataProtectionService
    {
        private readonly IVConnectRepositoryFactory _repositoryFactory;
        private readonly DataDomainManager _dataDomainManager;

        /// <summary>
        /// The repository factory is used only by GetBackupTargetsList; every other method goes
        /// through the manager.
        /// </summary>
        public DataProtectionService(IVConnectRepositoryFactory repositoryFactory, DataDomainManager dataDomainManager = null)
        {
            _repositoryFactory = repositoryFactory;
            _dataDomainManager = dataDomainManager;
        }

        public List<DataDomainConnectionOut> GetBackupTargetsList(string subscriptionId)
        {
            // A repository is opened for each call and disposed on return. ToList runs the query
            // before that disposal, which is why the query must stay inside the using block.
            using (var repository = _repositoryFactory.Create())
            {
                return repository.GetPlatformConnections(ConnectionTypeEnum.DataDomain).Where(c => c.IsExclusiveToTenant(subscriptionId))
                    .Select(c => new DataDomainConnectionOut(c)).ToList();
            }
        }

        /// <summary>Checks that the appliance takes the target's login (reads its tenant units).</summary>
        public Task EnableBackupTarget(string subscriptionId)
        {
            // Passes a one-element list holding only this subscription. The usage data that comes
            // back is not exposed, because the method returns a plain Task.
            return _dataDomainManager.GetAllDataDomainUsages(new List<string> { subscriptionId });
        }

        /// <summary>
        /// Example: subscription "abc" with resource "mtrees" gives "tenant-units/abc/mtrees". Ids
        /// are inserted exactly as given, with no escaping.
        /// </summary>
        static string Unit(string subscriptionId, string resource)
        {
            return "tenant-units/" + subscriptionId + "/" + resource;
        }

        public TenantSubscriptionMTrees GetTenantSubscriptionMTrees(Subscription subscription, List<QuotaSetting> quotaSettings, bool isAdmin)
        {
            // Blocks until the GET completes, unlike the other methods, so a failed request
            // surfaces here as an AggregateException.
            return _dataDomainManager.Send<TenantSubscriptionMTrees>(HttpMethod.Get, Unit(subscription.SubscriptionId, "mtrees")).Result;
        }

        public Task SaveTenantSubscriptionMTree(Subscription subscription, MTree mtree, List<QuotaSetting> quotaSettings)
        {
            // Sends the same PUT as UpdateMTree, using the subscription's id.
            return _dataDomainManager.Send<object>(HttpMethod.Put, Unit(subscription.SubscriptionId, "mtrees"), mtree);
        }

        public Task DeleteTenantSubscriptionMTree(Subscription subscription, MTree mtree)
        {
            return DeleteMTree(subscription.SubscriptionId, mtree);
        }

        public Task CreateMTree(int quotaGB, string subscriptionId, MTree mtree)
        {
            // The quota travels as a query string: quotaGB 500 for subscription abc gives
            // tenant-units/abc/mtrees?quotaGB=500, with the MTree sent as the body.
            return _dataDomainManager.Send<object>(HttpMethod.Post, Unit(subscriptionId, "mtrees?quotaGB=" + quotaGB), mtree);
        }

        public Task UpdateMTree(string subscriptionId, MTree mtree)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Put, Unit(subscriptionId, "mtrees"), mtree);
        }

        public Task DeleteMTree(string subscriptionId, MTree mtree)
        {
            // MTree and NFS deletes send the object in the body. CIFS share and storage-unit
            // deletes instead append the id to the path.
            return _dataDomainManager.Send<object>(HttpMethod.Delete, Unit(subscriptionId, "mtrees"), mtree);
        }

        public Task<List<CifsShareOut>> GetCifsSharesForTenantMTrees(string subscriptionId)
        {
            return _dataDomainManager.Send<List<CifsShareOut>>(HttpMethod.Get, Unit(subscriptionId, "cifs-shares"));
        }

        public Task CreateCifsShare(string subscriptionId, CifsShareIn share)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Post, Unit(subscriptionId, "cifs-shares"), share);
        }

        public Task UpdateCifsShare(string subscriptionId, CifsShareUpdateDef share)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Put, Unit(subscriptionId, "cifs-shares"), share);
        }

        public Task DeleteCifsShare(string subscriptionId, string cifsShareId)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Delete, Unit(subscriptionId, "cifs-shares/" + cifsShareId));
        }

        public Task<List<NfsExport>> ListNfsExports(string subscriptionId)
        {
            return _dataDomainManager.Send<List<NfsExport>>(HttpMethod.Get, Unit(subscriptionId, "nfs-exports"));
        }

        public Task CreateNfsExport(string subscriptionId, NfsExportIn export)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Post, Unit(subscriptionId, "nfs-exports"), export);
        }

        public Task UpdateNfsExport(string subscriptionId, NfsExportUpdate export)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Put, Unit(subscriptionId, "nfs-exports"), export);
        }

        public Task DeleteNfsExport(string subscriptionId, NfsExport export)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Delete, Unit(subscriptionId, "nfs-exports"), export);
        }

        public Task<List<StorageUnit>> ListDDBoostStorageUnits(string subscriptionId)
        {
            return _dataDomainManager.Send<List<StorageUnit>>(HttpMethod.Get, Unit(subscriptionId, "ddboost/storage-units"));
        }

        public Task CreateDDBoostStorageUnit(string subscriptionId, int quotaGB, StorageUnitIn storageUnit)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Post, Unit(subscriptionId, "ddboost/storage-units?quotaGB=" + quotaGB), storageUnit);
        }

        public Task UpdateDDBoostStorageUnit(string subscriptionId, StorageUnitUpdate storageUnit)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Put, Unit(subscriptionId, "ddboost/storage-units"), storageUnit);
        }

        public Task DeleteDDBoostStorageUnit(string subscriptionId, string storageUnitId)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Delete, Unit(subscriptionId, "ddboost/storage-units/" + storageUnitId));
        }

        /// <summary>
        /// This path does not go through Unit, so it lists the users of the whole appliance.
        /// CreateDdBoostUser, by contrast, posts under the subscription's tenant unit.
        /// </summary>
        public Task<List<string>> GetDDBoostUsers()
        {
            return _dataDomainManager.Send<List<string>>(HttpMethod.Get, "ddboost/users");
        }

        public Task CreateDdBoostUser(string subscriptionId, DDBoostUser user)
        {
            return _dataDomainManager.Send<object>(HttpMethod.Post, Unit(subscriptionId, "ddboost/users"), user);
        }
    }
}

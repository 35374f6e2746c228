/*
 * Manages a subscription's shared folders: it lists them along with their ACL identities and quota
 * usage, creates, updates and deletes them, and rewrites their directory quotas. Paths are built
 * as "/{subscriptionId}" for the subscription directory and "/{subscriptionId}/{name}" for each
 * folder. The quota mode depends on whether the settings contain "SharedFoldersGBQuota". If they
 * do, one quota covers the subscription directory; otherwise each folder gets its own
 * "PerSharedFolderGBQuota". Listing and ACL reads go through IFileShareManagement, quota reads and
 * writes go through IQuotaManagement, and ACL writes go through FolderAccessControlUpdater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs
{
    public class FileShareService
    {
        private readonly IVConnectRepositoryFactory _repositoryFactory;
        private readonly IFileShareManagement _fileShareManager;
        private readonly IQuotaManagement _quotaManager;

        public FileShareService(IVConnectRepositoryFactory repositoryFactory, IFileShareManagement fileShareManager, IQuotaManagement quotaManager)
        {
            _repositoryFactory = repositoryFactory;
            _fileShareManager = fileShareManager;
            _quotaManager = quotaManager;
        }

        /// <summary>
        /// First throws if "MaxSharedFoldersCountQuota" is missing. Folders are loaded before the
        /// subscription-level usage, so per-folder usage is fetched only when quotas are per
        /// folder.
        /// </summary>
        public async Task<TenantSubscriptionSharedFolders> GetTenantSubscriptionFolders(Subscription subscription, List<QuotaSetting> quotaSettings)
        {
            bool isQuotaAtSubscriptionLevel = quotaSettings.FirstOrDefault(q => q.Key == "SharedFoldersGBQuota") != null;
            string subscriptionId = subscription.SubscriptionId;
            var sharedFolders = new TenantSubscriptionSharedFolders
            {
                Subscription_Id = subscriptionId,
                TenantName = subscription.SubscriptionName,
                MaxSharedFoldersQuota = quotaSettings.First(q => q.Key == "MaxSharedFoldersCountQuota").Value.TryParseInt(0),
                IsSharedFoldersQuotaAtSubscriptionLevel = isQuotaAtSubscriptionLevel,
                Projects = await GetSharedFoldersForSubscription(subscriptionId, isQuotaAtSubscriptionLevel)
            };
            // With per-folder quotas there is no subscription-level usage to read, so QuotaUsage
            // stays unset.
            if (!isQuotaAtSubscriptionLevel)
            {
                return sharedFolders;
            }
            // A failure to read subscription usage is only logged, and the folder list is still
            // returned without QuotaUsage.
            try
            {
                var quotaUsage = await _quotaManager.GetDirQuotaUsage(string.Format("/{0}", subscriptionId));
                sharedFolders.QuotaUsage = quotaUsage;
            }
            catch (Exception e)
            {
                EventLogLogger.LogWarning(string.Format("GetTenantSubscriptionFolders - Error while fetching Directory Quotas. Subscription: {0}. \nError: {1}", subscriptionId, e.Message));
            }

            return sharedFolders;
        }

        /// <summary>
        /// If listing fails, an empty list is returned. Otherwise folders are enriched in list
        /// order. An exception partway through ends the loop and is only logged, so earlier folders
        /// keep their identities while the failing folder and later ones come back without them.
        /// </summary>
        public async Task<List<SharedFolderOut>> GetSharedFoldersForSubscription(string subscriptionId, bool isQuotaAtSubscriptionLevel)
        {
            // subscriptionUnc only feeds the log message below, e.g. "sub1" gives "/ifs/sub1".
            string subscriptionUnc = string.Format("/{0}/{1}", "ifs", subscriptionId);

            List<SharedFolderOut> sharedFolders;
            try
            {
                sharedFolders = await _fileShareManager.ListSharedFolders(string.Format("/{0}", subscriptionId));
                EventLogLogger.LogInfo(string.Format("Fetched {0} virtual folders for subscription: {1}.\n Subscription UNC Path: {2}", sharedFolders.Count, subscriptionId, subscriptionUnc));
            }
            catch (Exception e)
            {
                EventLogLogger.LogWarning(string.Format("Error GetTenantSubscriptionFolders - ListVirtualFolders. Subscription: {0}. \nError:\n{1}", subscriptionId, e));
                return new List<SharedFolderOut>();
            }

            try
            {
                foreach (var sharedFolder in sharedFolders)
                {
                    var path = string.Format("/{0}/{1}", subscriptionId, sharedFolder.Name);
                    // Per-folder usage is read only in per-folder mode; in subscription mode,
                    // GetTenantSubscriptionFolders reads usage once for the whole subscription
                    // directory.
                    if (!isQuotaAtSubscriptionLevel)
                    {
                        var quotaUsage = await _quotaManager.GetDirQuotaUsage(path);
                        sharedFolder.QuotaUsage = quotaUsage;
                    }

                    var dirAcls = await _fileShareManager.GetDirAclsForVirtualFolder(path);
                    // The raw ACL entries are reduced to four CSV strings (read-write/read-only,
                    // group/user), which are copied onto the folder.
                    var dirAclIndentities = FolderAccessControlUpdater.GetDirAclIdentities(dirAcls);

                    sharedFolder.RwGroupIdentities = dirAclIndentities.RwGroupIdentitiesCsv;
                    sharedFolder.RoGroupIdentities = dirAclIndentities.RoGroupIdentitiesCsv;
                    sharedFolder.RwUserIdentities = dirAclIndentities.RwUserIdentitiesCsv;
                    sharedFolder.RoUserIdentities = dirAclIndentities.RoUserIdentitiesCsv;
                }
            }
            catch (Exception e)
            {
                EventLogLogger.LogWarning(string.Format("GetTenantSubscriptionFolders - Error while fetching Directory Quotas and ACLs. Subscription: {0}. \nError: {1}", subscriptionId, e.ToString()));
            }

            return sharedFolders;
        }

        /// <summary>
        /// Reads one folder's ACL identities; no quota usage is fetched and errors reach the
        /// caller. RootUNC is "/ifs" prefixed to the given path, e.g. "/sub1/docs" becomes
        /// "/ifs/sub1/docs".
        /// </summary>
        public async Task<SharedFolderOut> GetSharedFolder(SharedFolderIn sharedFolderIn)
        {
            var path = sharedFolderIn.Path;

            var dirAcls = await _fileShareManager.GetDirAclsForVirtualFolder(path);
            var dirAclIdnetities = FolderAccessControlUpdater.GetDirAclIdentities(dirAcls);
            return new SharedFolderOut
            {
                Name = sharedFolderIn.Name,
                RootUNC = string.Format("/{0}{1}", "ifs", sharedFolderIn.Path),
                RwGroupIdentities = dirAclIdnetities.RwGroupIdentitiesCsv,
                RoGroupIdentities = dirAclIdnetities.RoGroupIdentitiesCsv,
                RwUserIdentities = dirAclIdnetities.RwUserIdentitiesCsv,
                RoUserIdentities = dirAclIdnetities.RoUserIdentitiesCsv
            };
        }

        /// <summary>
        /// The steps run in order: list the parent directory (or create it if listing fails), check
        /// the count limit and name uniqueness, create the folder, set its owner and ACLs, and
        /// finally apply a per-folder quota when not in subscription mode.
        /// </summary>
        public async Task<SharedFolderOut> CreateSharedFolder(Subscription subscription, SharedFolderIn sharedFolderIn, List<QuotaSetting> quotaSettings)
        {
            var sharedFoldersCount = 0;

            // quotaBytes starts at 1 GiB (1073741824) and is scaled by the GB setting; e.g. 5 GB
            // gives 5368709120 bytes.
            long quotaBytes = 1024 * 1024 * 1024;

            bool isQuotaAtSubscriptionLevel = quotaSettings.FirstOrDefault(q => q.Key == "SharedFoldersGBQuota") != null;
            int sharedFoldersCountQuota = quotaSettings.First(q => q.Key == "MaxSharedFoldersCountQuota").Value.TryParseInt(0);
            // In subscription mode the GB value limits the whole subscription directory; otherwise
            // it limits each folder.
            int quotaInGB = isQuotaAtSubscriptionLevel ? quotaSettings.First(q => q.Key == "SharedFoldersGBQuota").Value.TryParseInt(0) : quotaSettings.First(q => q.Key == "PerSharedFolderGBQuota").Value.TryParseInt(0);

            // rootFolderPath is the directory whose listing drives the count and duplicate checks,
            // and which is created if listing fails.
            var rootFolderPath = IsilonFileShareManager.GetParentDir(string.Format("{0}/", sharedFolderIn.Path));
            var sharedFoldersList = new List<SharedFolderOut>();

            try
            {
                sharedFoldersList = await _fileShareManager.ListSharedFolders(rootFolderPath);
                if (sharedFoldersList != null)
                {
                    sharedFoldersCount = sharedFoldersList.Count();
                }
            }
            catch (Exception Ex)
            {
                sharedFoldersCount = 0;
                EventLogLogger.LogInfo("Creating missing Folder Group " + subscription.SubscriptionId);
                await _fileShareManager.Create(rootFolderPath);
                // The scaling here happens only in subscription mode and the one after creation
                // only outside it, so quotaBytes is scaled at most once.
                if (isQuotaAtSubscriptionLevel)
                {
                    quotaBytes = quotaInGB != -1 ? quotaBytes * quotaInGB : quotaInGB;
                    await _quotaManager.SetDirQuota(rootFolderPath, quotaBytes);
                }
            }

            // The check uses >= because the new folder would add one; e.g. with a quota of 10,
            // creation is refused once 10 folders exist, and a quota of 0 refuses every creation.
            if (sharedFoldersCount >= sharedFoldersCountQuota)
            {
                throw new Exception("Folder count quota exceeded. Quota: " + sharedFoldersCountQuota);
            }

            if (sharedFoldersList.FirstOrDefault(folder => folder.Name == sharedFolderIn.Name) != null)
            {
                // virtual folder with the same name already exist
                throw new Exception("Folder already exists.");
            }

            // The name returned by Create, not sharedFolderIn.Name, is reported as the new
            // folder's Name.
            var createdSharedFolder = await _fileShareManager.Create(sharedFolderIn.Path);
            var accessControlUpdater = new FolderAccessControlUpdater(_fileShareManager);
            // This runs after Create so that the owner and ACLs are applied to the directory just
            // made.
            await accessControlUpdater.UpdateOwnerAndAccessControl(sharedFolderIn);
            if (!isQuotaAtSubscriptionLevel)
            {
                quotaBytes = quotaInGB != -1 ? quotaBytes * quotaInGB : quotaInGB;
                await _quotaManager.SetDirQuota(sharedFolderIn.Path, quotaBytes);
            }

            return new SharedFolderOut { Name = createdSharedFolder, RootUNC = sharedFolderIn.Path };
        }

        /// <summary>
        /// Only the owner and ACLs change. The returned object is the listing entry read before the
        /// update, so its identity fields reflect the old ACLs. Any failure, including a missing
        /// folder, is logged and rethrown as a plain Exception carrying only the message.
        /// </summary>
        public async Task<SharedFolderOut> UpdateSharedFolder(SharedFolderIn sharedFolderIn)
        {
            try
            {
                var rootFolderPath = IsilonFileShareManager.GetParentDir(string.Format("{0}/", sharedFolderIn.Path));
                var sharedFolders = await _fileShareManager.ListSharedFolders(rootFolderPath);
                var existingSharedFolder = sharedFolders.FirstOrDefault(folder => folder.Name == sharedFolderIn.Name);

                if (existingSharedFolder == null)
                {
                    throw new Exception(string.Format("folder does not exists for the subscription"));
                }

                var accessControlUpdater = new FolderAccessControlUpdater(_fileShareManager);
                await accessControlUpdater.UpdateOwnerAndAccessControl(sharedFolderIn);

                return existingSharedFolder;
            }
            catch (Exception e)
            {
                EventLogLogger.LogError(e.Message);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Listing errors propagate. A folder name absent from the subscription listing makes this
        /// a silent no-op. isForceDelete is passed straight to the share manager.
        /// </summary>
        public async Task DeleteSharedFolder(string subscriptionId, string sharedFolderName, bool isForceDelete = false)
        {
            var sharedFolders = await _fileShareManager.ListSharedFolders(string.Format("/{0}", subscriptionId));
            var existingSharedFolder = sharedFolders.FirstOrDefault(folder => folder.Name == sharedFolderName);

            if (existingSharedFolder == null)
            {
                return;
            }

            try
            {
                var sharedFolderPath = string.Format("/{0}/{1}", subscriptionId, sharedFolderName);
                await _fileShareManager.Delete(sharedFolderPath, isForceDelete);
            }
            catch (Exception e)
            {
                // The log includes the full exception, but the rethrown Exception carries only its
                // message.
                EventLogLogger.LogWarning(string.Format("Error in Deleting Shared Folder/Directory Quotas. Subscription: {0}. Path: {1} Error: {2}", subscriptionId, existingSharedFolder.RootUNC, e));
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Re-applies quotas after a settings change: in subscription mode one quota goes on
        /// "/{subscriptionId}"; otherwise the same value goes on every listed folder. Errors are
        /// only logged, so a failure midway leaves earlier folders updated and later ones
        /// unchanged.
        /// </summary>
        public async Task UpdateSharedFoldersQuota(string subscriptionId, List<QuotaSetting> quotaSettings)
        {
            bool isQuotaAtSubscriptionLevel = quotaSettings.FirstOrDefault(q => q.Key == "SharedFoldersGBQuota") != null;
            // Casting the first factor to long makes the whole product long, so e.g. 3000 GB gives
            // 3221225472000 bytes instead of overflowing int.
            int quotaInGB = isQuotaAtSubscriptionLevel ? quotaSettings.First(q => q.Key == "SharedFoldersGBQuota").Value.TryParseInt(0) : quotaSettings.First(q => q.Key == "PerSharedFolderGBQuota").Value.TryParseInt(0);
            // As in the create path, -1 means no size limit and is passed through as -1 bytes.
            var quotaBytes = quotaInGB != -1 ? (long)1024 * 1024 * 1024 * quotaInGB : quotaInGB;
            var path = string.Format("/{0}", subscriptionId);

            try
            {
                if (isQuotaAtSubscriptionLevel)
                {
                    await _quotaManager.SetDirQuota(path, quotaBytes);
                }
                else
                {
                    var sharedFolders = await _fileShareManager.ListSharedFolders(path);
                    foreach (var sharedFolder in sharedFolders)
                    {
                        // updated the quota for each virtual folder
                        await _quotaManager.SetDirQuota(string.Format("{0}/{1}", path, sharedFolder.Name), quotaBytes);
                    }
                }
            }
            catch (Exception e)
            {
                EventLogLogger.LogWarning(string.Format("Error in Updating Directory Quotas. Subscription: {0}. Error: {1}", subscriptionId, e));
            }
        }
    }

}

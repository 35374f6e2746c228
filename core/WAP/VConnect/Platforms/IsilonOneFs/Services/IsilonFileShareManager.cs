using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using Newtonsoft.Json;
using System.Linq;
using SelbeLix.WAP.Common;
using System.Runtime.Caching;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services
{
    public class IsilonFileShareManager : IQuotaManagement, IFileShareManagement
    {
        private readonly OneFSRestHelper _client;
        private readonly string _oneFSPath;

        /// <summary>
        /// The Dir quotas cache by Root Path. Since StorageWatchdog service periodically tries to fetch the Dir quotas we cache them at cluster level (* by the way don't worry about cluster since the StorageClient is tenant specific).
        /// This brings down all the quotas, just for one cluster, in just one query.
        /// Note : MemoryCache is threadsafe, also we won't be removing cache entries explicitly (only after a day, for maintenance cleanup).
        /// Key - RootPath e.g /vConnect/Subscriptions/12345/Website.Azurewebsites, Value - List of DirQuotaUsage for all the child folders in the RootPath
        /// </summary>
        private static readonly MemoryCache _dirQuotaCache;

        /// <summary>
        /// A private lock for ensuring Dir Quota cache thread safety, only used while Adding to the cache; because
        //  MemoryCache.GetOrAdd is not AddOrGet and also doesn't guarantee just one object being added when accessed from multiple threads simultaneously.
        /// </summary>
        private static readonly object _dirQuotaCacheUpdateLock;

        /// <summary>The separator the Path methods below split on ("\\" on Windows, "/" under Mono on Linux).</summary>
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        static IsilonFileShareManager()
        {
            // Both are static, so every instance, whatever cluster it points at, shares one cache
            // and one lock. Entries are told apart only by root path.
            _dirQuotaCacheUpdateLock = new object();
            _dirQuotaCache = new MemoryCache("DirQuotaCache");
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IsilonFileShareManager(IsilonSettingData setting, string oneFSPath)
        {
            _client = new OneFSRestHelper(new Uri(setting.OneFSClusterUrl), setting.Username, setting.Password, null);
            _oneFSPath = oneFSPath;
        }

        public IsilonFileShareManager(OneFSRestHelper client, string oneFSPath)
        {
            _client = client;
            _oneFSPath = oneFSPath;
        }

        #region IQuotaManagement
        /// <summary>
        /// The path is cut to its last two segments before the quota lookup, so "/all/abc/share1"
        /// is looked up as "&lt;oneFSPath&gt;/abc/share1".
        /// </summary>
        public async Task SetDirQuota(string path, long quotaBytes)
        {
            string finalPath = GetOneFSLocalPathTwoFolderLevels(_oneFSPath, path);
            var q = await _client.GetDirQuotas(finalPath, false);
            if (q != null)
            {
                if (q.quotas.Count == 0)
                {
                    //we need to create the Quota

                    var dirQuota = new IsilonDirectoryQuota
                    {
                        path = finalPath
                    };

                    // A value of -1 means unlimited. The new quota is created unenforced with no
                    // hard threshold, and GetHardQuota reports such a quota as -1 again.
                    if (quotaBytes == -1)
                    {
                        dirQuota.enforced = false;   //don't show in UI if UI shows totalsize with no quota problems
                        dirQuota.thresholds.hard = null; //indicates unlimited quota
                    }
                    else
                    {
                        dirQuota.thresholds.hard = quotaBytes;
                    }

                    await _client.CreateDirQuotas(dirQuota);
                }
                else
                {
                    //Quota is existing...update it 
                    var existingQuota = q.quotas.FirstOrDefault();
                    if (quotaBytes == -1)
                    {
                        existingQuota.enforced = false;   //unlimited, same as a newly created unlimited quota
                        existingQuota.thresholds.hard = null; //indicates unlimited quota
                    }
                    else
                    {
                        existingQuota.thresholds.hard = quotaBytes; //Uses same counters we use to read quota 
                        existingQuota.enforced = true;
                    }

                    await _client.UpdateDirQuotas(existingQuota);
                }
            }

            //Sometimes GetDirQuotaUsage can run too soon to actually read the Value
            //Remove from cache, so it's read again
            var rootPath = GetParentDir(path) ?? $"/{this._oneFSPath}";
            // The cached child list for the parent is dropped, so the next GetDirQuotaUsage
            // re-reads the whole parent rather than serving the old hard limit for up to five
            // minutes. The fallback key must match the one used in GetDirQuotaUsage and
            // GetDirQuotaFromCache.
            RemoveDirQuotaFromCache(rootPath);
            
        }

       
        /// <summary>
        /// Converts Azure File share file path to Isilon OneFS path
        /// eg:
        /// Input paths.........:  "/all/[tenantid][subswithprefix]/share1" or "all/[tenantid][subswithprefix]/share1"
        /// Output isilon path..:  "StorageOneFS/cafs/All/SubscriptionRootFolders/all_[tenantid][subswithprefix]/share1";
        /// </summary>
        /// <returns></returns>
        public static string GetOneFSLocalPathTwoFolderLevels(string oneFSPath, string path)
        {

            // Example with oneFSPath "X": "/all/abc/share1" becomes "\all\abc\share1". Its
            // directory is "\all\abc" and that directory's parent is "\all", giving
            // "X/abc/share1". Only the last two segments survive.
            path = path.Replace("/", Sep);
            string subFolder = Path.GetDirectoryName(path);
            string parentSubFolder = Path.GetDirectoryName(subFolder);

            // A single segment such as "/share1" has the directory "\" and a null parent, giving
            // "X/share1".
            if (parentSubFolder == null)
            {
                //path level is just one 
                string vFolder = path.Replace(subFolder, "").Replace(Sep, "");
                return Path.Combine(oneFSPath, vFolder).Replace("\\", "/").Replace("//", "/");
            }

            // Replace removes every occurrence of the directory text, not just the prefix. The
            // result is the last segment only because the directory text normally appears once.
            string vDirectory = path.Replace(subFolder, "").Replace(Sep, "");
            string subDirectory = subFolder.Replace(parentSubFolder, "").Replace(Sep, "");

            return Path.Combine(oneFSPath, subDirectory, vDirectory).Replace("\\", "/").Replace("//", "/");
            
        }

        /// <summary>
        /// Converts Azure File share file path to Isilon OneFS path
        /// eg:
        /// Input paths.........:  "/all/[tenantid][subswithprefix]" or "all/[tenantid][subswithprefix]/share1"
        /// Output isilon path..:  "StorageOneFS/cafs/All/SubscriptionRootFolders/all_[tenantid][subswithprefix]
        /// </summary>
        /// <returns></returns>
        public static string GetOneFSLocalPathOneFolderLevel(string oneFSPath, string path)
        {

            path = path?.Replace("/", Sep);
            string subFolder = Path.GetDirectoryName(path);
            string parentSubFolder = Path.GetDirectoryName(subFolder);

            // Only the last segment is kept, so "/all/abc" with oneFSPath "X" gives "X/abc". A
            // null path falls back to oneFSPath alone.
            string finalFolder = path?.Replace(subFolder, "").Replace(Sep, "");
            return Path.Combine(oneFSPath, finalFolder ?? "").Replace("\\", "/").Replace("//", "/");
        }

        /// <summary>
        /// Converts the virtual folder life to Real file share path
        /// example and default output for 210023AAD989FAD8998DB0070DB22/all/1223141AAD_website/share1/folder2=/clusters/snapshottestaccess/snapshottestaccess/StorageOneFS/cafs/All/SubscriptionRootFolders/all_210023AAD989FAD8998DB0070DB22_1223141AAD_Website.Function_share1/
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetVirtualFolderToFileSharePath(string path)
        {
            return GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path);
        }

        /// <summary>
        /// Gets the DirQuota for all the child subfolders of a  vFolder Path including the vFolder itself
        /// We read this many quotas for a vFolder, because we know regardless the quota and usage, if any of the child
        /// dir of vFolder has one. Since the child folders typically get created when a user adds a mapped drive within their file sharing environment
        /// We should read this at a vFolder (3 folder level) level. If we read only at a subscription level (5 folder level) we only get the quota usage of
        /// the customer drive (share1) and not what he actually uses [through other folders like logfiles, data etc...]
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        public async Task<List<DirQuotaUsage>> GetChildDirQuotaUsage(string rootPath)
        {
            // Every entry is tagged with the caller's rootPath, not the OneFS path, so that it
            // matches the key GetDirQuotaFromCache looks entries up by.
            var dirQuotas = new List<DirQuotaUsage>();
            string path = GetOneFSLocalPathOneFolderLevel(this._oneFSPath, rootPath);
            var r = await _client.GetDirQuotas(path, true);
            foreach (var dir in r.quotas)
            {
                long oneFsHardQuota = GetHardQuota(dir);
                dirQuotas.Add(new DirQuotaUsage()
                {
                    Id = dir.id,
                    RootPath = rootPath,
                    Path = dir.path,
                    HardQuota = oneFsHardQuota,
                    Nodes = dir.usage.inodes,
                    UsedLogical = dir.usage.logical,
                    UsedPhysical = dir.usage.physical
                });
            }

            return dirQuotas;
        }

        /// <summary>
        /// Gets the DirQuota usage stats for an a single directory i.e not dir and its children
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task<DirQuotaUsage> GetDirQuotaUsage(string path)
        {
            EventLogLogger.LogInfo($"{GetType().Name} - Fetching DirQuotaUsage for path: '{path}'");
            //************CacheCheck for VFolders***********
            string rootPath = GetParentDir(path);
            // A null parent (a single-segment path such as "/all") is cached under "/<oneFSPath>".
            // The same fallback is used for reading, adding and removing, so the three always
            // agree on the key.
            if (GetDirQuotaFromCacheUsingRootPath(rootPath ?? $"/{this._oneFSPath}") == null)
            {
                //OK so values on the Parent Folder have not been read, lets read them, they'll be cached after this and used by all the other folders of interest
                var r = await GetChildDirQuotaUsage(rootPath);
                
                // If another thread cached this root first, MemoryCache.Add returns false and
                // keeps the existing list. The freshly read list is then discarded rather than
                // replacing it.
                AddDirQuotaToCache(rootPath ?? $"/{this._oneFSPath}", r);
                
            }

            //Check the Dir Quota and Usage for this content dare i say.... is in the cache now !
            var q = GetDirQuotaFromCache(path);
            if (q != null)
            {
                //voila nothing to do here
                return q;
            }

            //************END CacheCheck***********
            
            //if we get here, we cannot use the quota off the VFolder Root Path, so we'll make a but ugly call to DirectoryQuotas API to fetch this particular directory quota
            string finalPath = GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path);
            EventLogLogger.LogInfo($"{GetType().Name} - Fetching DirQuotas for path: '{finalPath}'");
            var r1 = await _client.GetDirQuotas(finalPath, false);

            //check if lazy quota creation has happened in the Data Driven layer Or if we did add it ooselves a few mins back, but our value still wasn't read in a query cached earlier
            if (r1.quotas.Count == 0)
            {
                // Null means no quota exists on the folder yet. Callers must handle it, because
                // nothing is cached for this case and the next call queries again.
                return null;
            }

            var dir = r1.quotas.FirstOrDefault();
            long subOneFsHardQuota = GetHardQuota(dir);

            var dirQ = new DirQuotaUsage()
            {
                Id = dir.id,
                RootPath = rootPath ?? $"/{this._oneFSPath}",
                Path = dir.path,
                HardQuota = subOneFsHardQuota,
                Nodes = r1.quotas.FirstOrDefault().usage.inodes,
                UsedLogical = r1.quotas.FirstOrDefault().usage.logical,
                UsedPhysical = r1.quotas.FirstOrDefault().usage.physical

            };

            // The single result is appended to the root's cached list. That list keeps the expiry
            // it was first added with, so appending never extends the five minutes.
            AddDirQuotaToCache(dirQ);
            return dirQ;


        }
        #endregion

        #region IFileShareManagement

        public async Task<DirAcls> GetDirAclsForVirtualFolder(string virtualFolderPath)
        {
            //Get actual fileshare path
            var aclsResult = new DirAcls();

            var actualPath = GetVirtualFolderToFileSharePath(virtualFolderPath);

            //make an API call
            var result = await _client.GetDirAcl(actualPath);
            #region GetDirAcl Verification/Exceptions
            if (result.owner != null)
            {
                aclsResult.Owner = new DirUser { Name = result.owner.name, Type = result.owner.type };
            }

            if (result.acl == null)
            {

                var errStr = $"{GetType().Name} - GetDirAcl(): Isilon client returned a null ACL list.\n" +
                             $"vFolder Path: {virtualFolderPath}";

                EventLogLogger.LogWarning(errStr);
                // A null ACL list throws, whereas null individual entries are only logged and
                // skipped.
                throw new ApplicationException(errStr);
            }
            #endregion
            foreach (var acl in result.acl)
            {
                #region Isilon Acl Verification
                if (acl == null)
                {
                    EventLogLogger.LogWarning($"{GetType().Name} - GetDirAcl(): One of the DirACL returned by Isilon client is null.\n" +
                                           $"vFolder Path: {virtualFolderPath}");
                    continue;
                }

                var trustee = acl.trustee;
                if (trustee == null)
                {
                    // Entries without a trustee are dropped silently, unlike null entries, which
                    // are logged.
                    continue;
                }

                // An entry counts as read-only unless it holds at least one right from
                // DirReadWriteAcls. An entry with null access rights therefore stays read-only
                // with an empty rights string.
                bool isRead = true;
                foreach (var readWriteAcl in DirAccessRightsConstants.DirReadWriteAcls)
                {
                    if (acl.accessrights != null && acl.accessrights.Contains(readWriteAcl))
                    {
                        isRead = false;
                        break;
                    }
                }
                #endregion
                var user = new DirUser { Name = trustee.name, Type = trustee.type };
                string aclString = string.Empty;
                if (acl.accessrights != null)
                {
                    aclString = string.Join(",", acl.accessrights);
                }
                else
                {
                    EventLogLogger.LogWarning($"{GetType().Name} - GetDirAcl(): A DirACL returned by Isilon client has its AccessRights as null.\n" +
                                           $"vFolder Path: {virtualFolderPath}\nDirACL trustee: {trustee}");
                }
                var isilonDirAcl = new DirAcl { User = user, AccessRights = aclString, IsReadOnly = isRead };
                aclsResult.Acls.Add(isilonDirAcl);
            }

            return aclsResult;
        }

        public async Task<long> GetDirQuota(string path)
        {
            // Unlike the other members, the path is joined as given, without two-level conversion.
            // No quota reads as 0 here, not -1 or null.
            string finalPath = this._oneFSPath + "/" + path;
            var r = await _client.GetDirQuotas(finalPath, false);

            //check if lazy quota creation has happened in the Data Driven layer Or if we did add it ooselves a few mins back, but our value still wasn't read in a query cached earlier
            if (r.quotas.Count == 0)
            {
                return 0;
            }

            return GetHardQuota(r.quotas.FirstOrDefault());

        }


        public async Task<bool> IsExists(string path)
        {
            var finalPath = GetOneFSLocalPathTwoFolderLevels(_oneFSPath, path);
            
            //Fixes the "//" prefix issue from actualpath var 
            return await _client.IsExists(finalPath);
        }

        public async Task<List<SharedFolderOut>> ListSharedFolders(string path)
        {
            //Converts Service Endpoint provided path return by provider to Isilon Physical path
            var actualPath = GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path);
            // The folder listing is capped at 20 entries.
            return await _client.ListFolders(actualPath, 20);
        }

        public async Task<string> Create(string path)
        {
            //Converts Service Endpoint provided path return by provider to Isilon Physical path
            var actualPath = GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path);
            // The caller's own path is returned, not the OneFS path, so later calls on this
            // manager convert it again.
            await _client.CreateDir(actualPath);
            //Return isilon Path provided by us
            return path;
        }

        public async Task<bool> CanDelete(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("CanDelete: Path argument can not be null.");
            }

            var actualPath = GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path);

            // One child is enough to decide. A null response or a null child list counts as
            // "cannot delete".
            var result = await _client.GetChildren(actualPath, limit: 1);
            if (result != null && result.children != null && result.children.Count == 0)
            {
                return true;
            }

            return false;
        }

        public async Task<bool> CanDeleteSubscriptionUNC(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("CanDeleteSubscriptionUNC: Path argument can not be null.");
            }
            var actualPath = GetOneFSLocalPathOneFolderLevel(this._oneFSPath, path);

            var result = await _client.GetChildren(actualPath, limit: 1);
            if (result != null && result.children != null && result.children.Count == 0)
            {
                return true;
            }

            return false;

        }

        public async Task Delete(string path, bool isForce = false)
        {
            try
            {
                // The "has content" exception is not a RESTObjectNotFoundException, so it reaches
                // the caller. Only a not-found REST error is logged and swallowed.
                if (!isForce && !await CanDelete(path))
                {
                    throw new Exception("Path contains content, first delete the folders and contents and try again");
                }

                // isForce is appended as the recursive query flag, so a forced delete also removes
                // all contents.
                string finalPath = $"{GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path)}?recursive={isForce}";

                // The quota is removed before the directory. DeleteDirQuotas never throws on REST
                // faults, so a quota problem does not stop the directory delete.
                await DeleteDirQuotas(path);
                await _client.DeleteDir(finalPath);
            }
            catch (RESTObjectNotFoundException rne)
            {
                EventLogLogger.LogError(rne.Message);
            }
        }

        public async Task DeleteDirQuotas(string path)
        {
            //IMPORTANT: In this operation we don't want to Recurrsively delete Directories. 
            //because we don't want to remove the quotas of children Directories

            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("DeleteDirQuotas: Path can not be empty");
            }

            string finalPath = GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path);
            try
            {
                await _client.DeleteDirQuotas(finalPath);

            }
            catch (RESTFaultException e)
            {

                //if the quota is not found we can ignore.
                var errors = JsonConvert.DeserializeObject<IsilonErrors>(e.Response);
                if (errors.errors.Any(er => er.code == "AEC_NOT_FOUND"))
                {

                    EventLogLogger.LogWarning(e.Message);
                    // A missing quota returns here, before the cache removal below.
                    return;
                }
                else //log it for tracking, but don't throw the exception, otherwise delete will happen partially
                {
                    // Other REST faults are only logged, so the surrounding Delete can still
                    // remove the directory.
                    EventLogLogger.LogError(e.Message);
                }
            }

            //remove this DirQuota from the cache
            RemoveDirQuotaFromCache(finalPath);
        }

        public async Task DeleteSubscriptionUNC(string path, bool isForce = false)
        {
            try
            {
                // The "has content" exception is not a RESTFaultException and propagates. Only
                // REST faults from the listing or the delete are downgraded to warnings.
                if (!isForce && !await CanDeleteSubscriptionUNC(path))
                {
                    throw new Exception("Subscription UNC contains content, first delete the folders and contents and try again");
                }

                string finalPath = GetOneFSLocalPathOneFolderLevel(this._oneFSPath, path);
                // Only the last path segment is kept before the delete, and no quota is removed
                // for this folder level.
                await _client.DeleteDir(finalPath);
                EventLogLogger.LogInfo($"Subscription UNC Delete submitted Successfully. Path: {finalPath}");
            }
            catch (RESTFaultException e)
            {
                // since delete happens when the subscription quota is reset from MaxStorageQuota to current fileShareUsage and half of the subscriptions won't have any content at that time (as per design CA and our folder structure are in sync. Also RP adds files to file.core ONLY AFTER a vConnect user logs in from SQL first time, so very low chance the subscription has been used, if there are issues that can be handled at the Storage Management Service level, were insuring we won't fail here to avoid errors when failures occur when reseting quotas (quota reset fails, if we throw exceptions so we track this but don't fail here), 
                EventLogLogger.LogWarning($"DeleteSubscriptionUNC REST Fault. Path: {path}. Error: {e.ToString()}");
            }
        }

        public async Task<FileShareManagementResult> SetOwnerAndSecurity(string path, string owner, DirAclIdentities identitiesToAdd, DirAclIdentities identitiesToRemove)
        {
            try
            {
                string finalPath = GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path);
                await _client.SetDirOwnerAcl(finalPath, owner, identitiesToAdd, identitiesToRemove);
                return new FileShareManagementResult(true);
            }
            catch (RESTFaultException e)
            {

                try
                {
                    var errors = JsonConvert.DeserializeObject<IsilonErrors>(e.Response);
                    if (errors != null)
                    {
                        // Only an "Invalid trustee" error, matched case-insensitively, becomes a
                        // failed result. Every other fault is rethrown.
                        if (errors.errors.Any(er => string.Equals(er.message, "Invalid trustee", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            return new FileShareManagementResult(false)
                            {
                                ErrorMessage =
                                    "Atleast one of the security identities (user/group) is invalid. Please check and try again or contact administrator."
                            };
                        }
                    }
                }
                catch (Exception se)
                {
                    // A response that cannot be parsed is logged here. The original REST fault is
                    // still rethrown below with its stack intact.
                    EventLogLogger.LogError(se.Message);
                }

                // Cannot Handle Exception gracefully, throw it forward, to the clientUI
                throw;

            }

        }

        public async Task<string> GetOwner(string path)
        {
            string finalPath = GetOneFSLocalPathTwoFolderLevels(this._oneFSPath, path);
            return await _client.GetDirOwnerAttribute(finalPath);

        }

        #endregion


        #region Private (Enhanced) Methods

        /// <summary>
        /// Gets the directory quota from the directory quota cache if it is present
        /// otherwise null
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public DirQuotaUsage GetDirQuotaFromCache(string dirPath)
        {
            // Empty or null paths return null without touching the cache.
            if (string.IsNullOrEmpty(dirPath))
            {
                return null;
            }

            //infer parent Root path -- 5folder level
            var rootPath = GetParentDir(dirPath);

            //1. get the directory quotas from cache based on root path
            var dirQuotas = GetDirQuotaFromCacheUsingRootPath(rootPath ?? $"/{this._oneFSPath}");
            if (dirQuotas == null)
            {
                return null;
            }

            // get the relative Path in Isilon
            var oneFsDirPath = GetVirtualFolderToFileSharePath(dirPath);

            // find the relevant quota from the data
            return (dirQuotas.FirstOrDefault(d => CompareDirPath(d.Path, oneFsDirPath)));
        }

        /// <summary>
        /// Fetches the dirquotas from the cache using the root path
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        private List<DirQuotaUsage> GetDirQuotaFromCacheUsingRootPath(string rootPath)
        {
            // A missing or expired key returns null, and so does a value that is not a list.
            return _dirQuotaCache[rootPath] as List<DirQuotaUsage>;
        }

        /// <summary>
        /// Adds a single dirquota to the cache (under the root path of the passed dirquota)
        /// </summary>
        /// <param name="dirQuota"></param>
        private void AddDirQuotaToCache(DirQuotaUsage dirQuota)
        {
            // The lock makes the read-create-append sequence atomic across threads. The list is
            // mutated in place, so other threads reading from the cache see the new entry at once.
            lock (_dirQuotaCacheUpdateLock)
            {
                // fetch the map from rootpath --> dirquota from the cache
                var dirQuotas = GetDirQuotaFromCacheUsingRootPath(dirQuota.RootPath);
                if (dirQuotas == null)
                {
                    dirQuotas = new List<DirQuotaUsage>();
                    //add an empty list for this root path
                    AddDirQuotaToCache(dirQuota.RootPath, dirQuotas);
                }

                dirQuotas.Add(dirQuota);
            }
        }

        /// <summary>
        /// Adds a dirquota to the cache based on a root path
        /// </summary>
        /// <param name="rootPath"></param>
        /// <param name="dirQuotas"></param>
        private void AddDirQuotaToCache(string rootPath, List<DirQuotaUsage> dirQuotas)
        {
            // The expiry is absolute: five minutes after the list was first added, however often
            // it is read or appended to.
            _dirQuotaCache.Add(rootPath, dirQuotas, DateTimeOffset.Now.AddMinutes(5));   //since monitoring is 30 min. we don't have to worry about the dirquota usage being 5 minutes old
        }

        private void RemoveDirQuotaFromCache(string rootPath)
        {
            _dirQuotaCache.Remove(rootPath);            
        }
        
        #endregion

        #region Static Methods

        /// <summary>
        /// Helper method to get the Hard quota from an Isilon directory
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private long GetHardQuota(IsilonDirectoryQuotaWithUsage dir)
        {
            //Who said Nullable Booleans are bad??? :)
            if (dir.enforced == false)
            {
                //we don't enforce quotas hard value doesn't matter
                return -1;
            }

            if (dir.thresholds == null || dir.thresholds.hard == null)
            {
                EventLogLogger.LogWarning($"{GetType().Name} - Quota for a Directory is not set." +
                                       $"\nDirectory Name: {dir.path}" +
                                       $"\nDirectory Id: {dir.id}");

                // Reporting long.MaxValue means "no limit" to callers comparing usage against the
                // quota, so they never see a breach.
                return long.MaxValue;
            }

            return dir.thresholds.hard.Value;
        }

        /// <summary>
        /// Gets the immediate parent directory for a path separated by either "/" or "\"
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetParentDir(string path)
        {
            string fullPath = path;

            //remove any trailing path separators
            while (fullPath.EndsWith("/") || fullPath.EndsWith("\\"))
            {
                fullPath = fullPath.Remove(fullPath.Length - 1, 1);
            }

            //try using "/"" first in case of Azure Endpoints like "fileshare/tenantid/subid1/blah"            
            int i = fullPath.LastIndexOf('/');
            // i > 0 ignores a separator in position 0, so "/all" yields null and "fileshare/t/s"
            // yields "fileshare/t". Trailing separators are removed first, so "a/b/" yields "a".
            if (i > 0)
            {
                return fullPath.Substring(0, i);
            }

            //if not try using "\"" last in case of UNC path names like "\\xyz\data\tenantid\subid1\blah"
            i = fullPath.LastIndexOf('\\');
            if (i > 0)
            {
                return fullPath.Substring(0, i);
            }

            //nothing found
            return null;
        }

        /// <summary>
        /// Compares dir path strings after making them uniform - removing any differences in path separators (Mixed use of both "/" and "\")
        /// and leading/trailing path separators
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static bool CompareDirPath(string path1, string path2)
        {
            //1. Convert path2s to uniform format
            string s1 = path1.Replace("\\", "/").Replace("//", "/");

            //2. Convert path2s to uniform format
            string s2 = path2.Replace("\\", "/").Replace("//", "/");

            // 3. Remove leading slashes
            if (s1.StartsWith("/"))
            {
                s1 = s1.Remove(0, 1);

            }
            if (s2.StartsWith("/"))
            {
                s2 = s2.Remove(0, 1);
            }

            //now remove any trailing slashes
            if (s1.EndsWith("/"))
            {
                s1 = s1.Remove(s1.Length - 1, 1);
            }

            if (s2.EndsWith("/"))
            {
                s2 = s2.Remove(s2.Length - 1, 1);
            }

            // 4. Compare final values
            return s1.Equals(s2, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

    }

}

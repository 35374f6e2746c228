/*
 * Declares asynchronous operations over directory paths for file shares: checking existence,
 * listing shared folders, creating, deleting after a CanDelete check with an optional force flag,
 * reading and changing owner and ACL identities, and mapping a virtual folder path to a file share
 * path.
 */
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services
{
    public interface IFileShareManagement
    {
        Task<bool> IsExists(string path);

        Task<List<SharedFolderOut>> ListSharedFolders(string path);

        Task<string> Create(string path);

        Task<bool> CanDelete(string path);
        Task Delete(string path, bool isForce = false);

        Task<bool> CanDeleteSubscriptionUNC(string path);
        Task DeleteSubscriptionUNC(string path, bool isForce = false);

        Task<string> GetOwner(string path);
        Task<FileShareManagementResult> SetOwnerAndSecurity(string path, string owner, DirAclIdentities identitiesToAdd, DirAclIdentities identitiesToRemove);

        Task<DirAcls> GetDirAclsForVirtualFolder(string virtualFolderPath);

        string GetVirtualFolderToFileSharePath(string path);
    }
}

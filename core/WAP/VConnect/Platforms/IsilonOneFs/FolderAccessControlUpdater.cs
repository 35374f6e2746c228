using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs.Services;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs
{
    /// <summary>
    /// Brings a folder's ACL in line with a subscription's requested identities by sending only the
    /// entries that differ from what the cluster already holds.
    /// </summary>
    public class FolderAccessControlUpdater
    {
        private readonly IFileShareManagement fileShareManager;
        private readonly List<string> identitiesToIgnore;

        public FolderAccessControlUpdater(
            IFileShareManagement fileShareManager,
            List<string> identitiesToIgnore = null)
        {
            this.fileShareManager = fileShareManager;
            this.identitiesToIgnore = identitiesToIgnore;
        }

        /// <summary>
        /// Updates the owner and security for the specified shared folder.
        /// </summary>
        /// <param name="input">The input containing the ACL group and user identities</param>
        /// <param name="subscriptionAdminId">Id of the Subscription Admin</param>
        /// <returns>The response of the operation</returns>
        /// <exception cref="SelbeLixOpError">Thrown when the operation isn't successful.</exception>
        public async Task UpdateOwnerAndAccessControl(SharedFolderIn input, string subscriptionAdminId = null)
        {
            // The subscription admin is always given read-write user access. With a null
            // RwUserIdentities this yields ",admin", and SplitCsv drops the empty leading entry.
            if (subscriptionAdminId != null)
            {
                input.RwUserIdentities = string.Join(
                    ",", new string[] { input.RwUserIdentities ?? "", subscriptionAdminId }
                );
            }
            // Existing entries for the folder owner and for ignored identities are left out here,
            // so they are never scheduled for removal.
            var existingIdentities = GetDirAclIdentities(await fileShareManager.GetDirAclsForVirtualFolder(input.Path), identitiesToIgnore);
            // Each of the four categories is diffed on its own, so an identity moving from
            // read-write to read-only shows up as a removal in one list and an addition in the
            // other.
            var diff = ComputeAccessControlDifference(input, existingIdentities);

            // Ownership is always reset to root whatever the current owner is; ShouldAddIdentity
            // relies on the owner being excluded from the ACL lists.
            var owner = "root";

            var sb = new StringBuilder();
            sb.AppendLine($"Calling fileShareManager.SetOwnerAndSecurity for Folder Path:\n {input.Path}")
                .AppendFormat($"Owner: {owner}\n")
                .AppendFormat($"Identities to add: [ {diff.ToAdd} ]\n")
                .AppendFormat($"Identities to remove: [ {diff.ToRemove} ]\n");

            EventLogLogger.LogInfo(sb.ToString());

            string errorMessagePrefix = $"Isilon - Error when updating access control list for virtual folder '{input.Name}'\n";

            try
            {
                // A failed result is logged and rethrown as SelbeLixOpError. Any other exception
                // is logged with the prefix and rethrown unchanged.
                var res = await fileShareManager.SetOwnerAndSecurity(input.Path, owner, diff.ToAdd, diff.ToRemove);

                if (!res.IsSuccess)
                {
                    EventLogLogger.LogWarning(errorMessagePrefix
                        + $"Folder label: {input.Name}\n"
                        + $"Error Message: {res.ErrorMessage}");
                    throw new SelbeLixOpError(res.ErrorMessage);
                }
            }
            catch (SelbeLixOpError)
            {
                // This also prevents the generic Exception handler from catching this.
                throw;
            }
            catch (Exception e)
            {
                EventLogLogger.LogWarning($"{errorMessagePrefix}\n"
                    + $"Exception:\n{e }");
                throw;
            }
        }

        /// <summary>
        /// Compares the existing dir acl identities to the requested identities from the input, and returns a
        /// DirAclIdentitiesDiff which contains the new dir acl identities to add as well as existing identities
        /// that should be removed.
        /// </summary>
        /// <param name="sharedFolder">input</param>
        /// <param name="existingIdentities">existing dir acl identities containing group read/write, group read only, user read/write, user read only</param>
        /// <returns></returns>
        private static DirAclIdentitiesDiff ComputeAccessControlDifference(
            SharedFolderIn sharedFolder,
            DirAclIdentities existingIdentities)
        {
            // Except gives set difference with ordinal, case-sensitive matching and drops
            // duplicates. Input "a,b,b" against existing ["b","c"] adds ["a"] and removes ["c"].
            // Entries are not trimmed, so " b" is not equal to "b".
            var inputRwGroupList = SplitCsv(sharedFolder.RwGroupIdentities).ToList();
            var existingRwGroupList = existingIdentities.RwGroupIdentities;
            var groupRWListToAdd = inputRwGroupList.Except(existingRwGroupList).ToList();
            var groupRWListToRemove = existingRwGroupList.Except(inputRwGroupList).ToList();

            var inputRoGroupList = SplitCsv(sharedFolder.RoGroupIdentities).ToList();
            var existingRoGroupList = existingIdentities.RoGroupIdentities;
            var groupROListToAdd = inputRoGroupList.Except(existingRoGroupList).ToList();
            var groupROListToRemove = existingRoGroupList.Except(inputRoGroupList).ToList();

            var inputRwUserList = SplitCsv(sharedFolder.RwUserIdentities).ToList();
            var existingRwUserList = existingIdentities.RwUserIdentities;
            var userRWListToAdd = inputRwUserList.Except(existingRwUserList).ToList();
            var userRWListToRemove = existingRwUserList.Except(inputRwUserList).ToList();

            var inputRoUserList = SplitCsv(sharedFolder.RoUserIdentities).ToList();
            var existingRoUserList = existingIdentities.RoUserIdentities;
            var userROListToAdd = inputRoUserList.Except(existingRoUserList).ToList();
            var userROListToRemove = existingRoUserList.Except(inputRoUserList).ToList();

            var addIdentitiesListContainer = new DirAclIdentities(
                groupRWListToAdd,
                groupROListToAdd,
                userRWListToAdd,
                userROListToAdd);

            var removeIdentitiesListContainer = new DirAclIdentities(
                groupRWListToRemove,
                groupROListToRemove,
                userRWListToRemove,
                userROListToRemove);

            var diffList = new DirAclIdentitiesDiff
            {
                ToAdd = addIdentitiesListContainer,
                ToRemove = removeIdentitiesListContainer
            };

            return diffList;
        }

        /// <summary>
        /// Parses acls from isilon into rw - group/user; ro - group/user lists
        /// </summary>
        /// <param name="dirAcls"></param>
        /// <returns></returns>
        public static DirAclIdentities GetDirAclIdentities(
            DirAcls dirAcls,
            List<string> identitiesToIgnore = null)
        {
            var rwGroup = new List<string>();
            var roGroup = new List<string>();
            var rwUser = new List<string>();
            var roUser = new List<string>();

            // Entries with no user or no user name are skipped. Any type other than "group"
            // (matched case-insensitively) is treated as a user.
            foreach (var dirAcl in dirAcls.Acls)
            {
                if (dirAcl.User != null && dirAcl.User.Name != null && ShouldAddIdentity(dirAcls, identitiesToIgnore, dirAcl))
                {
                    if (string.Equals(dirAcl.User.Type, "group", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (dirAcl.IsReadOnly) roGroup.Add(dirAcl.User.Name);
                        else rwGroup.Add(dirAcl.User.Name);
                    }
                    else
                    {
                        if (dirAcl.IsReadOnly) roUser.Add(dirAcl.User.Name);
                        else rwUser.Add(dirAcl.User.Name);
                    }
                }
            }

            return new DirAclIdentities()
            {
                RwGroupIdentities = rwGroup,
                RoGroupIdentities = roGroup,
                RwUserIdentities = rwUser,
                RoUserIdentities = roUser
            };
        }

        /// <summary>
        /// Determines if we should add the dir acl identities. We need to exclude the owner of the folder for example,
        /// usually root, and identities to ignore that are passed in such as Active Directory/LDAP.
        /// </summary>
        /// <param name="dirAcls"></param>
        /// <param name="identitiesToIgnore"></param>
        /// <param name="dirAcl"></param>
        /// <returns></returns>
        private static bool ShouldAddIdentity(DirAcls dirAcls, List<string> identitiesToIgnore, DirAcl dirAcl)
        {
            // onefs will add the owner of the folder to the acl list, so we need to make sure we don't set it again.
            // which would throw an error saying that the owner can't be set.

            var isNotOwner = dirAcls.Owner?.Name == null || !dirAcls.Owner.Name.Equals(dirAcl.User.Name);

            // occasionally, identities such as LDAP will show up as a dir acl. Here we check if it is in the list
            // of identities to ignore and not add it to the dir acl.
            var isNotIdentityToIgnore = identitiesToIgnore?.Contains(dirAcl.User.Name, StringComparer.OrdinalIgnoreCase) ?? false;
            // The local variable holds "is in the ignore list" despite its name, which is why it
            // is negated here. A null ignore list ignores nothing.
            return isNotOwner && !isNotIdentityToIgnore;
        }

        /// <summary>
        /// Returns an empty array for null. Empty segments such as in "a,,b" or a trailing comma
        /// are dropped.
        /// </summary>
        public static string[] SplitCsv(string csvString)
        {
            if (csvString == null)
            {
                return new string[0];
            }

            return csvString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string ToCsv(List<string> list)
        {
            if (list == null)
            {
                return string.Empty;
            }

            return string.Join(", ", list);
        }
    }
}

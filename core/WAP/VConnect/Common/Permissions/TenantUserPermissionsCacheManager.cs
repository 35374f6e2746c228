/*
 * Keeps a process-wide map from each connected user to the entities that user may reach, and
 * evicts entries when the sources of those permissions change. Callers fill it through Update and
 * read it through Get, which returns null on a miss, so the caller must compute the entry and
 * store it again. Each On... handler first gathers the affected users while holding _cacheLock. It
 * then releases the lock and calls Remove for each user, which takes the lock again. Nothing is
 * rebuilt here; the next Get for an evicted user simply misses.
 */
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Common.Permissions
{
    class TenantUserPermissionsCacheManager
    {
        public TenantUserPermissionsCacheManager()
        {
        }

        /// <summary>
        /// Every member of this class reads and writes this map under _cacheLock. Key matching
        /// depends on how ConnectedUserInfo compares for equality.
        /// </summary>
        public static Dictionary<ConnectedUserInfo, ConnectedUserPermittedEntities> TenantUserPermissionsCache = new Dictionary<ConnectedUserInfo, ConnectedUserPermittedEntities>();

        /// <summary>
        /// A single static lock guards the static map for every caller, whatever instance, if any,
        /// they come through.
        /// </summary>
        static readonly object _cacheLock = new object();

        #region Event_Handler
        /// <summary>
        /// Evicts users affected by role changes on a resource group. A user identity evicts only
        /// that user, if cached. Any other group evicts every cached user except the one whose
        /// UserId equals the default admin username. The default group evicts everyone. Example:
        /// with cached users A, admin and B, one non-default group entry evicts A and B.
        /// </summary>
        public static void OnUpdateResourceGroup(ICollection<UserIdentityResourceGroupRoleInfo> p)
        {
            var usersToUpdate = new List<ConnectedUserInfo>();

            lock (_cacheLock)
            {
                foreach (var cep in p)
                {
                    if (cep.IdentityType == DataContracts.Roles.IdentityType.User)
                    {
                        var u = TenantUserPermissionsCache.Keys.FirstOrDefault(k => k.UserId == cep.Identity);
                        // The list check keeps each user once when several entries name the same
                        // identity.
                        if (u != null && !usersToUpdate.Contains(u)) usersToUpdate.Add(u);
                    }
                    else
                    {
                        if (cep.Identity != Api.Consts.DefaultGroupName)
                        {
                            foreach (var u in TenantUserPermissionsCache.Keys.Where(k => k.UserId != Api.Consts.DefaultAdminUsername))
                            {
                                if (!usersToUpdate.Contains(u)) usersToUpdate.Add(u);
                            }
                        }
                        else
                        {
                            // For the default group, every cached user is evicted, since its roles
                            // apply to all users, including for resource groups not yet cached.
                            foreach (var u in TenantUserPermissionsCache.Keys)
                            {
                                if (!usersToUpdate.Contains(u)) usersToUpdate.Add(u);
                            }
                        }
                    }
                }
            }

            // Removal happens after enumeration of Keys has ended, because removing while
            // enumerating would throw. Remove ignores users that are already gone.
            foreach (var u in usersToUpdate)
            {
                Remove(u);
            }
        } 

        public static void OnUpdateResourceGroup(long p)
        {
            var usersToUpdate = new List<ConnectedUserInfo>();
            lock (_cacheLock)
            {
                foreach (var kv in TenantUserPermissionsCache)
                {
                    // Evicts every user whose cached resource groups include the given group id.
                    if (kv.Value.GetAllResourceGroupInfos().Any(r => r.Id == p)) usersToUpdate.Add(kv.Key);
                }
            }
            foreach(var u in usersToUpdate)
            {
                Remove(u);
            }
        }

        public static void OnUpdateUserGroupRole(DataContracts.UserGroups.UserGroupInfo p)
        {
            var usersToUpdate = new List<ConnectedUserInfo>();

            lock (_cacheLock)
            {
                foreach (var user in p.Users)
                {
                    // Only users that already have an entry are collected; group members without
                    // one are ignored.
                    ConnectedUserInfo u = TenantUserPermissionsCache.Keys.FirstOrDefault(k => k.UserId == user);
                    if (u != null && !usersToUpdate.Contains(u)) usersToUpdate.Add(u);
                }
            }

            foreach (var u in usersToUpdate)
            {
                Remove(u);
            }
        }

        public static void OnUpdateSubscription(string p)
        {
            var usersToUpdate = new List<ConnectedUserInfo>();
            lock (_cacheLock)
            {
                foreach (var kv in TenantUserPermissionsCache)
                {
                    // Compares by SubscriptionId against every subscription the cached entry can
                    // reach.
                    if (kv.Value.GetAllAccesibleSubscriptionInfos().Any(s => s.SubscriptionId == p)) usersToUpdate.Add(kv.Key);
                }
            }
            foreach (var u in usersToUpdate)
            {
                Remove(u);
            }
        }
        #endregion

        /// <summary>
        /// Takes no lock of its own; Update and Remove call it only while they hold _cacheLock.
        /// </summary>
        private static Boolean Contains(ConnectedUserInfo p)
        {            
            return TenantUserPermissionsCache.ContainsKey(p);
        }

        #region public_methods
        /// <summary>
        /// Both ContainsKey and the indexer run inside the lock, so no eviction can happen between
        /// them. A miss returns null.
        /// </summary>
        public static ConnectedUserPermittedEntities Get(ConnectedUserInfo p)
        {
            lock(_cacheLock)
            { 
                if (TenantUserPermissionsCache.ContainsKey(p)) return TenantUserPermissionsCache[p];
            }

            return null;
        } 
        public static void Update(ConnectedUserInfo p, List<UserIdentityInfo> s)
        {
            // Builds the permitted-entities object from the user and the identity list, then
            // stores it through the other overload.
            Update(new ConnectedUserPermittedEntities(p, s));
        }

        public static void Update(ConnectedUserPermittedEntities p)
        {
            lock (_cacheLock)
            {
                // Either branch leaves exactly one entry keyed by p.ConnectedUser, and the newest
                // value replaces any older one.
                if (Contains(p.ConnectedUser))
                {
                    TenantUserPermissionsCache[p.ConnectedUser] = p;
                }
                else
                {
                    TenantUserPermissionsCache.Add(p.ConnectedUser, p);
                }
            }
        } 

        public static void Remove(ConnectedUserInfo p)
        {
            lock (_cacheLock)
            {
                if (Contains(p))
                {
                    TenantUserPermissionsCache.Remove(p);
                }
            }
        } 

        public static void Clear()
        {
            lock (_cacheLock)
            {
                // After this, every user's next Get returns null until Update is called again.
                TenantUserPermissionsCache.Clear();
            }
        }

        #endregion

    }
}

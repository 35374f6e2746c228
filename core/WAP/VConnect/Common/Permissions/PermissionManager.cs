/*
 * Builds and caches the set of identities that decide what a connected user may reach, and
 * forwards change events to TenantUserPermissionsCacheManager. Instance methods open a repository
 * from the factory and dispose it on return. The static overloads run on a repository the caller
 * owns, so several checks can share one context. On a cache miss, GetPermittedEntities looks up
 * the user's own identity plus one identity per role and user-group name, stores that list through
 * Update and reads the cache back.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles;

namespace SelbeLix.WAP.VConnect.Common.Permissions
{
	internal class PermissionManager
	{
		/// <summary>
		/// The instance methods here and in subclasses use this to create a fresh repository per
		/// call, disposing it before they return.
		/// </summary>
		protected readonly IVConnectRepositoryFactory _repositoryFactory;

		public PermissionManager(IVConnectRepositoryFactory repositoryFactory)
		{
			_repositoryFactory = repositoryFactory;

		}

		public static void OnUserUpdates(ConnectedUserInfo userInfo)
		{
			TenantUserPermissionsCacheManager.Remove(userInfo);

		}

		public static void OnResourceGroupRemoved(long resourceGroupId)
		{
			TenantUserPermissionsCacheManager.OnUpdateResourceGroup(resourceGroupId);

		}

		/// <summary>
		/// This reloads every role row of the group, with two related paths eager-loaded in the
		/// same query, and hands the converted list to the cache.
		/// </summary>
		public void OnResourceGroupUpdated(long resourceGroupId)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				var roles = from role in ((IVConnectDataContext)repository).ResourceGroupRoles.Include(e.ry(-944108767)).Include(e.ry(-944108746))
						where role.ResourceGroupId == resourceGroupId
						select role;
				// ToList runs the query first, so ToDataContract is applied to materialized rows
				// in memory while the context is still open, not translated by LINQ to Entities.
				TenantUserPermissionsCacheManager.OnUpdateResourceGroup(roles.ToList().Select((UserIdentityResourceGroupRole role) => role.ToDataContract()).ToList());
			}
		}

		public static void OnSubscriptionUpdated(string subscriptionId)
		{
			TenantUserPermissionsCacheManager.OnUpdateSubscription(subscriptionId);

		}

		public ConnectedUserPermittedEntities GetPermittedEntities(ConnectedUserInfo userInfo)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				return GetPermittedEntities(repository, userInfo);
			}
		}

		public static ConnectedUserPermittedEntities GetPermittedEntities(IVConnectRepository repository, ConnectedUserInfo userInfo)
		{
			// A non-null cache entry is returned as is, without touching the repository.
			ConnectedUserPermittedEntities connectedUserPermittedEntities = TenantUserPermissionsCacheManager.Get(userInfo);
			if (connectedUserPermittedEntities != null)
			{
				return connectedUserPermittedEntities;
			}
			// The user's own identity goes first, then role identities. Names with no matching
			// identity row are skipped, so the list can end up empty.
			List<UserIdentityInfo> list = new List<UserIdentityInfo>();
			UserIdentityInfo userIdentityInfo = GetUserIdentityInfo(userInfo.UserId, IdentityType.User, repository);
			if (userIdentityInfo != null)
			{
				list.Add(userIdentityInfo);
			}
			// This is copied into a new list so the appends below leave userInfo.UserRoles
			// unchanged.
			List<string> list2 = (from role in userInfo.UserRoles
								  select role).ToList();
			// One fixed extra role name is looked up for every user.
			list2.Add(e.ry(-944095728));
			// Each user group the user belongs to contributes its Identity string, which is looked
			// up as IdentityType.Role like a plain role name. A name that is both a role and a
			// group is added twice.
			var groups = from groupUser in ((IVConnectDataContext)repository).UserGroupUsers
					where (groupUser.UserId == userInfo.UserId)
					select groupUser into member
					select member.UserGroup;
			ICollection<string> second = groups.ToList().Select(group => group.Identity).ToList();
			list2.AddRange(second);
			foreach (string current in list2)
			{
				userIdentityInfo = GetUserIdentityInfo(current, IdentityType.Role, repository);
				if (userIdentityInfo != null)
				{
					list.Add(userIdentityInfo);
				}
			}
			// The result comes from a second Get after Update, so callers see what the cache holds
			// rather than the list built here.
			TenantUserPermissionsCacheManager.Update(userInfo, list);
			return TenantUserPermissionsCacheManager.Get(userInfo);

		}

		public UserIdentityInfo GetIdentityInfo(string identity, IdentityType identityType)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				return GetUserIdentityInfo(identity, identityType, repository);
			}

		}

		public static UserIdentityInfo GetUserIdentityInfo(string identity, IdentityType identityType, IVConnectRepository repository)
		{
			// Six related paths are eager-loaded. The first row matching both identity and type
			// wins, and null is returned when none matches.
			UserIdentity userIdentity = ((IVConnectDataContext)repository).Identities.Include(e.ry(-944109374)).Include(e.ry(-944109334)).Include(e.ry(-944109431)).Include(e.ry(-944109404)).Include(e.ry(-944109489)).Include(e.ry(-944109459)).FirstOrDefault((UserIdentity item) => item.Identity == identity && item.IdentityType == identityType);
			if (userIdentity != null)
			{
				return new UserIdentityInfo(userIdentity);
			}

			return null;

		}

		public bool IsSubscriptionAdmin(string subscriptionId, string userId)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				return IsSubscriptionAdmin(repository, subscriptionId, userId);
			}

		}

		public static bool IsSubscriptionAdmin(IVConnectRepository repository, string subscriptionId, string adminId)
		{
			// This is true when a subscription row matches both the id and the admin id; Any
			// becomes a single existence query.
			return ((IVConnectDataContext)repository).Subscriptions.Any((SubscriptionData subscription) => subscription.SubscriptionId == subscriptionId && subscription.AdminId == adminId);

		}

		public bool IsSubscriptionHasRoles(string subscriptionId)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				return ((IVConnectDataContext)repository).SubscriptionRoles.Any((UserIdentitySubscriptionRole role) => role.SubscriptionId == subscriptionId);
			}

		}

		public bool IsResourceGroupHasRoles(long resourceGroupId)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				return ((IVConnectDataContext)repository).ResourceGroupRoles.Any((UserIdentityResourceGroupRole role) => role.ResourceGroupId == resourceGroupId);
			}

		}
	}
}

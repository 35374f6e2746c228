/*
 * Answers whether a connected user holds owner, contributor or read-only rights on one resource
 * group, and throws when an operation needs owner or contributor rights that are missing. Each
 * check loads the user's permitted entities through PermissionManager.GetPermittedEntities, picks
 * the matching resource-group list and hands it to HasAccess. The static overloads reuse the
 * caller's repository; the instance overloads open and dispose their own.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.Roles;

namespace SelbeLix.WAP.VConnect.Common.Permissions
{
	internal class ResourceGroupUserRolePermissionManager : PermissionManager
	{
		public ResourceGroupUserRolePermissionManager(IVConnectRepositoryFactory repositoryFactory) : base(repositoryFactory)
		{
		}

		public bool IsOwner(string subscriptionId, long resourceGroupId, ConnectedUserInfo userInfo)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				return IsOwner(repository, subscriptionId, resourceGroupId, userInfo);
			}
		}

		public static bool IsOwner(IVConnectRepository repository, string subscriptionId, long resourceGroupId, ConnectedUserInfo userInfo)
		{
			// Entities are loaded even when resourceGroupId is zero or negative, so the cache gets
			// filled although HasAccess will then ignore them.
			ConnectedUserPermittedEntities permittedEntities = PermissionManager.GetPermittedEntities(repository, userInfo);
			return HasAccess(repository, subscriptionId, resourceGroupId, userInfo, permittedEntities.OwnerResourceGroups);
		}

		public bool IsContributor(string subscriptionId, long resourceGroupId, ConnectedUserInfo userInfo)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				return IsContributor(repository, subscriptionId, resourceGroupId, userInfo);
			}
		}

		public static bool IsContributor(IVConnectRepository repository, string subscriptionId, long resourceGroupId, ConnectedUserInfo userInfo)
		{
			ConnectedUserPermittedEntities permittedEntities = PermissionManager.GetPermittedEntities(repository, userInfo);
			return HasAccess(repository, subscriptionId, resourceGroupId, userInfo, permittedEntities.ContributorResourceGroups);
		}

		public bool IsReadOnly(string subscriptionId, long resourceGroupId, ConnectedUserInfo userInfo)
		{
			using (IVConnectRepository repository = _repositoryFactory.Create())
			{
				return IsReadOnly(repository, subscriptionId, resourceGroupId, userInfo);
			}
		}

		public static bool IsReadOnly(IVConnectRepository repository, string subscriptionId, long resourceGroupId, ConnectedUserInfo userInfo)
		{
			ConnectedUserPermittedEntities permittedEntities = PermissionManager.GetPermittedEntities(repository, userInfo);
			return HasAccess(repository, subscriptionId, resourceGroupId, userInfo, permittedEntities.ReadOnlyResourceGroups);
		}

		private static bool HasAccess(IVConnectRepository repository, string subscriptionId, long resourceGroupId, ConnectedUserInfo userInfo, IEnumerable<ResourceGroupInfo> resourceGroups)
		{
			// An id of zero or below grants access with no further checks; for example,
			// resourceGroupId 0 returns true for every user.
			if (resourceGroupId <= 0L)
			{
				return true;
			}
			// A subscription admin passes for every group of that subscription; otherwise the
			// group must appear in the role-specific list. The admin query runs before the list is
			// scanned.
			return PermissionManager.IsSubscriptionAdmin(repository, subscriptionId, userInfo.UserId) || resourceGroups.Any((ResourceGroupInfo group) => group.ResourceGroupId == resourceGroupId);

		}

		public static void CheckIfUserHasAccess(IVConnectRepository repository, string subscriptionId, long? resourceGroupId, ConnectedUserInfo userInfo)
		{
			// Null and zero both mean no resource group, so nothing is checked. A negative id goes
			// on, but HasAccess returns true for it, so for example -5 never throws.
			long num = resourceGroupId ?? 0L;
			if (num == 0L)
			{
				return;
			}
			CheckIfUserHasAccess(repository, subscriptionId, userInfo, num);

		}


		private static void CheckIfUserHasAccess(IVConnectRepository repository, string subscriptionId, ConnectedUserInfo userInfo, long resourceGroupId)
		{
			// Contributor is checked only when the owner check fails, so a user with read-only
			// rights alone gets the SelbeLixOpError.
			if (!(IsOwner(repository, subscriptionId, resourceGroupId, userInfo) || IsContributor(repository, subscriptionId, resourceGroupId, userInfo)))
			{
				throw new SelbeLixOpError(e.ry(-944109566));
			}
		}
	}
}

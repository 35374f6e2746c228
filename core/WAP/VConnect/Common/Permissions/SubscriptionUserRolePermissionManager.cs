/*
 * Answers owner, contributor and read access questions for a subscription by loading the user's
 * permitted entities through the inherited instance GetPermittedEntities and delegating to that
 * object's per-subscription checks. GetPermittedEntities opens its own repository on each call.
 */
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Roles;

namespace SelbeLix.WAP.VConnect.Common.Permissions
{
	internal class SubscriptionUserRolePermissionManager : PermissionManager
	{
		public SubscriptionUserRolePermissionManager(IVConnectRepositoryFactory repositoryFactory) : base(repositoryFactory)
		{
		}

		public bool HasOwnerAccess(string subscriptionId, ConnectedUserInfo userInfo)
		{
			ConnectedUserPermittedEntities connectedUserPermittedEntities = GetPermittedEntities(userInfo);
			// A null result counts as no access, so each check returns false instead of throwing.
			if (connectedUserPermittedEntities == null)
			{
				return false;
			}
			// Unlike the resource-group checks, this class makes no separate subscription-admin
			// check of its own.
			return connectedUserPermittedEntities.HasSubscriptionOwnerAccess(subscriptionId);
		}

		public bool HasContributorAccess(string subscriptionId, ConnectedUserInfo userInfo)
		{
			ConnectedUserPermittedEntities connectedUserPermittedEntities = GetPermittedEntities(userInfo);
			if (connectedUserPermittedEntities == null)
			{
				return false;
			}
			return connectedUserPermittedEntities.HasSubscriptionContributorAccess(subscriptionId);
		}

		public bool HasReadAccess(string subscriptionId, ConnectedUserInfo userInfo)
		{
			ConnectedUserPermittedEntities connectedUserPermittedEntities = GetPermittedEntities(userInfo);
			if (connectedUserPermittedEntities == null)
			{
				return false;
			}
			return connectedUserPermittedEntities.HasSubscriptionReadAccess(subscriptionId);
		}
	}
}

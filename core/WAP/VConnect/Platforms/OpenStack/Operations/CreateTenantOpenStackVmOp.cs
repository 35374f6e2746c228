/*
 * Ensures an OpenStack project exists for the operation's project name, grants the connection's
 * user the "admin" role on it, and records the project id on the VM config. Execute loads
 * subscription and VM config data from a repository, then blocks on each OpenStack client call in
 * turn. Any exception is routed to OnError, which logs it and marks the VM config failed when one
 * was loaded.
 */
using System;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations
{
	public class CreateTenantOpenStackVmOp : OpenStackVmOperationBase
	{
		public override string OpDescription => "Create Tenant In OpenStack";

		public CreateTenantOpenStackVmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
		{
		}
		public override OperationResult Execute()
		{

			VConnectOpenStackClient openStackClient;

			var projectId = "";
			IVMConfigData vmConfigData = null;
			using (IVConnectOpsProviderRepository repository = RepositoryFactory.Create())
			{
				try
				{
					openStackClient = new VConnectOpenStackClient(Connection);
					var subscriptionData = repository.GetSubscriptionData(SubscriptionId);
					repository.GetSubscriptionConnectionData(subscriptionData.SubscriptionId, Connection.ConnectionId, Connection.ConnectionType);
					vmConfigData = repository.GetVMConfig(SubscriptionId, VMConfigDataId);
					// An existing project found by name is reused; a new project is created only
					// when the lookup returns null or empty.
					projectId = Task.Run(() => openStackClient.GetProject(OpenStackProjectName)).Result;
					if (string.IsNullOrEmpty(projectId))
					{
						projectId = Task.Run(() => openStackClient.CreateProject(new CreateProjectInput(OpenStackProjectName))).Result;
					}
					var userId = Task.Run(() => openStackClient.GetUser(Connection.UserName)).Result;
					var roleId = Task.Run(() => openStackClient.GetRole("admin")).Result;
					Task.Run(() => openStackClient.AssignRoleToUserOnProject(projectId, userId, roleId)).Wait();
					// An existing ProjectId is kept even when it differs from the id just
					// resolved, so only the first successful run sets it.
					if (string.IsNullOrEmpty(vmConfigData.GetCustomProperty("ProjectId")))
					{
						vmConfigData.SetCustomProperty("ProjectId",projectId,false,null);
					}
					repository.SaveChanges();
					return OperationResult.GetSuccess("OpenStack Tenant Created and Updated Successfully. ");
				}
				catch (Exception exception)
				{
					// Blocking on Task.Run(...).Result wraps failures in an AggregateException, so
					// the inner exception's message is used when present.
					var errorMessage = "Error in Tenant Creation. " + (exception.InnerException ?? exception).Message;
					return OnError(OpDescription, repository, errorMessage, vmConfigData);
				}
			}
		}
		/// <summary>
		/// vmConfig is null when the failure happened before GetVMConfig returned; then the error
		/// is only logged and nothing is saved.
		/// </summary>
		public static OperationResult OnError(string opName, IVConnectOpsProviderRepository context, string opMessage, IVMConfigData vmConfig)
		{
			opMessage = $"Error: {opMessage}";
			EventLogLogger.LogError($"{opName}: {opMessage}");
			if (vmConfig != null)
			{
				vmConfig.CurrentState = ResourceConfigState.Error;
				vmConfig.LastOperationMessage = opMessage;
				vmConfig.OperationStatus = ResourceConfigOperationStatus.Failed;
				vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
				vmConfig.LastOperationTime = DateTime.UtcNow;
				context.SaveChanges();
			}
			return OperationResult.GetCompletedWithError(opMessage);
		}
	}
}

/*
 * Deletes the OpenStack instance behind a VM config and follows the deletion by polling. Execute
 * reads the ProjectId custom property and builds a project-scoped client. If the instance still
 * exists it sends a delete request; otherwise it marks the VM deleted at once. After an accepted
 * delete, GetOpResult returns a pending async result carrying an OpenStackVmOperationasyncResult.
 * GetAsyncResult deserializes that state on each poll and calls GetOpResult again until the server
 * lookup comes back empty. At that point a call log is written, the VM is marked deleted, and its
 * open raw usage records are closed. Failures are recorded as CallCompletedWithError through
 * OnError.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
namespace SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations
{
	public class DeleteOpenStackVmOp : OpenStackVmOperationBase
	{
		public DeleteOpenStackVmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
		{
		}
		public override OperationResult Execute()
		{
			using (IVConnectOpsProviderRepository repository = RepositoryFactory.Create())
			{
				IVMConfigData vmConfigData = null;
				try
				{
					vmConfigData = repository.GetVMConfig(SubscriptionId, VMConfigDataId);
					string projectId = vmConfigData.GetCustomProperty("ProjectId");
					// Without a ProjectId no project-scoped client can be built, so the operation
					// fails before any OpenStack call.
					if (string.IsNullOrEmpty(projectId))
					{
						string errorMessage = $"Error Message: Error occured while fetching project details associated for VM - '{vmConfigData.VMName}'.";
						return OnError(vmConfigData, repository, errorMessage);
					}
					var openStackClient = GetOpenStackClient(repository, projectId);
					// An empty UniqueId skips the lookup entirely and is treated like an instance
					// that no longer exists.
					if (!string.IsNullOrEmpty(vmConfigData.UniqueId) && IsVmExisting(openStackClient, vmConfigData.UniqueId))
					{
						return DeleteOpenStackInstance(vmConfigData, repository, openStackClient);
					}
					return MarkVmAsDeletedAndCallPostDelete($"VM Name: {vmConfigData.VMName}. Instance Id: {vmConfigData.UniqueId} does not exist.", vmConfigData, repository);
				}
				catch (Exception ex)
				{
					// A null config means GetVMConfig itself failed, so there is nothing to
					// update. Otherwise the recorded message carries only the VM name, not the
					// exception text.
					if (vmConfigData == null)
					{
						return OperationResult.GetCompletedWithError($"Failed deleting.\n {ex.Message}");
					}
					return OnError(vmConfigData, repository, null);
				}
			}
		}

		#region private/static functions

		/// <summary>
		/// Existence means that GetServers filtered by the uuid returns at least one server. The
		/// call blocks on the task result.
		/// </summary>
		private static bool IsVmExisting(VConnectOpenStackClient openStackClient, string uuid)
		{
			var task = Task.Run(() => openStackClient.GetServers(uuid));
			if (task.Result.ServersList.Count == 0)
			{
				return false;
			}
			return true;
		}

		public static OperationResult DeleteOpenStackInstance(IVMConfigData v, IVConnectOpsProviderRepository context, VConnectOpenStackClient openStackClient)
		{
			var task = Task.Run(() => openStackClient.DeleteVm(v.UniqueId));
			// Only 204 No Content counts as an accepted delete; any other status is recorded
			// through OnError.
			if (task.Result.StatusCode == HttpStatusCode.NoContent)
			{
				var opMessage = $"Successfully initiated delete. VM Name: {v.VMName}. " + $"| Instance Id: {v.UniqueId}";
				UpdateStatus(v, context, opMessage, ResourceConfigOperationStatus.CallStarted);
				var asyncResponse = new OpenStackVmOperationasyncResult()
				{
					SubscriptionId = v.SubscriptionId,
					UpdateTime = DateTime.UtcNow,
					ResourceId = v.UniqueId,
					ResourceType = "VirtualMachine",
					JobStatus = "Running"
				};
				// GetOpResult runs straight away, so if the instance is already gone the deletion
				// completes in this call; otherwise it returns Pending.
				return GetOpResult(asyncResponse, context, v, openStackClient);
			}
			return OnError(v, context, null);
		}

		/// <summary>
		/// The status fields are set directly and then again through UpdateStatus, which also
		/// writes the composed last-operation message before SaveChanges persists everything.
		/// </summary>
		private static OperationResult OnError(IVMConfigData v, IVConnectOpsProviderRepository context, string errorMessage = null)
		{
			var opMessage = $"Failed deleting.\n {errorMessage}" + $" VM Name:{v.VMName}.";
			EventLogLogger.LogWarning(opMessage);
			v.OperationStatus = ResourceConfigOperationStatus.CallCompletedWithError;
			v.LastOperationMessage = opMessage;
			v.LastOperationTime = DateTime.UtcNow;
			UpdateStatus(v, context, opMessage, ResourceConfigOperationStatus.CallCompletedWithError);
			context.SaveChanges();
			return OperationResult.GetCompletedWithError(opMessage);
		}

		private static OperationResult MarkVmAsDeletedAndCallPostDelete(string msg, IVMConfigData v, IVConnectOpsProviderRepository context)
		{
			EventLogLogger.LogInfo(msg);
			v.OperationStatus = ResourceConfigOperationStatus.CallCompletedWithValidData;
			v.LastOperationMessage = msg;
			v.LastOperationTime = DateTime.UtcNow;
			// The status is saved with state Deleted before PostVmDelete runs, so usage records
			// are closed only after the VM config itself is persisted.
			UpdateStatus(v, context, msg, ResourceConfigOperationStatus.CallCompletedWithValidData, ResourceConfigState.Deleted);
			context.SaveChanges();
			PostVmDelete(v, context);
			return OperationResult.GetSuccess(msg);
		}

		private static void PostVmDelete(IVMConfig vm, IVConnectOpsProviderRepository context)
		{
			vm.CurrentState = ResourceConfigState.Deleted;
			// Open usage records are those with no UsageEndTime. Zero or several matches only log
			// a warning, and every match found is closed with the current UTC time.
			var lastRawUsageRecords = context.GetRawUsages().Where(ru => ru.VMConfigId == vm.Id && !ru.UsageEndTime.HasValue).ToList();
			if (lastRawUsageRecords.Count == 0)
			{
				EventLogLogger.LogWarning("No last RawUsage record found for VMConfig " + vm.Id);
			}
			else if (lastRawUsageRecords.Count > 1)
			{
				EventLogLogger.LogWarning("More than one RawUsage record found with endtime as null, for VMConfig " + vm.Id);
			}
			foreach (var lastRawUsageRecord in lastRawUsageRecords)
			{
				lastRawUsageRecord.UsageEndTime = DateTime.UtcNow;
			}
			context.SaveChanges();
		}

		/// <summary>
		/// The state changes only when one is given and differs from the current one. For example,
		/// opMessage "X", status CallStarted and state Running changing to Deleted produce "X.
		/// Moving to opState: CallStarted. In State: Running. Moving to State: Deleted". Callers
		/// save afterwards.
		/// </summary>
		public static void UpdateStatus(IVMConfigData v, IVConnectOpsProviderRepository context, string opMessage, ResourceConfigOperationStatus currentStatus, ResourceConfigState? currentState = null, bool isError = false, string stackTrace = null)
		{
			var opstateMessage = "Moving to opState: " + currentStatus.ToString();
			var stateMessage = "In State: " + v.CurrentState.ToString();
			v.OperationStatus = currentStatus;
			if ((currentState != null) && (v.CurrentState != currentState))
			{
				v.CurrentState = currentState.Value;
				stateMessage += ". Moving to State: " + currentState.Value.ToString();
			}
			var msg = $"{opMessage}. {opstateMessage}. {stateMessage}";
			context.UpdateVMConfigLastOperation(v, msg, stackTrace, null, "INFO", null);
		}
		#endregion

		/// <summary>
		/// Re-entered on each poll with the state returned by GetWaitForAsyc; builds the same
		/// project-scoped client as Execute.
		/// </summary>
		public override OperationResult GetAsyncResult(string asyncState)
		{
			using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
			{
				try
				{
					// asyncState is the serialized OpenStackVmOperationasyncResult handed to
					// GetWaitForAsyc by the previous Execute or poll.
					var openStackAsyncResult = new JsonObject(asyncState).GetObject<OpenStackVmOperationasyncResult>();
					var v = context.GetVMConfig(SubscriptionId, VMConfigDataId);
					var openStackClient = GetOpenStackClient(context, v.GetCustomProperty("ProjectId"));
					return GetOpResult(openStackAsyncResult, context, v, openStackClient);
				}
				catch (Exception ex)
				{
					string errorMessage = ex.Message,
							stackTrace = ex.ToString();
					return UpdateVmConfigAndGetErrorResult(context, errorMessage, stackTrace);
				}
			}
		}

		private static OperationResult GetOpResult(OpenStackVmOperationasyncResult openStackAsyncResult, IVConnectOpsProviderRepository context, IVMConfigData v, VConnectOpenStackClient openStackClient)
		{
			if (!IsVmExisting(openStackClient, v.UniqueId))
			{
				// The cast requires the repository to be a VConnectDataContext; any other type
				// throws an InvalidCastException, which the caller's catch handles.
				var obj = new CallLogsRepository((VConnectDataContext)context);
				var callLog = new CallLogIn()
				{
					TrackingId = Guid.NewGuid().ToString(),
					SubscriptionId = v.SubscriptionId,
					CallingUserId = v.UpdatedByUser,
					CallingMethodName = $"{v.VMName}-VMDeletion",
					TargetResourceName = v.VMName,
					IsError = false,
					Message = "Operation completed successfully",
					Timestamp = DateTime.Now
				};
				obj.AddCallLogData(callLog);
				return MarkVmAsDeletedAndCallPostDelete($"Successfully deleted VM. VM Name: {v.VMName}. " + $"| Instance Id: {v.UniqueId}", v, context);
			}
			// The same state object is returned with Pending, so the next poll resumes with
			// identical data.
			return OperationResult.GetWaitForAsyc("Pending", openStackAsyncResult, 1.0);
		}
	}
}

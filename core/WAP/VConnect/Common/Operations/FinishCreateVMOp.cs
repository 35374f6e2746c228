/*
 * Completes a VM create or mutation for one VM config. Execute loads the config by SubscriptionId
 * and VMConfigDataId and hands it to HandleExecute. HandleExecute marks the config Active, opens a
 * raw usage record when none is open and refreshes runtime data, path and UniqueId from vSphere.
 * It then adds a call log and saves the context. Any exception goes to OnError, which logs the
 * failure, marks the config as Error and returns an error result. OnError and OnDeleteError are
 * public and static, so other operations report failures the same way.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.VMWare.Operations;
using System;
using System.IO;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
	public class FinishCreateVMOp : AbstractVCenterOperation
	{
		public FinishCreateVMOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
						: base(repository, inputParameters)
		{ }

		public override string OpDescription
		{
			get { return "FinishCreateVMOp"; }
		}

		public int VMConfigDataId { get; set; }
		public string SubscriptionId { get; set; }
		public ParamValues TemplateParams { get; set; }

		#region Operations

		public override OperationResult Execute()
		{
			using (var context = RepositoryFactory.Create())
			{
				// Declared outside the try so the catch can pass it on. It stays null if
				// GetVMConfig throws, and OnError accepts a null config.
				IVMConfigData vmConfigData = null;
				try
				{
					//Get the vm if any that exists
					vmConfigData = context.GetVMConfig(SubscriptionId, VMConfigDataId);
					return HandleExecute(context, vmConfigData);
				}
				catch (Exception ex)
				{
					var opMessage = "VM Mutate failed: " + ex.Message;
					return OnError(OpDescription, context, vmConfigData, opMessage, ex.ToString());
				}
			}
		}

		private OperationResult HandleExecute(IVConnectOpsProviderRepository context, IVMConfigData vmConfigData)
		{
			// Marks the config Active with a Success status before the usage and vSphere steps
			// run.
			vmConfigData.UpdateStatus(context, "Post update validations", ResourceConfigOperationStatus.Success, ResourceConfigState.Active);

			var vMConfigData = vmConfigData.ComputeInstance;
			// Compute cores are derived from the VM's allocated CPU cores through the service, not
			// copied directly.
			var computeCores = VirtualMachinesService.GetComputeCores(context, vMConfigData.CPUCores);

			// Counts this VM's usage rows that have no end time. A new one is added only when
			// there are none, so running again does not open a second usage record. The new row
			// starts now with DiskSizeMB 0.
			var rawUsageData = context.GetRawUsagesCount(r => r.VMConfigId == vmConfigData.Id && r.UsageEndTime == null);
			if (rawUsageData == 0)
			{
				context.AddRawUsage(new RawUsageInfo 
				{
						VMConfigId = vmConfigData.Id,
						ComputeInstanceName = vMConfigData.Name,
						ComputeCores = computeCores,
						AllocatedCPUCores = vMConfigData.CPUCores,
						AllocatedMemoryMB = vMConfigData.MemoryMB,
						DiskSizeMB = 0,
						UsageStartTime = DateTime.UtcNow,
						UsageEndTime = null
				});
			}

			var vSphereData = context.GetVSphereConnection(vmConfigData.ConnectionId);
			var subscriptionData = context.GetSubscriptionData(SubscriptionId);
			var vmLocation = new VMwareVMLocation(vmConfigData, subscriptionData);

			// The client is built from the config's vSphere connection and a location derived from
			// the config and its subscription data.
			var client = new SimpleClient.VSphereClient(vSphereData, vmLocation, null);

			//Get the VM to find out the VM Path and update it
			var vsphereClientResult = client.GetVMInfo(vmConfigData.VMName, vmConfigData.UniqueId, isIgnoreIsActive: true);
			// When the vSphere lookup fails, runtime data, path and UniqueId are left as they
			// were, but the call log is still written and the operation still reports success.
			if (vsphereClientResult.IsSuccess)
			{
				var vmInfo = vsphereClientResult.GetResult<SimpleClient.VMInfo>();

				VirtualMachinesService.UpdateVMRuntimeData(context, vmInfo, vmConfigData);
				// VMPathName is stored only when vSphere returned a non-empty path, so an earlier
				// value is not overwritten with an empty one.
				if (!string.IsNullOrEmpty(vmInfo.VMPathName))
				{
					vmConfigData.SetCustomProperty(SelbeLix.WAP.Common.VConnect.Constants.GenericProperties.VMPathName, vmInfo.VMPathName);
				}

				if (string.IsNullOrEmpty(vmConfigData.UniqueId))
				{
					//In some cases when VMMList returns the UniqueId is not populated,
					//but the SimpleClient returns it, so move it without using the UPDATE API.
					vmConfigData.UniqueId = vmInfo.UniqueId;
				}
			}

			//Save the call logs
			var callLogs = new CallLogsRepository((VConnectDataContext)context);
			// The call-log repository wraps the same context, cast to VConnectDataContext. The
			// entry names the VM and the updating user and is marked as not an error.
			var callLogIn = new CallLogIn
			{
				SubscriptionId = vmConfigData.SubscriptionId,
				CallingUserId = vmConfigData.UpdatedByUser,
				CallingMethodName = string.Format("Virtual Machine '{0}'", vmConfigData.VMName),
				TargetResourceName = vmConfigData.VMName,
				IsError = false,
				Message = "Complete VM Mutation finished successfully",
				Timestamp = DateTime.Now
			};
			callLogs.AddCallLogData (callLogIn);

			// Commits what was changed through the context above. An exception before this point
			// goes to the catch in Execute instead.
			context.SaveChanges();
			return OperationResult.GetSuccess("Post update validated & VM Mutation finished.");
		}

		/// <summary>
		/// Throws NotSupportedException: this operation completes within Execute and has no async
		/// result.
		/// </summary>
		public override OperationResult GetAsyncResult(string asyncState)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region OnError

		/// <summary>
		/// Prefixes the message with the operation name, so "FinishCreateVMOp" and "VM Mutate
		/// failed: timeout" become "FinishCreateVMOp: VM Mutate failed: timeout". Logging uses
		/// null-conditional access, so a null config is allowed. isRetryable chooses
		/// FailingWillRetry or Failed as the status and a retryable or completed-with-error result.
		/// </summary>
		public static OperationResult OnError(string opName, IVConnectOpsProviderRepository context, IVMConfigData vMConfigData, string opMessage, string stackTrace = null, bool isRetryable=false)
		{
			opMessage = string.Format("{0}: {1}", opName, opMessage);
			EventLogLogger.LogError(
				$"vmconfigId: {vMConfigData?.Id}; VMName: {vMConfigData?.VMName}, Subscription: {vMConfigData?.SubscriptionId}, Message: {opMessage}, Retryable:{isRetryable}  \n  StackTrace: {stackTrace}");

			var resourceConfigOperationStatus = isRetryable
				? ResourceConfigOperationStatus.FailingWillRetry
				: ResourceConfigOperationStatus.Failed;
			return OnError(context, vMConfigData, resourceConfigOperationStatus, opMessage, stackTrace, isRetryable);
		}

		/// <summary>
		/// The status is always DeleteFailed whatever isRetryable is, but isRetryable still chooses
		/// the kind of result returned.
		/// </summary>
		public static OperationResult OnDeleteError(string opName, IVConnectOpsProviderRepository context, IVMConfigData vMConfigData, string opMessage, string stackTrace = null, bool isRetryable=false)
		{
			opMessage = opName + " VM DELETE FAILED: " + opMessage;
			EventLogLogger.LogError(
				$"vmconfigId: {vMConfigData?.Id}; VMName: {vMConfigData?.VMName}, Subscription: {vMConfigData?.SubscriptionId}, Message: {opMessage}, Retryable:{isRetryable}  \n  StackTrace: {stackTrace}");

			var resourceConfigOperationStatus = ResourceConfigOperationStatus.DeleteFailed;
			return OnError(context, vMConfigData, resourceConfigOperationStatus, opMessage, stackTrace, isRetryable);
		}

		/// <summary>
		/// Updates the config's status only when a config exists, setting its state to Error with
		/// the message and stack trace. The result kind depends only on isRetryable.
		/// </summary>
		private static OperationResult OnError(IVConnectOpsProviderRepository context, IVMConfigData vMConfigData, ResourceConfigOperationStatus opStatus, string opMessage, string stackTrace, bool isRetryable)
		{
			if (vMConfigData != null)
				vMConfigData.UpdateStatus(context, opMessage, opStatus, ResourceConfigState.Error, true, stackTrace);

			if (isRetryable)
				return OperationResult.GetRetryableError(opMessage);
			return OperationResult.GetCompletedWithError(opMessage);
		}

		#endregion //OnError
	}
}

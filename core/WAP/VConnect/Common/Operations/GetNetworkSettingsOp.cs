/*
 * Builds the NIC settings for one VM config and returns them as output parameters. Execute loads
 * the config by SubscriptionId and VMConfigDataId and passes it to OnExecute. OnExecute sets the
 * status to ValidatimgNetworkSettings, builds network details from the config's parameter values
 * and adds static IP details. It returns NicSettings under NetworkDetailsKeys.NicSettings. A
 * failed static IP step and any exception are both reported through FinishCreateVMOp.OnError as
 * non-retryable errors.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.VMWare.Operations;
using SelbeLix.WAP.VConnect.VMWare.Operations.Operations;
using System;
using System.IO;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
	public class GetNetworkSettingsOp : AbstractVCenterOperation
	{
		public GetNetworkSettingsOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
									: base(repository, inputParameters)
		{		}

		public override string OpDescription
		{
			get { return "GetNetworkSettingsOp:"; }
		}

		public int VMConfigDataId { get; set; }
		public string SubscriptionId { get; set; }
		public ParamValues TemplateParams { get; set; }

		#region Operations

		public override OperationResult Execute()
		{
			using (var context = RepositoryFactory.Create())
			{
				// Declared outside the try so the catch can pass it to OnError, even when it is
				// still null.
				IVMConfigData vmConfigData = null;
				try
				{
					//Get the vm if any that exists
					vmConfigData = context.GetVMConfig(SubscriptionId, VMConfigDataId);
					return OnExecute(context, vmConfigData);
				}
				catch (Exception ex)
				{
					var opMessage = "Error while trying to get VM network settings: " + ex.Message;
					return FinishCreateVMOp.OnError(OpDescription, context, vmConfigData, opMessage, ex.ToString());
				}
			}
		}

		OperationResult OnExecute(IVConnectOpsProviderRepository context, IVMConfigData vmConfigData)
		{
			// The status is updated and saved only when it differs, so repeated runs do not write
			// the same status again.
			if (vmConfigData.OperationStatus != ResourceConfigOperationStatus.ValidatimgNetworkSettings)
			{
				vmConfigData.UpdateStatus(context, "Getting VM network settings.", ResourceConfigOperationStatus.ValidatimgNetworkSettings);
				context.SaveChanges();
			}

			ParameterValues newParams = this.GetParamValues(vmConfigData);

			var networkDetailsHelper = new NetworkDetailsHelper(context);
			var networkDetails = networkDetailsHelper.ConstructNetworkDetails(newParams, vmConfigData);

			var opMessage = string.Empty;
			// When static IP details cannot be added, the helper's message becomes the error and
			// the built network details are not returned.
			if (!networkDetailsHelper.AddStaticIPDetailsToNetworks(networkDetails, vmConfigData, out opMessage))
			{
				return FinishCreateVMOp.OnError(OpDescription, context, vmConfigData, opMessage);
			}

			// Only the NIC settings are returned, keyed by NetworkDetailsKeys.NicSettings.
			var outputParameters = new JsonParameters {
						{ Constants.NetworkDetailsKeys.NicSettings, networkDetails.NicSettings }
			};

			return OperationResult.GetSuccessWithResult("Successfully got the VM Network settings", outputParameters);
		}

		public override OperationResult GetAsyncResult(string asyncState)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}

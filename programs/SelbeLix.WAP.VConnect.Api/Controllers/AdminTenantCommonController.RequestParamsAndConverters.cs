/*
 * Reads stored deployment requests, VM configurations and resource commands through the data
 * context and merges their JSON parameter definitions with saved user values through
 * ParamDefHelper, producing the parameter models the UI edits. Each public method opens its own
 * data context in a using block and disposes it before returning. GetTenantDeploymentRequestParams
 * may also query the request-management context for a form attachment, but only after licensing
 * and workflow settings allow it. UpdateVMDeploymentTenantParams writes merged values back to the
 * stored VM configuration. The protected static helpers map data records into output contracts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.Operations.Persistence.Sql.DataModel;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using ParamVal = SelbeLix.Operations.Common.ParamVal;
using Newtonsoft.Json;
using System.Reflection;
using SelbeLix.Api;
using System.Web;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.RequestManagementService;
using Trisul.Workflows.Contracts.Models.Publish;
using SelbeLix.WAP.VConnect.Api.Common;
using Trisul.Workflows.Contracts.Services.Publish;
using System.Management.Automation;
using Trisul.Workflows.RequestManagement.Data.ServiceRequestWorkflow;
using Trisul.Workflows.RequestManagement.Data.Approval;
using Trisul.Workflows.Contracts.Models.Catalog;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Common utilities for Admin and Tenant controllers
    /// </summary>
    public abstract partial class AdminTenantCommonController : VConnectCommonController
	{		
		/// <summary>
		/// Get service request parameters given service request Id. It retrieves the details from database without any ARM call.
		/// For portal app this API is used instead of GetServiceRequestDetailsForTenant API
		/// </summary>
		/// <param name="serviceRequestId">service request id</param>
		public virtual ServiceRequestTenantParamsOut GetServiceRequestParametersForApproval(long serviceRequestId)
		{
			// Assigned in both branches so it can be returned after the data context has been
			// disposed.
			ServiceRequestTenantParamsOut serviceRequestParamsOut;
			using (var dbContext = GetDataContext())
			{
				var deploymentRequest = dbContext.DeploymentRequests.FirstOrDefault(d => d.Id == serviceRequestId);
				if (deploymentRequest == null)
				{
					throw new SelbeLixOpError(Resources.Agent.NoDeploymentRequest);
				}
				// Only the first operation's Params and the template-level CommandParams are read
				// from the deserialized template.
				var deploymentTemplate = JsonConvert.DeserializeObject<BaseConnectionOperationTemplate>(deploymentRequest.DeploymentTemplateJson);
				// A template with no operations yields a bare output object rather than an error.
				if (deploymentTemplate.Operations.Count < 1)
				{
					serviceRequestParamsOut = new ServiceRequestTenantParamsOut();
				}
				else
				{
					var parameters = deploymentTemplate.Operations.First().Params;
					var userParamValues = deploymentTemplate.CommandParams;

					// Both ids are read by key from the first operation's parameters; the command
					// id then selects the resource command whose definition is merged below.
					var commandId = parameters[BaseConnectionOperationTemplate.CommandId].TryParseInt();
					var connectionId = parameters[BaseConnectionOperationTemplate.ConnectionId].TryParseInt();

					var resourceTemplate = dbContext.ResourceCommands.FirstOrDefault(rt => rt.CommandId == commandId);
					if (resourceTemplate == null)
					{
						throw new SelbeLixOpError(Resources.Tenant.ResourceTemplateNotAvailable);
					}
					// The stored definition and its IsEncrypted flag are merged with the values
					// captured when the request was made.
					var paramDef = ParamDefHelper.GetServiceRequestUserParameters(resourceTemplate.ParamDefJson, resourceTemplate.IsEncrypted, userParamValues);
					serviceRequestParamsOut = new ServiceRequestTenantParamsOut
					{
						ParamDef = paramDef,
						CommandId = commandId,
						ConnectionId = connectionId,
						Description = resourceTemplate.Description
					};
				}
			}

			return serviceRequestParamsOut;
		}

        public ParamDef GetResourceTemplateParams(ResourceTemplateParamsInput input)
        {
            using (var dbContext = GetDataContext())
            {
                // The first property whose value is a Settings instance supplies the user values
                // merged into the supplied definition.
                var resourceDefs = CustomJsonSerializer.DeserializeJson<ResourceDef>(input.ResourceTemplateParamsJson);
                var vmResource = resourceDefs.Properties.FirstOrDefault(r => r.Value is Settings).Value;
                var userParamValues = vmResource.GetPropertyValues().ToList();
                // ParamDefInput is re-serialized so it can be passed in the same JSON string form
                // as stored definitions, with the encryption flag fixed to false.
                var resourceStringJson = CustomJsonSerializer.SerializeJson(input.ParamDefInput);
                return ParamDefHelper.GetDeploymentUserParameters(resourceStringJson, false, userParamValues);
            }
        }

		[CallLog]
		public ParamDef GetTenantDeploymentParams(int vmConfigId)
		{
			using (var dbContext = GetDataContext())
			{
				// Lookup chain: VM config by id, then template definition by the config's
				// VMTemplateId; either one missing throws.
				var vmConfigData = dbContext.VMConfigDatas.FirstOrDefault(v => v.Id == vmConfigId);
				if (vmConfigData == null)
				{
					throw new SelbeLixOpError(Resources.Agent.NoVMConfigurationBasedOnId);
				}
				var deploymentTemplateData = dbContext.VMTemplateDefs.FirstOrDefault(vm => vm.VMTemplateId == vmConfigData.VMTemplateId);
				if (deploymentTemplateData == null)
				{
					throw new SelbeLixOpError(Resources.Agent.NoDeploymentTemplateBasedonProduct);
				}
				// The config's stored parameter-value JSON supplies the user values merged with
				// the template's parameter definition.
				var userParamValues = JsonConvert.DeserializeObject<ParameterValues>(vmConfigData.TemplateDefParamValuesString).Values;

				UpdateCallLogMessageStatus(Resources.Agent.RetrievedDeploymentParamsFromDB);
				return ParamDefHelper.GetDeploymentUserParameters(deploymentTemplateData.TemplateParamDefString, deploymentTemplateData.IsEncrypted, userParamValues);
			}
		}


		/// <summary>
		/// Get Request Params along with parameter definition. Used by UI to create request.
		/// </summary>
		/// <param name="deploymentRequestId">Deployment request id</param>
		/// <returns>Request params</returns>
		public DeploymentRequestParamsOut GetTenantDeploymentRequestParams(int deploymentRequestId)
		{
			var output = new DeploymentRequestParamsOut();
			DeploymentRequestWorkflow requestWorkflow = null;

			using (var dbContext = GetDataContext())
			{
				// The workflow row is kept outside the using block because its RequestFormId is
				// needed after the context is disposed.
				requestWorkflow = dbContext.DeploymentRequestWorkflows.FirstOrDefault(w => w.DeploymentRequestId == deploymentRequestId);

				// Each resource in the stored manifest produces one VirtualMachineDefOut, in
				// manifest order.
				var resourceDefs = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(dbContext.DeploymentRequests.FirstOrDefault(d => d.Id == deploymentRequestId).DeploymentTemplateJson).Resources;
				List<VirtualMachineDefOut> virtualMachineDefs = new List<VirtualMachineDefOut>();
				foreach (var resourceDef in resourceDefs)
				{
					var vmResource = resourceDef.Properties.FirstOrDefault(r => r.Value is Settings);
					var paramValues = vmResource.Value.GetPropertyValues();

					// Property values become a name-to-value dictionary that fills matching
					// properties of the output, including the VMTemplateId used in the next
					// lookup; duplicate names would make ToDictionary throw.
					var vmDef = paramValues.ToDictionary(k => k.Name, v => v.Value);
					var virtualMachineDef = new VirtualMachineDefOut();
					ObjectParser.SetPropertiesFromDict(virtualMachineDef, vmDef);
					var vmTemplateDef = dbContext.VMTemplateDefs.FirstOrDefault(vm => vm.VMTemplateId == virtualMachineDef.VMTemplateId);
					// Connection id and OS type come from the template definition, not from the
					// stored request values.
					virtualMachineDef.ConnectionId = vmTemplateDef.ConnectionId;
					virtualMachineDef.OsType = vmTemplateDef.Platform.ToString();

					var paramDefs = ParamDefHelper.GetDeploymentUserParameters(vmTemplateDef.TemplateParamDefString, vmTemplateDef.IsEncrypted, paramValues);
					// Merged definitions are converted to the express form before being attached
					// to each VM entry.
					virtualMachineDef.ParamDefs = ParamDefHelper.ConvertParamDefToExpress(paramDefs);
					virtualMachineDefs.Add(virtualMachineDef);
				}
				output.VmDefs = virtualMachineDefs;

				// The attachment lookup happens only when the feature is licensed, workflows are
				// enabled and a workflow row exists; otherwise the output carries only VmDefs.
				if (!VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature) || 
					!dbContext.IsRequestManagementWorkflowsEnabled() ||
					requestWorkflow == null)
				{
					return output;
				}
			}

			// A null RequestFormId becomes 0, which is still passed to the attachment query.
			long requestFormId = requestWorkflow.RequestFormId ?? 0;

			// retrieve attachment from request form
			var rmsContext = GetRmsContext();
			// Without a request-management context the caller still gets the VM definitions, just
			// no attachment.
			if (rmsContext == null)
			{
				return output;
			}
			// Only the first attachment is returned; Attachment stays null when there is none.
			var attachment = rmsContext.ManagementDataService.GetRequestFormAttachments(requestFormId).FirstOrDefault();
			output.Attachment = (attachment == null) ? null : new RequestFormAttachment(attachment);

			return output;
		}

		/// <summary>
		/// Update vm Deployment Tenant params
		/// </summary>
		/// <param name="subscriptionId">subscription id</param>
		/// <param name="input">input vm Params</param>
		public void UpdateVMDeploymentTenantParams(string subscriptionId, VMConfigTenantParamsInput input)
		{
			using (var dbContext = GetDataContext())
			{
				// The VM config is looked up within the given subscription, so an id belonging to
				// another subscription is treated as missing.
				var vmConfig = dbContext.GetVMConfig(subscriptionId, input.VmConfigId);
				if (vmConfig == null)
				{
					throw new SelbeLixOpError(Resources.Agent.NoVMConfigurationBasedOnId);
				}
				// The license check runs for the config's connection type before anything is
				// changed.
				VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);
				var existingParamVals = JsonConvert.DeserializeObject<ParameterValues>(vmConfig.TemplateDefParamValuesString);

				var updateParamVals = new ParameterValues();

				// Merge keeps the stored parameter set and order: each stored value is replaced by
				// the tenant parameter of the same name, otherwise kept, and tenant names not
				// already stored are dropped. Example: stored {A=1, B=2}, input {B=5, C=9} gives
				// {A=1, B=5}; if the input repeats a name, the first match wins.
				foreach (var param in existingParamVals.Values)
				{
					var inputParam = input.TenantParameters.FirstOrDefault(p => p.Name == param.Name);
					if (inputParam != null)
					{
						updateParamVals.Values.Add(inputParam);
					}
					else
					{
						updateParamVals.Values.Add(param);
					}
				}
				// The merged values replace the whole stored JSON string, and SaveChanges persists
				// them.
				vmConfig.TemplateDefParamValuesString = JsonConvert.SerializeObject(updateParamVals, Formatting.Indented).ToString();
				dbContext.SaveChanges();
			}
		}

		#region Protected methods
		/// <summary>
		/// Collects every public readable instance property except VMTemplateId as a name/string
		/// pair, e.g. a property Cpu=4 becomes {Cpu, "4"}; null property values give a null Value.
		/// </summary>
		protected static List<ParamVal> GetInputParams(VirtualMachineDefIn vmDef)
        {
            var items = new List<ParamVal>();
            var propInfos = vmDef.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead);
            foreach (var p in propInfos)
            {
                // nameof compares against the literal property name, so renaming VMTemplateId
                // keeps the exclusion in sync.
                if (p.Name != nameof(vmDef.VMTemplateId))
                {
                    items.Add(new ParamVal { Name = p.Name, Value = p.GetValue(vmDef)?.ToString() });
                }
            }
            return items;
        }

		/// <summary>
		/// Create Deployment info output
		/// </summary>
		/// <param name="d">common data interface</param>
		/// <returns></returns>
		protected static DeploymentInfoOut CreateDeploymentInfoOut(IDeploymentData d)
		{
			// DeploymentName fills both Name and DisplayName, and the start and completion times
			// pass through AdjustDateTimeForUI.
			var output = new DeploymentInfoOut
			{
				Name = d.DeploymentName,
				DisplayName = d.DeploymentName,
				DeploymentId = d.DeploymentId,
				ResourceId = d.ResourceId,
				ResourceName = d.ResourceName,
				ResourceType = d.ResourceType,
				StartTime = d.StartTime.AdjustDateTimeForUI(),
				CompletedTime = d.CompletedTime.AdjustDateTimeForUI(),
				Status = d.Status.ToString(),
				CreatedOn = DateTime.SpecifyKind(d.CreatedOn, DateTimeKind.Utc),
				Message = d.Message,
				Exception = d.Exception,
				AgentId = d.AssignedAgentId,
				Subscription_Id = d.OwnerId,
			};
			return output;
		}

		protected static PromptInfoOut GetPromptInfoOut(PromptRequestData p)
		{
			// The cast selects the interface overload so the common fields are mapped once; Title
			// is then set only when a related form is loaded.
			PromptInfoOut promptInfo = GetPromptInfoOut((IUserPromptRequest)p);
			if (p.RelatedRequestForm != null)
				promptInfo.Title = p.RelatedRequestForm.Title;
			return promptInfo;
		}

        protected static PromptInfoOut GetPromptInfoOut(IUserPromptRequest p)
        {
            // PromptRequestJson is parsed as a string-choice prompt, but its choices are used only
            // for the SelectChoice role; other roles get an empty list, and a null parse result
            // yields null choices.
            var promptResponse = CustomJsonSerializer.DeserializeJson<StringChoicePrompt>(p.PromptRequestJson);

            return new PromptInfoOut
            {
                Id = p.Id,
                Index = p.Index,
                RequestFormId = p.RelatedRequestFormId ?? 0,
                RespondedUserId = p.RespondedUserId,
                InstanceId = p.InstanceId,
                ParticipantRoleString = p.ParticipantRole.ToString(),
                PromptChoices = p.ParticipantRole == ParticipantRoles.SelectChoice ? promptResponse?.Choices : new List<string>(),
                Response = p.PromptResponseJson,
                ResponseReason = p.ResponseReason,
                RequestedTime = p.RequestedTime,
                RequestedUserId = p.RequestedUserId,
                RespondedTime = p.RespondedTime,
                StateString = p.State.ToString()
            };
        }

		public static RequestFormAttachment GetRequestFormAttachment(RequestFormAttachmentData data)
		{
			// A null record maps to a null attachment, so callers can pass query results straight
			// through.
			if (data == null)
			{
				return null;
			}
			return new RequestFormAttachment
			{
				Name = data.Name,
				AttachmentId = data.AttachmentId,
				AttachmentCategory = data.AttachmentCategory,
				AttachmentFileType = data.AttachmentFileType,
				Url = data.Url
			};
		}

		/// <summary>
		/// Sets the resource status first, then the message status on the current call log.
		/// </summary>
		public void UpdateCallLog(string resourceName, string message)
        {
            UpdateCallLogResourceStatus(resourceName);
            UpdateCallLogMessageStatus(message);
        }
		#endregion
	}
}

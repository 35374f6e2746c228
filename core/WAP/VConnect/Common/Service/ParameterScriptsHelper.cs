/*
 * Runs the script attached to a template or custom-command parameter, either to supply its options
 * (data source) or to check its value (validation), and wraps the outcome in an output object.
 * Both public methods follow one path: GetParentDetails loads the parent record, GetParam finds
 * the parameter in its definition, and the parameter values gain subscription, user and connection
 * entries, plus the VM's identifiers for VM-scoped commands. ScriptExecutionHelper then runs the
 * prepared script. Exceptions from any step are caught and become a failed output carrying the
 * message.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using static SelbeLix.WAP.VConnect.ApiClient.DataContracts.ParameterDeclareHint;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    public class ParameterScriptsHelper
    {
        /// <summary>
        /// This is read once in the static constructor, so a later change to Utils.IsLogScript has
        /// no effect on this class.
        /// </summary>
        private static readonly bool IsLogScript;

        static ParameterScriptsHelper()
        {
            IsLogScript = Utils.IsLogScript;
        }

        public ParameterScriptsHelper()
        {
        }

        /// <summary>
        /// Returns the default value and option list produced by the parameter's data source
        /// script. A missing script file, a failed run or a result without details each yield a
        /// failed output with a message instead of an exception.
        /// </summary>
        public ParameterRemoteSourceOut InvokeParameterDataSourceScript(IVConnectRepositoryFactory repositoryFactory,
            ParameterScriptInput input, string subscriptionId, string userName, IVConnectRepository context)
        {
            try
            {
                // Exactly one out argument is set: the template definition for a VMTemplate
                // parent, or the resource command otherwise. Later steps rely on the matching one
                // being non-null.
                var parentDetails = GetParentDetails(input.ParentId, input.ParentType, context, out var vsphereTemplateDef, out var resourceCommandData);
                var param = GetParam(parentDetails.ParamDefJson, input.ParameterName, parentDetails.IsEncrypted);
                var parentConnection = context.GetPlatformConnection(parentDetails.ConnectionId);
                var scriptPath = param.DataSourceOptions.ScriptPath;

                // Here the script sees values rebuilt from the parent's definition, whereas
                // validation passes the caller's raw input values.
                var paramValues = ModifyParameterDefValues(context, input, vsphereTemplateDef, resourceCommandData);
                AddParameterValues(paramValues, subscriptionId, userName, parentConnection);

                // VM identifiers are added only for commands scoped to a VM; template parents
                // leave resourceCommandData null and skip this step.
                if (resourceCommandData != null && resourceCommandData.Scope == ResourceCommandScope.VM)
                {
                    AddVMAssociationParameterValues(context, paramValues, subscriptionId, input.AssociatedResourceId);
                }

                var script = new InvokeParameterAdvancedOptionsScript(param.DataSourceOptions.ScriptPath, paramValues, parentConnection, subscriptionId, userName,
                    context.GetAdditionalSettings().ScriptsFolder);

                // This is checked before anything runs; the message covers both a script path that
                // was not set and a default script that was not found.
                if (!script.IsScriptFileExist)
                {
                    return new ParameterRemoteSourceOut(param.Name, null, null, false, "Script file for ParameterDataSource is neither specified nor DefaultScript was found.");
                }

                if (IsLogScript)
                {
                    var processedScript = script.GetProcessedScript();
                    EventLogLogger.LogInfo($"ProcessedScript is {processedScript}");
                }

                var executionResult = ScriptExecutionHelper.ExecuteScriptOperation<ParameterDataSourceScriptResult>(repositoryFactory, script);

                if (!executionResult.IsSuccess)
                {
                    EventLogLogger.LogError($"Failed to execute script {executionResult.Message}. ScriptPath: {scriptPath}");

                    return new ParameterRemoteSourceOut(param.Name, null, null, false, executionResult.Message);
                }

                var parameterDetails = executionResult.GetResult<ParameterDataSourceScriptResult>().Details;

                // A successful run whose result has no Details still counts as a failure; its
                // error is the execution message, or "Unknown error." when that is null.
                if (parameterDetails == null)
                {
                    EventLogLogger.LogWarning($"Result in script file for parameter data source not found in script file {scriptPath}");

                    var errorMessage = executionResult.Message ?? "Unknown error.";
                    return new ParameterRemoteSourceOut(param.Name, null, null, false, errorMessage);
                }

                return new ParameterRemoteSourceOut(param.Name, parameterDetails.DefaultValue, parameterDetails.OptionValues, true, null);
            }
            catch (Exception ex)
            {
                var msg = $"Exception while getting parameter data source. Exception: {ex.Message}";
                EventLogLogger.LogError(msg);

                return new ParameterRemoteSourceOut(input.ParameterName, null, null, false, msg);

            }
        }

        /// <summary>
        /// Appends the VM name and configuration id, then platform identifiers whose shape depends
        /// on the connection type. A missing VM configuration throws, and the calling method turns
        /// that into a failed output.
        /// </summary>
        private void AddVMAssociationParameterValues(IVConnectRepository context, ParameterValues paramValues,
            string subscriptionId, int vmId)
        {
            var vmconfig = context.GetVMConfig(subscriptionId, vmId);
            if (vmconfig == null)
            {
                throw new Exception($"VMConfigId - {vmId} not found");
            }

            var paramValue = new List<ParamVal>
            {
                new ParamVal { Name = CommonConstants.VMNameKey, Value = vmconfig.VMName, Type = NodeType.String },
                new ParamVal
                {
                    Name = CommonConstants.VMConfigurationIdKey, Value = vmconfig.Id.ToString(), Type = NodeType.Integer
                },
            };

            paramValues.Values.AddRange(paramValue);

            if (vmconfig.ConnectionType == ConnectionTypeEnum.OpenStack)
            {
                // An OpenStack UniqueId is split on ':' into instance id, name and hypervisor;
                // "abc:web01:hv2" gives "abc", "web01" and "hv2". A null or empty UniqueId gives a
                // three-slot array of nulls, so all three values are null. A value with fewer than
                // three parts makes the indexing throw.
                var ids = string.IsNullOrEmpty(vmconfig.UniqueId) ? new string[3] : vmconfig.UniqueId.Split(':');
                var paramValueForOpenStackConnection = new List<ParamVal>
                {
                    new ParamVal { Name = CommonConstants.PlatformVirtualMachineInstanceIdKey, Value = ids[0], Type = NodeType.String },
                    new ParamVal { Name = CommonConstants.PlatformVirtualMachineNameKey, Value = ids[1], Type = NodeType.String },
                    new ParamVal { Name = CommonConstants.PlatformVirtualMachineHypervisorKey, Value = ids[2], Type = NodeType.String },
                };
                paramValues.Values.AddRange(paramValueForOpenStackConnection);
            }
            else
            {
                // Other platforms receive the whole UniqueId as one value.
                var paramValueForOtherThanOpenStackConnection = new ParamVal
                {
                    Name = CommonConstants.PlatformVirtualMachineIdKey,
                    Value = vmconfig.UniqueId,
                    Type = NodeType.String
                };
                paramValues.Values.Add(paramValueForOtherThanOpenStackConnection);
            }
        }

        /// <summary>
        /// Builds the script's values from the parent definition. Template inputs are sanitized
        /// against the template's parameter spec, and custom-command inputs are finalized against
        /// the command's definition, with ParentId used as the command id. One of the two branches
        /// always replaces the initial empty instance.
        /// </summary>
        private ParameterValues ModifyParameterDefValues(IVConnectRepository context,
            ParameterScriptInput input, IVSphereVMTemplateDefData vsphereTemplateDef, IResourceCommandData resourceCommandData)
        {
            var paramValues = new ParameterValues();

            if (input.ParentType == ParameterParentType.VMTemplate)
            {
                // vsphereTemplateDef is non-null here because GetParentDetails loaded it for a
                // VMTemplate parent.
                var templateParamSpec = context.GetVMTemplateParamSpec(vsphereTemplateDef.VMTemplateId);
                paramValues = ParamDefHelper.GetSanitizedParamValues(vsphereTemplateDef, input.ParamValues, templateParamSpec, true);
            }
            else
            {
                // resourceCommandData is non-null here because GetParentDetails loaded it for
                // every parent that is not a template.
                paramValues = VirtualMachineInfoMapper.GetFinalizedParamDefValues(new ApiClient.DataContracts.VM.VMCustomCommandInput { CommandId = input.ParentId, ParamValues = input.ParamValues }, resourceCommandData.ParamDefJson, resourceCommandData.IsEncrypted);
            }

            return paramValues;
        }

        /// <summary>
        /// Adds the four context entries every script receives; with a null connection, the id and
        /// type values are null instead of throwing.
        /// </summary>
        private void AddParameterValues(ParameterValues paramValues, string subscriptionId, string userName, IConnectionData connection)
        {
            var paramValue = new List<ParamVal>
            {
                new ParamVal { Name = CommonConstants.SubscriptionIdKey, Value = subscriptionId, Type = NodeType.String },
                new ParamVal { Name = CommonConstants.UsernameKey, Value = userName, Type = NodeType.String },
                new ParamVal { Name = CommonConstants.ConnectionIdKey, Value = connection?.ConnectionId.ToString(), Type = NodeType.String },
                new ParamVal { Name = CommonConstants.ConnectionTypeKey, Value = connection?.ConnectionType.ToString(), Type = NodeType.String },
            };

            paramValues.Values.AddRange(paramValue);
        }

        /// <summary>
        /// Reports whether the parameter's current value passes its validation script; a parameter
        /// with no script file counts as valid.
        /// </summary>
        public ParameterValidationOut InvokeParameterValidationScript(IVConnectRepositoryFactory repositoryFactory,
            ParameterScriptInput input, string subscriptionId, string userName, IVConnectRepository context)
        {
            try
            {
                var parentDetails = GetParentDetails(input.ParentId, input.ParentType, context, out var vsphereTemplateDef, out var resourceCommandData);
                var param = GetParam(parentDetails.ParamDefJson, input.ParameterName, parentDetails.IsEncrypted);
                var parentConnection = context.GetPlatformConnection(parentDetails.ConnectionId);
                var scriptPath = param.ValidationOptions.ScriptPath;

                // The caller's own ParameterValues is reused when present, so the context and VM
                // entries below are appended to that object; only a null input gets a new empty
                // set.
                var paramValues = input.ParamValues ?? new ParameterValues();

                AddParameterValues(paramValues, subscriptionId, userName, parentConnection);
                if (resourceCommandData != null && resourceCommandData.Scope == ResourceCommandScope.VM)
                {
                    AddVMAssociationParameterValues(context, paramValues, subscriptionId, input.AssociatedResourceId);
                }

                var script = new InvokeParameterAdvancedOptionsScript(scriptPath, paramValues, parentConnection, subscriptionId, userName, context.GetAdditionalSettings().ScriptsFolder);

                if (!script.IsScriptFileExist)
                {
                    // With no validation script there is nothing to check, so the parameter is
                    // reported valid.
                    return new ParameterValidationOut(param.Name, true, null);
                }

                if (IsLogScript)
                {
                    var processedScript = script.GetProcessedScript();
                    EventLogLogger.LogInfo($"ProcessedScript is {processedScript}");
                }

                var executionResult = ScriptExecutionHelper.ExecuteScriptOperation<ParameterValidationScriptResult>(repositoryFactory, script);

                // The failure text returned to the caller omits the script path, which goes only
                // to the log.
                if (!executionResult.IsSuccess)
                {
                    var FailFile = $"Failed to execute script {executionResult.Message}";

                    EventLogLogger.LogWarning($"Failed to execute script {executionResult.Message}. ScriptPath: {scriptPath}");

                    return new ParameterValidationOut(param.Name, false, FailFile);
                }

                var scriptResult = executionResult.GetResult<ParameterValidationScriptResult>();
                var parameterDetails = scriptResult.Details;

                if (parameterDetails == null)
                {
                    EventLogLogger.LogWarning($"Result in script file for parameter data source not found in script file {scriptPath}");

                    var errorMessage = executionResult.Message ?? "Unknown error.";
                    return new ParameterValidationOut(param.Name, false, errorMessage);
                }

                // For an invalid value, the reason given is the execution message, or "Unknown
                // error" when none was set.
                if (parameterDetails.IsValid)
                {
                    return new ParameterValidationOut(input.ParameterName, true, null);
                }
                else
                {
                    var msg = executionResult.Message ?? "Unknown error";
                    return new ParameterValidationOut(param.Name, false, msg);
                }
            }
            catch (Exception ex)
            {
                var msg = $"Failed to validate parameter. Exception: {ex.Message}";
                EventLogLogger.LogError(msg);

                return new ParameterValidationOut(input.ParameterName, false, msg);
            }
        }

        /// <summary>
        /// Reads the definition using the isEncrypted flag and looks the parameter up by name. A
        /// missing name throws, and the public methods turn that into a failed output.
        /// </summary>
        private Parameter GetParam(string paramDefJson, string parameterName, bool isEncrypted)
        {
            var paramDef = ParamDefHelper.GetParamDef(paramDefJson, isEncrypted);
            var param = paramDef.GetParam(parameterName, null, null);
            if (param == null)
            {
                throw new Exception($"Param with Name - {parameterName} not found.");
            }

            return param;
        }

        /// <summary>
        /// A VMTemplate parent is looked up as a template definition, and any other parent type as
        /// a custom command id. Either way a missing record throws, and the unused out argument is
        /// set to null.
        /// </summary>
        private ParentDetails GetParentDetails(int id, ParameterParentType type, IVConnectRepository context, out IVSphereVMTemplateDefData templateDef, out IResourceCommandData resCommandData)
        {
            if (type == ParameterParentType.VMTemplate)
            {
                templateDef = context.GetVMTemplateDef(id);
                resCommandData = null;
                if (templateDef == null)
                {
                    throw new Exception("Template not found.");
                }

                return new ParentDetails
                {
                    ParamDefJson = templateDef.TemplateParamDefString,
                    IsEncrypted = templateDef.IsEncrypted,
                    ConnectionId = templateDef.ConnectionId,
                    ConnectionType = templateDef.ConnectionType,
                };
            }

            resCommandData = context.GetResourceCommand(id);
            templateDef = null;
            if (resCommandData == null)
            {
                throw new Exception("Parent custom command not found.");
            }

            return new ParentDetails
            {
                ParamDefJson = resCommandData.ParamDefJson,
                IsEncrypted = resCommandData.IsEncrypted,
                ConnectionId = resCommandData.ConnectionId,
                ConnectionType = resCommandData.ConnectionType,
            };
        }
    }

    /// <summary>
    /// Holds the fields that GetParam and the connection lookup need, filled the same way from
    /// either kind of parent.
    /// </summary>
    public class ParentDetails
    {
        public string ParamDefJson { get; set; }

        public bool IsEncrypted { get; set; }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }
    }
}

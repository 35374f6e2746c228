/*
 * Runs a connection-scoped PowerShell script as an operation and turns its outcome into an
 * OperationResult. Execute and GetAsyncResult both go through ExecuteInternal, which opens a
 * repository context and loads the subscription, the variable, script and credential assets, the
 * settings and the platform connection. ExecuteTask then builds a ConnectionScriptCommand through
 * GetScriptCommand and runs it via the factory's ExecuteScriptOperation.
 * GetOperationResultFromExecutionResult maps the task result to a skip, error, wait-for-async or
 * success result. ExecuteTask writes the skip flag and the processed script into instance fields
 * that GetOperationResultFromExecutionResult and GetGeneratedScript read later, so those must be
 * called after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Management.Automation;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Common.Operations;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Operations
{
    public class ResourceCommandScriptOp : VConnectOperation
    {
        /// <summary>
        /// Limit passed to every script run; being static, it is shared by all instances.
        /// </summary>
        protected static TimeSpan scriptTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// When true and the script file is not found, ExecuteTask returns success without running
        /// anything; only the first constructor sets it, the other leaves it false.
        /// </summary>
        private readonly bool _IsSkipIfScriptFileMissing;
        /// <summary>
        /// When true, ExecuteTask builds its own local-scope host context with a logging UI; when
        /// false, a null host context is passed to the script execution.
        /// </summary>
        private readonly bool _IsRunScriptOutsideIsolation;
        /// <summary>
        /// Name of the parameter that holds the VM config id; null or empty turns off marking the
        /// VM config as failed.
        /// </summary>
        private string _VMConfigDataIdVariableName;
        /// <summary>
        /// Set only when ExecuteTask gets past the skip check, so it stays null for a skipped run.
        /// </summary>
        private string _ScriptProcessed;
        /// <summary>
        /// Set by ExecuteTask and never reset; once true, GetOperationResultFromExecutionResult
        /// reports success whatever result it is given.
        /// </summary>
        private bool _IsOperationSkipped;

        public string OpDescription
        {
            // Used in the default success message, e.g. "Success - Script deploy.ps1 " for
            // ScriptFileName "deploy.ps1".
            get { return "Script " + ScriptFileName; }
        }

        //input
        public string SubscriptionId { get; set; }
        public int PlatformConnectionId { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }
        /// <summary>
        /// Appended after the operation's own input parameter values, both when building the script
        /// command and when looking up the VM config id.
        /// </summary>
        public ParameterValues CommandParams { get; set; }

        //script specific 
        public string ScriptFileName { get; set; } 
        /// <summary>
        /// When true, non-empty SecureString parameters are unprotected with the resource-commands
        /// purpose before being handed to the script.
        /// </summary>
        public bool IsSecureParamsEncrypted { get; set; }

        /// <summary>
        /// Reads three named input parameters; ScriptFileName is not set here and must be assigned
        /// before ExecuteTask runs.
        /// </summary>
        public ResourceCommandScriptOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
            var skipIfScriptFileMissingParam = inputParameters.FirstOrDefault(x => x.Key == "SkipIfScriptFileMissing").Value;
            _IsSkipIfScriptFileMissing = skipIfScriptFileMissingParam.TryParseBool();
            var isRunScriptOutsideIsolationParam = inputParameters.FirstOrDefault(x => x.Key == "IsRunScriptOutsideIsolation").Value;
            _IsRunScriptOutsideIsolation = isRunScriptOutsideIsolationParam.TryParseBool();
            _VMConfigDataIdVariableName = inputParameters.FirstOrDefault(x => x.Key == "VMConfigDataIdVariableName").Value;
        }

        /// <summary>
        /// Sets only ScriptFileName; the skip and isolation flags stay false and the VM config
        /// variable name stays null. The cast throws if the factory does not implement
        /// IVConnectOpsProviderRepositoryFactory.
        /// </summary>
        public ResourceCommandScriptOp(string scriptFileName, IVConnectRepositoryFactory repository, JsonParameters inputParameters)
            : base((IVConnectOpsProviderRepositoryFactory)repository, inputParameters)
        {
            ScriptFileName = scriptFileName;
        }

        public override OperationResult Execute()
        {
            // First run, so there is no async state to resume from.
            return ExecuteInternal(false);
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            // Callback run: the async state is passed on to the script command, which can then
            // continue a run that earlier reported it was waiting.
            return ExecuteInternal(true, asyncState);
        }

        private OperationResult ExecuteInternal(bool isCallbackExecution, string asyncState = null)
        {
            // The context is disposed after the result is built, on both the success and the
            // exception path.
            using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
            {
                try
                {
                    ExecutionTaskResult r = ExecuteInternal(context, isCallbackExecution, asyncState);
                    return GetOperationResultFromExecutionResult(context, r);
                }
                catch (Exception ex)
                {
                    // Any exception from loading, building, running or mapping becomes a
                    // completed-with-error result, never a retryable one.
                    string msg = "Cannot run remediation script: " + ex.Message;
                    if (!string.IsNullOrEmpty(_VMConfigDataIdVariableName))
                    {
                        // The id is read from the parameter named by the variable name.
                        IVMConfigData data = context.GetVMConfig(SubscriptionId, GetVMConfigDataId());
                        // GetVMConfigDataId returns 0 when the id parameter is absent, so the
                        // lookup then uses id 0.
                        RestoreVMOperation.MarkVmConfigFailed(context, data, msg);
                    }
                    return OperationResult.GetCompletedWithError(msg, ex.ToString());
                }
            }
        }

        private ExecutionTaskResult ExecuteInternal(IVConnectOpsProviderRepository context, bool isCallbackExecution, string asyncState = null)
        {
            ISubscriptionData sub = context.GetSubscriptionData(SubscriptionId);
            // Only connection-scoped assets are loaded; they are merged into the script parameters
            // in GetScriptCommand.
            var allVariableAssets = context.GetAssets(AssetType.Variable, AssetScopeType.Connection);
            var scriptAssets = context.GetAssets(AssetType.PowerShellScript, AssetScopeType.Connection);
            var credentialAssets = context.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Connection);
            IAdditionalConfigSettings settings = context.GetAdditionalSettings();
            IConnectionData connectionData = context.GetPlatformConnection(PlatformConnectionId);
            var res = ExecuteTask(settings, isCallbackExecution, asyncState, sub, allVariableAssets, scriptAssets, credentialAssets, connectionData);
            return res;
        }

        public ExecutionTaskResult ExecuteTask(IAdditionalConfigSettings additionalConfigSettings, bool isAsyncCallback, string asyncStateJson, ISubscriptionData sub, 
            IEnumerable<IAutomationAssetData> variableAssetDatas, IEnumerable<IAutomationAssetData> scriptAssetDatas, 
            IEnumerable<IAutomationAssetData> credentialAssetDatas, IConnectionData connectionData)
        {
            ConnectionScriptCommand scriptCommand = GetScriptCommand(isAsyncCallback, asyncStateJson, sub, connectionData, variableAssetDatas, scriptAssetDatas, credentialAssetDatas);

            //this block handles a special case: if script is swtiched off in MP settings just skip it
            if (!scriptCommand.IsScriptFileExist && _IsSkipIfScriptFileMissing)
            {
                _IsOperationSkipped = true;
                return ExecutionTaskResult.GetSuccess("Script run skipped: SkipIfScriptFileMissing parameter is set to true and script file was not found.");
            }
            
            _ScriptProcessed = scriptCommand.GetProcessedScript();
            LoggingPsHostUserInterface lhui = null;
            PsHostContext psHostContext = null;
            // The custom host runs the script in local scope, closes the runspace afterwards and
            // captures host output through the logging UI.
            if (_IsRunScriptOutsideIsolation)
            {
                psHostContext = new PsHostContext { IsRunInLocalScope = true, IsCloseRunspaceAfterCompletion = true };
                lhui = new LoggingPsHostUserInterface(new SimpleRawUserInterface());
                psHostContext.DefaultPsHost = new ServicePsHost(new PsHosterAppBase(), lhui);
                if (psHostContext.PsDataStreams == null) psHostContext.PsDataStreams = new List<PSDataStreams>();
                // A record on the error stream throws from the handler, with the first new record
                // in the message.
                psHostContext.OnErrorDataAddedEvent += (sender, e) => {throw new Exception("Error on host trace:" + e.NewRecords[0]);};
                psHostContext.OutputCollection = new PSDataCollection<PSObject>();
                psHostContext.OutputCollection.DataAdded += (sender, eventArgs) => 
                    {
                    };
            }
            // The repository factory is cast to IVConnectRepositoryFactory here, so this path
            // requires a factory that implements both interfaces.
            var res = ((IVConnectRepositoryFactory)RepositoryFactory).ExecuteScriptOperation<JsonStringResult>(scriptCommand, additionalConfigSettings, scriptTimeout, psHostContext, true);
            if (_IsRunScriptOutsideIsolation)
            {
                if (lhui != null)
                {
                    res.HostOutput = lhui.Output;
                    //attach sorted records
                    res.HostOutputRecords = lhui.Records.OrderBy(x=>x.Timestamp).ToList();
                    var scriptResult = res.Result as ScriptResult;
                    if (scriptResult != null)
                    {
                        // The host output is also copied onto the inner ScriptResult when the
                        // result is one.
                        scriptResult.HostOutput = res.HostOutput;
                    }
                }
            }

            return res;
        }

        public ConnectionScriptCommand GetScriptCommand(bool isAsyncCallback, string asyncStateJson, ISubscriptionData sub, IConnectionData connectionData, 
            IEnumerable<IAutomationAssetData> variableAssetDatas, IEnumerable<IAutomationAssetData> scriptAssetDatas, IEnumerable<IAutomationAssetData> credentialAssetDatas)
        {
            // Explicit input values come first, followed by CommandParams; all later existence
            // checks see both.
            var allParams = this.GetInputParamValues();
            if (CommandParams != null && CommandParams.Values != null)
                allParams.Values.AddRange(CommandParams.Values);

            // Holds values passed to the script as typed objects rather than as string parameters;
            // names are case-insensitive, and Add throws on a repeated name.
            var scrappingAttrParams = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            //add variable assets
            foreach (var varAssetData in variableAssetDatas)
            {
                // The name check is case-sensitive, so an explicit parameter wins only over a
                // variable asset whose name matches exactly.
                if (!allParams.Values.Exists(pv => pv.Name == varAssetData.Name))
                {
                    string rawValue = varAssetData.IsSettingsEncrypted ? DataProtector.Unprotect(varAssetData.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : varAssetData.SettingsJson;
                    // Encrypted assets and assets whose names contain either marker are converted
                    // by SubType, e.g. SubType "Int32" with raw value "42" becomes the int 42; any
                    // other SubType is dropped, and a bad value makes Parse throw, which
                    // ExecuteInternal reports as an error.
                    if (varAssetData.IsSettingsEncrypted || varAssetData.Name.ToLower().Contains("[name-marker-1]") || varAssetData.Name.ToLower().Contains("[name-marker-2]"))
                    {
                        //convert it to proper type
                        if (varAssetData.SubType == "Int32")
                        {
                            int v = Int32.Parse(rawValue);
                            scrappingAttrParams.Add(varAssetData.Name, v);
                        }
                        else if (varAssetData.SubType == "Boolean")
                        {
                            bool v = Boolean.Parse(rawValue);
                            scrappingAttrParams.Add(varAssetData.Name, v);
                        }
                        else if (varAssetData.SubType == "String")
                        {
                            scrappingAttrParams.Add(varAssetData.Name, rawValue);
                        }
                    }
                    else
                    {
                        // All other variable assets become ordinary string parameters typed by
                        // their SubType.
                        allParams.Values.Add(new WAP.Common.ParamVal { Name = varAssetData.Name, Type = varAssetData.SubType, Value = rawValue });
                    }
                }

            }

            //for custom char playbooks received as secure string, check whether they are encrypted
            ParameterValues allParams2 = new ParameterValues();
            // Splits parameters: SecureString ones go into the typed dictionary as strings, and
            // all others into allParams2, which becomes the command's parameter list.
            if (allParams != null && allParams.Values != null)
            {
                foreach (var p in allParams.Values)
                {
                    if (p.Type == "SecureString")
                    {
                        // Empty values are passed on unchanged; only non-empty ones are
                        // unprotected, and only when IsSecureParamsEncrypted is set.
                        if (!string.IsNullOrEmpty(p.Value) && IsSecureParamsEncrypted) p.Value = DataProtector.Unprotect(p.Value, VConnectConstants.ProtectPurpose.ResourceCommandsProtectKey);
                        scrappingAttrParams.Add(p.Name, p.Value);
                    }
                    else
                    {
                        allParams2.Values.Add(p);
                    }
                }
            }

            var scriptFileAssets = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            //add script assets to generic dictionary
            foreach (var containedScriptAsset in scriptAssetDatas)
            {
                //use dictionary expectation(no dupes)
                if (!scriptFileAssets.ContainsKey(containedScriptAsset.Name))
                {
                    string script = containedScriptAsset.IsSettingsEncrypted
                        ? DataProtector.Unprotect(containedScriptAsset.SettingsJson,
                            DataProtector.MachineKeyDataProtectionPurpose)
                        : containedScriptAsset.SettingsJson;
                    scriptFileAssets.Add(containedScriptAsset.Name, script);
                }
            }

            //add credential assets to dictionary scrapped params
            foreach (var credentialAssetData in credentialAssetDatas)
            {
                //use dictionary expectation(no dupes)
                if (!scrappingAttrParams.ContainsKey(credentialAssetData.Name) && !string.IsNullOrEmpty(credentialAssetData.SettingsJson))
                {
                    var c = JsonConvert.DeserializeObject<PsCredentialSettings>(credentialAssetData.IsSettingsEncrypted
                        ? DataProtector.Unprotect(credentialAssetData.SettingsJson,
                            DataProtector.MachineKeyDataProtectionPurpose)
                        : credentialAssetData.SettingsJson);
                    SecureString pwSecureString = new SecureString();
                    if (!string.IsNullOrEmpty(c.Password))
                    {
                        // The password is copied one character at a time; an empty password gives
                        // an empty SecureString.
                        c.Password.ToCharArray().ToList().ForEach(pwSecureString.AppendChar);
                    }
                    PSCredential cr = new PSCredential(c.UserName, pwSecureString);
                    scrappingAttrParams.Add(credentialAssetData.Name, cr);
                }
            }

            // A second context is opened only to read the scripts folder from the additional
            // settings.
            using (var context = RepositoryFactory.Create())
            {
                var scriptCommand = new ConnectionScriptCommand(SubscriptionId, connectionData, allParams2, ScriptFileName, context.GetAdditionalSettings().ScriptsFolder, scriptFileAssets, scrappingAttrParams, isAsyncCallback, asyncStateJson, true);
                scriptCommand.IsSkipIfFileNotExist = _IsSkipIfScriptFileMissing;
                // The command is told to generate parameter variables for the script itself.
                scriptCommand.IsAutoGenerateParamVariables = true;
                return scriptCommand;
            }
        }

        public OperationResult GetOperationResultFromExecutionResult(IVConnectOpsProviderRepository context, ExecutionTaskResult executionResult)
        {
            //this block handles a special case: if script is swtiched off in MP settings just skip it
            if (_IsOperationSkipped)
            {
                return OperationResult.GetSuccess("Script run skipped: SkipIfScriptFileMissing parameter is set to true and script file was not found.");
            }
            if (!executionResult.IsSuccess)
            {
                string msg = executionResult.Message ?? "Execution task execution failed.";
                msg = string.Format("Running {0} script failed: {1}", this.ScriptFileName, msg);
                // The task decides whether the failure is retryable; otherwise the operation
                // completes with an error.
                OperationResult r = executionResult.IsRetryable ? OperationResult.GetRetryableError(msg, null) : OperationResult.GetCompletedWithError(msg, null);
                r.HostOutput = executionResult.HostOutput;
                // On failure, the VM config is marked failed in the same way as when
                // ExecuteInternal catches an exception.
                if (!string.IsNullOrEmpty(_VMConfigDataIdVariableName))
                {
                    IVMConfigData data = context.GetVMConfig(SubscriptionId, GetVMConfigDataId());
                    RestoreVMOperation.MarkVmConfigFailed(context, data, msg);
                }
                return r;
            }
            var sr = executionResult.GetResult<JsonStringResult>();
            //If execution was not complete, return IsWaitingForAsyc with time after which it should be recheck, None otherwise
            if (sr.IsWaitingForAsyncCompletion)
            {
                var r = OperationResult.GetWaitForAsyc(sr.Message, sr.Details, 1);
                r.HostOutput = executionResult.HostOutput;
                return r;
            }
            // The script's DetailsJson becomes the operation's returned parameters.
            JsonParameters retVal = new JsonParameters(sr.DetailsJson);
            var successResult = OperationResult.GetSuccessWithResult(executionResult.Message ?? string.Format("Success - {0} ", OpDescription), retVal);
            successResult.HostOutput = executionResult.HostOutput;
            return successResult;
        }

        public string GetGeneratedScript()
        {
            // Null before ExecuteTask has run or when the run was skipped.
            return _ScriptProcessed;
        }

        private int GetVMConfigDataId()
        {
            // Input values come before CommandParams, so the first case-sensitive name match comes
            // from the input values when both contain the name.
            var allValues = this.GetInputParamValues().Values.ToList();
            if (CommandParams != null && CommandParams.Values != null)
                allValues.AddRange(CommandParams.Values);
            var idParam = allValues.FirstOrDefault(pv => pv.Name == _VMConfigDataIdVariableName);
            // A missing parameter gives 0.
            return idParam != null ? idParam.Value.TryParseInt(0) : 0;
        }

    }
}

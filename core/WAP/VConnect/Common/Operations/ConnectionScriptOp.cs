/*
 * Runs a PowerShell script for a platform connection and reports the outcome as an
 * OperationResult. Execute and GetAsyncResult both go through ExecuteInternal, which opens one
 * repository context and calls InternalExecute to load the subscription, global assets, settings
 * and the optional platform connection. ExecuteTask then has GetScriptCommand merge parameters,
 * variables, secure values, script text and credentials into a ConnectionScriptCommand, and runs
 * it with a shared ten-minute timeout. In debug mode it also captures host output.
 * GetOperationResultFromExecutionResult maps the execution result back, and the generated script
 * text is kept on the instance for GetGeneratedScript.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    /// <summary>
    /// Settings come either from the JSON parameter lookup in the first constructor or from an
    /// explicit script name in the second; CommandParams, TemplateParams and
    /// IsSecureParamsEncrypted are only ever set from outside.
    /// </summary>
    public class ConnectionScriptOp : VConnectOperation
    {
        /// <summary>
        /// Every key is matched case-insensitively, so "ScriptName" and "scriptname" read the same
        /// entry.
        /// </summary>
        public ConnectionScriptOp(
                    IVConnectOpsProviderRepositoryFactory repository,
                    JsonParameters inputParameters
                ) : base(repository, inputParameters)
        {            
            // initialise common operation properties
            ScriptFileName  = inputParameters.FirstOrDefault(kv => kv.Key.Equals("scriptName", StringComparison.OrdinalIgnoreCase)).Value;
            AssetName       = inputParameters.FirstOrDefault(kv => kv.Key.Equals("assetName", StringComparison.OrdinalIgnoreCase)).Value;

            string strTryParseBool = inputParameters.FirstOrDefault(kv => kv.Key.Equals("skipIfFileNotExist", StringComparison.OrdinalIgnoreCase)).Value;
            IsSkipIfFileNotExist = strTryParseBool.TryParseBool(false);

            string strIsDebugScript = inputParameters.FirstOrDefault(kv => kv.Key.Equals("isDebugScript", StringComparison.OrdinalIgnoreCase)).Value;
            IsDebugScript = strIsDebugScript.TryParseBool(false);

            // CommandParams is not assigned earlier in this constructor, so the null-conditional
            // chain decides whether any flag is seen here. IsScriptFileName is the negation of
            // isRawPsCommand with false as the fallback, so a missing flag means the script text
            // is treated as a file name.
            string strIsRawPsCommand = CommandParams?.Values?.FirstOrDefault(p => p.Name.Equals("isRawPsCommand", StringComparison.OrdinalIgnoreCase))?.Value;
             IsScriptFileName = !strIsRawPsCommand.TryParseBool(false);

            string strSubscriptionId = inputParameters.FirstOrDefault(kv => kv.Key.Equals("subscriptionId", StringComparison.OrdinalIgnoreCase)).Value;
            this.SubscriptionId = strSubscriptionId;

            // Connection Type and Id
            string connId = inputParameters.FirstOrDefault(kv => kv.Key.Equals("platformConnectionId", StringComparison.OrdinalIgnoreCase)).Value;
            // The id is parsed only when text is present, so PlatformConnectionId stays null
            // otherwise and InternalExecute then loads no connection; 0 is passed as the
            // TryParseInt fallback for text that does not parse.
            if (!string.IsNullOrEmpty(connId))
            {
                this.PlatformConnectionId = connId.TryParseInt(0);
            }

            string connType = inputParameters.FirstOrDefault(kv => kv.Key.Equals("platformType", StringComparison.OrdinalIgnoreCase)).Value;
            if (!string.IsNullOrEmpty(connType))
            {
                // Enum.Parse here is case-sensitive and throws for a name that is not a member,
                // which escapes the constructor; without platformType, ConnectionType keeps the
                // enum's zero value.
                this.ConnectionType = (ConnectionTypeEnum) Enum.Parse(typeof(ConnectionTypeEnum), connType);
            }
        }

        /// <summary>
        /// The factory is cast to the ops-provider interface, so an object that does not implement
        /// it fails with InvalidCastException. Only the script name is set: SubscriptionId and
        /// AssetName stay null and the skip and debug flags stay false.
        /// </summary>
        public ConnectionScriptOp(
                    string scriptFileName,
                    IVConnectRepositoryFactory repository,
                    JsonParameters inputParameters
                ) : base((IVConnectOpsProviderRepositoryFactory)repository, inputParameters)
        {
            // initialise common operation properties
            this.ScriptFileName = scriptFileName;            
            // The name passed in is always treated as a script file name, never as raw command
            // text.
            this.IsScriptFileName = true;
        }

        /// <summary>
        /// Static and not readonly, so the ten-minute limit is shared by every instance and
        /// subclass, and assigning it changes it for all of them.
        /// </summary>
        protected static TimeSpan scriptTimeout = TimeSpan.FromMinutes(10);

        private readonly bool IsSkipIfFileNotExist;
        private readonly bool IsDebugScript;
        private readonly bool IsScriptFileName;

        /// <summary>
        /// Provides text description of this operation for logging
        /// </summary>
        public string OpDescription
        {
            get
            {
                return "ScriptName: " + this.ScriptFileName;
            }
        }
        /// <summary>
        /// Specifies subscription context for services api
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Specifies connection context for services api
        /// </summary>
        public int? PlatformConnectionId { get; set; }

        /// <summary>
        /// Specifies connection context for services api
        /// </summary>
        public ConnectionTypeEnum ConnectionType { get; set; }

        /// <summary>
        /// Specifies template input params - internal params set by AOI and not supplied by service admin
        /// </summary>
        public ParamValues TemplateParams{ get; set; }

        /// <summary>
        /// Specifies command input params - params supplied in service UI and selected in AOI Param config
        /// </summary>
        public ParameterValues CommandParams { get; set; }

        /// <summary>
        /// indicates if the secure params list is encrypted before sending
        /// </summary>
        public bool IsSecureParamsEncrypted { get; set; }

        /// <summary>
        /// specifies script file name - can be ovveriden by a subtype
        /// </summary>
        protected string ScriptFileName { get; set; }

        /// <summary>
        /// Name of the script asset to load for the script
        /// </summary>
        protected string AssetName { get; set; }

        /// <summary>
        /// Executes the script operation
        /// </summary>
        /// <returns>OperationResult object for overall operation result</returns>
        public override OperationResult Execute()
        {
            // A first run passes no async state; GetAsyncResult re-enters the same path with the
            // state so the command can continue an earlier run.
            return ExecuteInternal(isAsyncCallback: false, asyncState: null);
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            return ExecuteInternal(isAsyncCallback: true, asyncState: asyncState);
        }

        private OperationResult ExecuteInternal(bool isAsyncCallback, string asyncState)
        {
            // The same context serves loading and result mapping and is disposed only after the
            // OperationResult has been built.
            using (var context = this.RepositoryFactory.Create())
            {                
                try
                {
                    var result = InternalExecute(context, isAsyncCallback, asyncState);
                    return GetOperationResultFromExecutionResult(context, result);
                }
                catch (Exception e)
                {
                    // Any exception, including one thrown while mapping the result, becomes a
                    // non-retryable completed error whose details carry the full exception text.
                    return OperationResult.GetCompletedWithError("Error creating operation: " + e.Message, e.ToString());
                }
            }
        }

        /// <summary>
        /// Entry point for derived classes to execute business code using base class collaborators
        /// </summary>
        /// <returns>an execution result which can be transformed into an Operation Result</returns>
        public ExecutionTaskResult InternalExecute(IVConnectOpsProviderRepository context, bool isAsyncCallback = false, string asyncStateJson = null)
        {
            // SubscriptionId may be null when the second constructor was used; the lookup receives
            // it as is.
            var sub = context.GetSubscriptionData(this.SubscriptionId);

            // Only global-scope assets are loaded; each set is filtered later in GetScriptCommand.
            var variableAssetDatas = context.GetAssets(AssetType.Variable, AssetScopeType.Global);
            var scriptAssetDatas = context.GetAssets(AssetType.PowerShellScript, AssetScopeType.Global);
            var credentialAssetDatas = context.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Global);
            var additionalConfigSettings = context.GetAdditionalSettings();

            IConnectionData connectionData = null;
            if (this.PlatformConnectionId != null)
            {
                // .Value is safe here because of the null check above.
                connectionData = context.GetPlatformConnection(this.PlatformConnectionId.Value);
            }

            return ExecuteTask(additionalConfigSettings, isAsyncCallback, asyncStateJson, sub, variableAssetDatas, scriptAssetDatas, credentialAssetDatas, connectionData);
        }

        public ExecutionTaskResult ExecuteTask(
                    IAdditionalConfigSettings additionalConfigSettings,
                    bool isAsyncCallback,
                    string asyncStateJson,
                    ISubscriptionData sub,
                    IEnumerable<IAutomationAssetData> variableAssetDatas, 
                    IEnumerable<IAutomationAssetData> scriptAssetDatas, 
                    IEnumerable<IAutomationAssetData> credentialAssetDatas, 
                    IConnectionData connectionData
                )
        { 
            ConnectionScriptCommand command = this.GetScriptCommand(
                                                                    isAsyncCallback,
                                                                    asyncStateJson,
                                                                    sub, 
                                                                    connectionData,
                                                                    variableAssetDatas, 
                                                                    scriptAssetDatas, 
                                                                    credentialAssetDatas
                                                                    );

            // The script text is stored before execution, so GetGeneratedScript returns it even
            // when the run later fails; each run overwrites it.
            _generatedScript = command.GetProcessedScript();


            // setup psHost context for capturing host output
            LoggingPsHostUserInterface loggingPsHostUserInterface = null;
            PsHostContext psHostContext = null;
            // Without debug mode, psHostContext stays null and is passed as null to the script
            // runner.
            if (IsDebugScript)
            {
                psHostContext = new PsHostContext()
                {
                    IsRunInLocalScope = true,
                    IsCloseRunspaceAfterCompletion = true,
                };
                loggingPsHostUserInterface = new LoggingPsHostUserInterface(new SimpleRawUserInterface());
                psHostContext.DefaultPsHost = new ServicePsHost(new PsHosterAppBase(), loggingPsHostUserInterface);

                // The context was just created, so this only fills the streams list when the
                // constructor left it null.
                if (psHostContext.PsDataStreams == null)
                {
                    psHostContext.PsDataStreams = new List<System.Management.Automation.PSDataStreams>();
                }
                // Error records and output objects arrive through separate events, but both land
                // in the same logging interface so they can be merged below.
                psHostContext.OnErrorDataAddedEvent += loggingPsHostUserInterface.AddErrorRecords;

                psHostContext.OutputCollection = new System.Management.Automation.PSDataCollection<System.Management.Automation.PSObject>();
                psHostContext.OutputCollection.DataAdded += loggingPsHostUserInterface.AddOutputRecords;
            }

            var scriptResult = OperationsExtensions.ExecuteScriptOperation<JsonStringResult>((IVConnectRepositoryFactory)this.RepositoryFactory, command, additionalConfigSettings, scriptTimeout, psHostContext, IsScriptFileName);

            // add PS host output records to results if applicable
            if (IsDebugScript && loggingPsHostUserInterface != null)
            {
                scriptResult.HostOutput = loggingPsHostUserInterface.Output;
                // The records are sorted by Timestamp because error and output records are added
                // from different event handlers and may be out of order.
                scriptResult.HostOutputRecords = loggingPsHostUserInterface.Records.OrderBy(r => r.Timestamp).ToList();

                // When the inner result is a ScriptResult, it gets the same host output so callers
                // that read either object see it.
                ScriptResult psScriptResult = scriptResult.Result as ScriptResult;
                if (psScriptResult != null)
                {
                    psScriptResult.HostOutput = scriptResult.HostOutput;
                }
            }

            return scriptResult;
        }

        /// <summary>
        /// Precedence is UI and input parameters, then variable assets for names not yet used, then
        /// secure parameters, and credentials last only for names still free in psVars. For
        /// example, an asset "VConnectPort" of SubType "int" with value "8080" becomes the int 8080
        /// in psVars, while an unencrypted asset "Region" becomes a plain ParamVal.
        /// </summary>
        public ConnectionScriptCommand GetScriptCommand(
                                                        bool isAsyncCallback,
                                                        string asyncStateJson,
                                                        ISubscriptionData sub,
                                                        IConnectionData connectionData, 
                                                        IEnumerable<IAutomationAssetData> variableAssetDatas, 
                                                        IEnumerable<IAutomationAssetData> scriptAssetDatas, 
                                                        IEnumerable<IAutomationAssetData> credentialAssetDatas
            )
        {
            // Initialise params input
            ParameterValues paramValues = this.GetInputParamValues();

            //Add commandParams to paramValues so that this is available to native Ps Scripts
            if (CommandParams != null && CommandParams.Values != null)
            {
                // Command parameters are appended to the input values, so they count as already
                // present when variable assets are checked below.
                paramValues.Values.AddRange(CommandParams.Values);
            }

            // Keys compare case-insensitively, so "Cred" and "cred" are the same PowerShell
            // variable.
            var psVars = new Dictionary<string, Object>(StringComparer.InvariantCultureIgnoreCase);

            //Read variables config section 
            foreach (var assetData in variableAssetDatas)
            {
                // Ensure non-UI param values take precedence over asset values
                if (!paramValues.Values.Exists(p => p.Name.Equals(assetData.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    var isAssetEncrypted = assetData.IsSettingsEncrypted;
                    // Encrypted asset settings are unprotected with the machine-key purpose.
                    var assetVal = isAssetEncrypted ? DataProtector.Unprotect(assetData.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : assetData.SettingsJson;

                    // Encrypted assets, and those whose names contain "vconnect" or "spfclient",
                    // become typed PowerShell variables instead of parameters. Int32.Parse and
                    // bool.Parse throw on text that does not parse, and a SubType other than int,
                    // bool or string adds nothing.
                    if (assetData.IsSettingsEncrypted || assetData.Name.ToLower().Contains("vconnect") || assetData.Name.ToLower().Contains("spfclient"))
                    {
                        if (assetData.SubType == "int")
                        {
                            var value = Int32.Parse(assetVal);
                            psVars.Add(assetData.Name, value);
                        }
                        else if (assetData.SubType == "bool")
                        {
                            var value = bool.Parse(assetVal);
                            psVars.Add(assetData.Name, value);
                        }
                        else if (assetData.SubType == "string")
                        {
                            psVars.Add(assetData.Name, assetVal);
                        }
                    }
                    else
                    {
                        // All other assets are passed as ordinary parameters carrying their
                        // SubType as the type.
                        paramValues.Values.Add(new WAP.Common.ParamVal { Name = assetData.Name, Type = assetData.SubType, Value = assetVal });
                    }
                }
            }

            // decrypt vars and add each to new values list
            var decryptedParamValues = new ParameterValues();
            if (paramValues != null && paramValues.Values != null)
            {
                foreach (var pv in paramValues.Values)
                {
                    // SecureString parameters leave the parameter list and become PowerShell
                    // variables; every other type is copied unchanged to decryptedParamValues.
                    if (pv.Type == "SecureString")
                    {
                        if (!String.IsNullOrEmpty(pv.Value) && this.IsSecureParamsEncrypted)
                        {
                            // The value is replaced in place with the user-key unprotected text,
                            // and only when the caller said secure params are encrypted and the
                            // value is non-empty.
                            pv.Value = DataProtector.Unprotect(pv.Value, DataProtector.UserKeyDataProtectionPurpose);
                        }

                        psVars.Add(pv.Name, pv.Value);
                    }
                    else
                    {
                        decryptedParamValues.Values.Add(pv);
                    }
                }
            }

            // Setup Script text
            var psScriptsXml = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Only the asset whose name matches AssetName is loaded, and only its first
            // occurrence; an empty AssetName leaves the dictionary empty.
            foreach (var assetData in scriptAssetDatas)
            {
                if (!String.IsNullOrEmpty(this.AssetName) && this.AssetName.Equals(assetData.Name, StringComparison.OrdinalIgnoreCase) && !psScriptsXml.ContainsKey(assetData.Name))
                {
                    // Script assets use the same machine-key unprotection as variable assets when
                    // flagged encrypted.
                    var assetVal = assetData.IsSettingsEncrypted ? DataProtector.Unprotect(assetData.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : assetData.SettingsJson;
                    psScriptsXml.Add(assetData.Name, assetVal);
                }
            }
            // Setup PsCredentials
            foreach (var assetData in credentialAssetDatas)
            {
                // A credential is skipped when a variable or secure parameter already took its
                // name, or when it has no settings.
                if (!psVars.ContainsKey(assetData.Name) && !string.IsNullOrEmpty(assetData.SettingsJson))
                {
                    // Build secure password
                    var json = assetData.IsSettingsEncrypted ? DataProtector.Unprotect(assetData.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : assetData.SettingsJson;
                    var cred = Newtonsoft.Json.JsonConvert.DeserializeObject<PsCredentialSettings>(json);

                    var secString = new SecureString();
                    // An empty or missing password still yields a PSCredential, with an empty
                    // SecureString.
                    if (!string.IsNullOrEmpty(cred.Password))
                    {
                        cred.Password.ToCharArray().ToList().ForEach(secString.AppendChar);
                    }
                    var credObj = new PSCredential(cred.UserName, secString);
                    psVars.Add(assetData.Name, credObj);
                }
            }

            // A second repository context is opened only to read ScriptsFolder and is disposed
            // before the command is returned.
            using (var connection = this.RepositoryFactory.Create())
            {
                var command = new ConnectionScriptCommand(this.SubscriptionId, connectionData, decryptedParamValues, this.ScriptFileName, connection.GetAdditionalSettings().ScriptsFolder, psScriptsXml, psVars, isAsyncCallback, asyncStateJson, true);
                // Carries the skipIfFileNotExist flag through to the command.
                command.IsSkipIfFileNotExist = this.IsSkipIfFileNotExist;

                return command;
            }
        }
       
        /// <summary>
        /// Failures keep the executor's message, or "Failed: unknown cause", prefixed with the
        /// script name; IsRetryable chooses between a retryable and a completed error.
        /// </summary>
        public OperationResult GetOperationResultFromExecutionResult(IVConnectOpsProviderRepository context, ExecutionTaskResult executionResult)
        {
            if (!executionResult.IsSuccess)
            {
                var message = executionResult.Message ?? "Failed: unknown cause";
                message = $"Failed to execute script [{this.ScriptFileName}]: {message}";
                var opResult = executionResult.IsRetryable ? OperationResult.GetRetryableError(message) : OperationResult.GetCompletedWithError(message);
                opResult.HostOutput = executionResult.HostOutput;
                return opResult;
            }

            var result = executionResult.GetResult<JsonStringResult>();
            // A script that is still waiting returns a wait result with its message and details,
            // and the host output is kept.
            if (result.IsWaitingForAsyncCompletion)
            {
                var opResult = OperationResult.GetWaitForAsyc(result.Message, result.Details);
                opResult.HostOutput = executionResult.HostOutput;
                return opResult;
            }


            // On success, the script's DetailsJson becomes the result parameters handed to the
            // caller.
            var paramIn = new JsonParameters(result.DetailsJson);

            // Without an executor message, the text becomes "SUCCESS: ScriptName: " followed by
            // the script name, via OpDescription.
            var ret = OperationResult.GetSuccessWithResult(executionResult.Message ?? $"SUCCESS: {this.OpDescription}", paramIn);
            ret.HostOutput = executionResult.HostOutput;
            return ret;
        }

        /// <summary>
        /// Set by ExecuteTask; null until the first run on this instance.
        /// </summary>
        private string _generatedScript;
        public string GetGeneratedScript()
        {
            return _generatedScript;
        }
    }
}

/*
 * Runs a named PowerShell script as an operation. Execute and GetAsyncResult both call
 * ExecuteSynchronousOperation, which loads the subscription, the global assets, the settings and
 * the connection. It builds a ConnectionScriptCommand that merges portal parameters with variable
 * and credential assets, runs it through the repository factory, and maps the ExecutionTaskResult
 * to an OperationResult. The possible outcomes are failure, retryable failure, wait-for-async, or
 * success carrying JSON details. Fields carry state between steps: RunScript sets _isSkipped and
 * _processedScript, and BuildOperationResult reads _isSkipped. When TenantType is given, failures
 * also mark a VM config failed through RestoreVMOperation.MarkVmConfigFailed.
 */
using SelbeLix;
using SelbeLix.Operations.Common;
using Newtonsoft.Json;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using SelbeLix.WAP.VConnect.Common.Operations;
using SimpleService.DataContracts.Notification;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SimpleClient;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Extensions;
using PsHost = SelbeLix.WAP.Common.PowerShell.PsHost;

/// <summary>
/// Loads a script as an operation
/// </summary>
internal sealed class ScriptOperation : VConnectOperation
{
    #region Private attributes

    /// <summary>
    /// Used to load the subscription and the VM config and passed into the script command; only
    /// assigned through SetSubscriptionId.
    /// </summary>
    private string _subscriptionId;
    private int _connectionId;
    private ConnectionTypeEnum _connectionType;
    private ParamValues _paramVals;
    private string _scriptName;

    /// <summary>
    /// The readonly flags are read only in the first constructor; the script-name constructor
    /// leaves them false.
    /// </summary>
    private readonly bool _isSkipIfFileNotExist;
    readonly bool _isRunInLocalScope;
    private string _processedScript;
    /// <summary>
    /// Set by RunScript when a missing script file is skipped. BuildOperationResult checks it
    /// before anything else, so a skip is reported as success.
    /// </summary>
    private bool _isSkipped;
    /// <summary>
    /// Kept as raw text. Any non-empty value turns on failure marking, and its integer form (0 if
    /// unparsable) is passed as the id argument of GetVMConfig.
    /// </summary>
    private string _tenantType;

    #endregion Private attributes

    /// <summary>
    /// Passed to ExecuteScriptOperation as the run time limit. It is static, so a change here
    /// applies to every instance.
    /// </summary>
    protected static TimeSpan ScriptTimeout = TimeSpan.FromMinutes(10);

    #region Constructors

    /// <summary>
    /// Custom constructor
    /// </summary>
    /// <param name="jp"></param>
    public ScriptOperation(IVConnectOpsProviderRepositoryFactory repositoryFactory, JsonParameters jp)
        : base(repositoryFactory, jp)
    {
        // Missing or unparsable values for both flags fall back to false.
        string strIsSkipIfFileNotExist = jp.FirstOrDefault(c => c.Key.Equals("IsSkipIfFileNotExist", StringComparison.InvariantCultureIgnoreCase)).Value;
        _isSkipIfFileNotExist = strIsSkipIfFileNotExist.TryParseBool(false);

        string strIsRunInLocalScope = jp.FirstOrDefault(c => c.Key.Equals("IsRunInLocalScope", StringComparison.InvariantCultureIgnoreCase)).Value;
        _isRunInLocalScope = strIsRunInLocalScope.TryParseBool(false);
        _tenantType = jp.FirstOrDefault(c => c.Key.Equals("TenantType", StringComparison.InvariantCultureIgnoreCase)).Value;
    }
    /// <summary>
    /// The factory is cast to the ops-provider interface, so a factory that does not implement it
    /// throws InvalidCastException here.
    /// </summary>
    public ScriptOperation(string script, IVConnectRepositoryFactory repositoryFactory, JsonParameters jp)
        : base((IVConnectOpsProviderRepositoryFactory)repositoryFactory, jp)
    {
        this.SetScriptName(script);
    }

    #endregion Constructors

    #region Public methods

    public string BuildOperationDescription()
    {
        // For a script named "Deploy" this gives "VMWareExecutePowership-Deploy", which the
        // default success message embeds.
        return "VMWareExecutePowership-" + this.GetScriptName();
    }

    #region getters and setters

    public string GetSubscriptionId()
    {
        return this._subscriptionId;
    }

    public void SetSubscriptionId(string val)
    {
        this._subscriptionId = val;
    }

    public int GetConnectionId()
    {
        return this._connectionId;
    }

    public void SetConnectionId(int val)
    {
        this._connectionId = val;
    }

    public ConnectionTypeEnum GetConnectionType()
    {
        return this._connectionType;
    }

    public void SetConnectionType(ConnectionTypeEnum val)
    {
        this._connectionType = val;
    }

    public ParamValues GetInputParams()
    {
        return this._paramVals;
    }

    public void SetInputParams(ParamValues val)
    {
        this._paramVals = val;
    }

    public string GetScriptName()
    {
        return this._scriptName;
    }

    public void SetScriptName(string val)
    {
        this._scriptName = val;
    }
    #endregion

    /// <summary>
    /// Primary (Synchronous) ops execution.  Also used for polling ops (which execute periodically)
    /// </summary>
    /// <returns></returns>
    public override OperationResult Execute()
    {
        return ExecuteSynchronousOperation();
    }

    /// <summary>
    /// Callback to check status of completion of op (result of polling).
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    public override OperationResult GetAsyncResult(string token)
    {
        // Polling reruns the whole script in poller mode, handing the token to the command as its
        // auth token.
        return ExecuteSynchronousOperation(true, token);
    }

    #endregion Public methods

    #region Private methods

    /// <summary>
    /// Main worker body of an ops.  Will internally make a call to PowerShell which will run the given script
    /// </summary>
    /// <param name="isPoller"></param>
    /// <param name="authToken"></param>
    /// <returns></returns>
    private OperationResult ExecuteSynchronousOperation(bool isPoller = false, string authToken = null)
    {
        // The repository stays open until the result has been built or the failure recorded, and
        // is disposed afterwards.
        using (var repository = RepositoryFactory.Create())
        {
            try
            {
                var executionResult = GetWrappedExecutionResult(repository, isPoller, authToken);
                return BuildOperationResult(repository, executionResult);
            }
            catch (Exception ex)
            {
                string errorMessage = "Error:" + ex.Message;
                // Without TenantType the failure is only returned and no VM config is touched.
                if (!string.IsNullOrEmpty(_tenantType))
                {
                    var vmConfig = repository.GetVMConfig(this._subscriptionId, _tenantType.TryParseInt(0));

                    RestoreVMOperation.MarkVmConfigFailed(repository, vmConfig, errorMessage);
                }
                return OperationResult.GetCompletedWithError(errorMessage, errorDetails: ex.ToString());
            }
        }
    }

    /// <summary>
    /// All inputs are read from the repository before the script runs; RunScript itself does no
    /// repository reads.
    /// </summary>
    private ExecutionTaskResult GetWrappedExecutionResult(IVConnectOpsProviderRepository repository, bool isPoller, string authToken)
    {
        ISubscriptionData subscription = repository.GetSubscriptionData(this._subscriptionId);
        IEnumerable<IAutomationAssetData> variableAssets = repository.GetAssets(AssetType.Variable, AssetScopeType.Global);
        IEnumerable<IAutomationAssetData> commonCredentialAssets = repository.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Global);
        IEnumerable<IAutomationAssetData> moduleAssets = repository.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Global);

        var additionalSettings = repository.GetAdditionalSettings();
        var connection = repository.GetPlatformConnection(GetConnectionId());
        return RunScript(additionalSettings, isPoller, authToken,
                            subscription, variableAssets, commonCredentialAssets, moduleAssets, connection);
    }

    public ExecutionTaskResult RunScript(IAdditionalConfigSettings additionalSettings,
        bool isPoller, string authToken, ISubscriptionData subscription, IEnumerable<IAutomationAssetData> variableAssets,
        IEnumerable<IAutomationAssetData> commonCredentialAssets, IEnumerable<IAutomationAssetData> moduleAssets,
        IConnectionData connection)
    {
        PsHost.LoggingPsHostUserInterface hostUi = null;

        ConnectionScriptCommand scriptCommad = BuildScriptCommand(isPoller, authToken, subscription,
                                                connection, variableAssets, commonCredentialAssets, moduleAssets);

        //script file not exist, just skip
        if (!scriptCommad.IsScriptFileExist && _isSkipIfFileNotExist)
        {
            _isSkipped = true;
            return ExecutionTaskResult.GetSuccess("The script file not exist.");
        }

        // The processed script text is kept for GetProcessedScript2 before execution starts.
        _processedScript = scriptCommad.GetProcessedScript();
        //create output collection
        hostUi = null;
        PsHost.PsHostContext defaultHostContext = null;

        // Only local-scope runs get a custom host context with a logging UI. Otherwise a null
        // context is passed and ExecuteScriptOperation handles hosting.
        if (_isRunInLocalScope)
        {
            defaultHostContext = new PsHost.PsHostContext { IsRunInLocalScope = true, IsCloseRunspaceAfterCompletion = true };
            hostUi = new PsHost.LoggingPsHostUserInterface(new PsHost.SimpleRawUserInterface());
            defaultHostContext.DefaultPsHost = new PsHost.ServicePsHost(new PsHost.PsHosterAppBase(), hostUi);

            if (defaultHostContext.PsDataStreams == null) defaultHostContext.PsDataStreams = new List<System.Management.Automation.PSDataStreams>();

            // Each new error record is written to the trace as an error.
            defaultHostContext.OnErrorDataAddedEvent += (ds, e) =>
            {
                foreach (System.Management.Automation.ErrorRecord item in e.NewRecords)
                    System.Diagnostics.Trace.TraceError(item.ToString());
            };

            defaultHostContext.OutputCollection = new System.Management.Automation.PSDataCollection<System.Management.Automation.PSObject>();

            // Each DataAdded event traces only the last object in the collection; after a third
            // object is written, the handler traces that third object.
            defaultHostContext.OutputCollection.DataAdded += (pse, ae) =>
            {
                System.Management.Automation.PSDataCollection<System.Management.Automation.PSObject> pscollection
                    = pse as System.Management.Automation.PSDataCollection<System.Management.Automation.PSObject>;

                if ((pscollection != null) && (pscollection.Count > 0))
                {
                    var resultData = pscollection.LastOrDefault();

                    string resultStr = resultData.ToString();

                    System.Diagnostics.Trace.TraceInformation(resultStr);
                }

            };
        }

        // ExecuteScriptOperation is reached through a cast of RepositoryFactory to
        // IVConnectRepositoryFactory and runs under ScriptTimeout.
        var result = ((IVConnectRepositoryFactory)RepositoryFactory).ExecuteScriptOperation<JsonStringResult>(scriptCommad,
            additionalSettings, ScriptTimeout, defaultHostContext, true);

        // Host output exists only when the logging UI was created. The records are sorted by
        // Timestamp so they read in the order they were written.
        if (_isRunInLocalScope && hostUi != null)
        {
            result.HostOutput = hostUi.Output;
            result.HostOutputRecords = hostUi.Records.OrderBy(r => r.Timestamp).ToList();

            // The host output is also copied into the payload when that payload is a ScriptResult.
            var scriptResult = result.Result as ScriptResult;
            if (scriptResult != null)
                scriptResult.HostOutput = result.HostOutput;
        }
        return result;
    }
    #region BuildScriptCommand

    public ConnectionScriptCommand BuildScriptCommand(bool isPoller, string authToken,
                                                    ISubscriptionData subscription,
                                                    IConnectionData connection,
                                                    IEnumerable<IAutomationAssetData> variableAssets,
                                                    IEnumerable<IAutomationAssetData> commonCredentialAssets,
                                                    IEnumerable<IAutomationAssetData> moduleAssets)
    {
        // This collection is extended below: plain variable assets are appended to it as script
        // parameters.
        ParameterValues paramValues = this.GetInputParamValues();

        //Create common variable list (name + value)
        Dictionary<string, object> variableAssetList =
            new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
        // A portal parameter wins only on an exact, case-sensitive name match. A parameter "Host"
        // does not shadow an asset "host", although the dictionary below ignores case.
        foreach (var item in variableAssets)
        {
            //Note the Param value passed from portal WINS; we will not override it with assets
            if (!paramValues.Values.Exists(c => c.Name == item.Name))
            {
                // Encrypted settings are decrypted with the machine-key purpose before use.
                string settingsJson = !item.IsSettingsEncrypted ? item.SettingsJson :
                                        DataProtector.Unprotect(item.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose);
                // Sensitive assets (encrypted, or named with "password"/"passwd" in any case) go
                // into the variable dictionary, typed by SubType. A sensitive asset with another
                // SubType is dropped. Bad Int32 or Boolean text throws, which
                // ExecuteSynchronousOperation turns into an error result.
                if (item.IsSettingsEncrypted || item.Name.ToLower().Contains("password") || item.Name.ToLower().Contains("passwd"))
                {
                    if (item.SubType == "Int32")
                    {
                        int intValue = Int32.Parse(settingsJson);
                        variableAssetList.Add(item.Name, intValue);
                    }
                    else if (item.SubType == "Boolean")
                    {
                        bool blnValue = Boolean.Parse(settingsJson);
                        variableAssetList.Add(item.Name, blnValue);
                    }
                    else if (item.SubType == "SecureString")
                    {
                        // A SecureString asset is stored as its decrypted string, not as a
                        // SecureString.
                        variableAssetList.Add(item.Name, settingsJson);
                    }
                }
                else
                {
                    // Non-sensitive assets become ordinary script parameters, carrying the asset
                    // SubType as their type.
                    paramValues.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = item.Name, Type = item.SubType, Value = settingsJson });
                }
            }
        }

        // Parameters typed "Configuration" move into the variable dictionary. Add throws if such a
        // name already holds a sensitive asset, ignoring case.
        ParameterValues finalParamValues = new ParameterValues();
        foreach (var pv in paramValues.Values)
        {
            if (pv.Type == "Configuration")
            {
                variableAssetList.Add(pv.Name, pv.Value);
            }
            else
            {
                finalParamValues.Values.Add(pv);
            }
        }

        //common credential list
        Dictionary<string, string> commonCredentialAssetList = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        // When a name repeats, ignoring case, only its first credential asset is kept.
        foreach (var item in commonCredentialAssets)
        {
            if (!commonCredentialAssetList.ContainsKey(item.Name))
            {
                string settingsJson = !item.IsSettingsEncrypted ? item.SettingsJson :
                                        DataProtector.Unprotect(item.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose);
                commonCredentialAssetList.Add(item.Name, settingsJson);
            }
        }
        //named credential list; from params or assets but params has higher priority
        foreach (var item in moduleAssets)
        {
            //Note the Param value passed from portal WINS; we will not override it with assets
            if (!variableAssetList.ContainsKey(item.Name) && !string.IsNullOrEmpty(item.SettingsJson))
            {

                // Settings are decrypted when flagged, then deserialized into a user name and
                // password. The password is copied character by character into a SecureString, so
                // an empty password gives an empty SecureString.
                var credentialAsset = JsonConvert.DeserializeObject<PsCredentialSettings>(item.IsSettingsEncrypted ?
                                        DataProtector.Unprotect(item.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : item.SettingsJson);

                var stringPassword = new SecureString();
                if (!string.IsNullOrEmpty(credentialAsset.Password))
                {
                    credentialAsset.Password.ToCharArray().ToList().ForEach(stringPassword.AppendChar);
                }

                PSCredential credential = new PSCredential(credentialAsset.UserName, stringPassword);

                // The ContainsKey check above keeps this Add from meeting a duplicate name.
                variableAssetList.Add(item.Name, credential);
            }
        }

        // A second repository is opened only to read ScriptsFolder. IsAutoGenerateParamVariables
        // is always enabled on the command.
        using (var repository = RepositoryFactory.Create())
            return new ConnectionScriptCommand(this._subscriptionId, connection, finalParamValues,
                this.GetScriptName(), repository.GetAdditionalSettings().ScriptsFolder,
                commonCredentialAssetList, variableAssetList, isPoller, authToken, true)
            { IsSkipIfFileNotExist = _isSkipIfFileNotExist, IsAutoGenerateParamVariables = true };
    }

    #endregion BuildScriptCommand

    #region BuildOperationResult

    public OperationResult BuildOperationResult(IVConnectOpsProviderRepository repository,
        ExecutionTaskResult result)
    {
        // A skip short-circuits the result mapping, whatever the execution result holds.
        if (_isSkipped) return OperationResult.GetSuccess("The script file not exist.");

        if (!result.IsSuccess)
        {
            // With script "Deploy" and no message this gives "Error executing script (Deploy):
            // Unknown error".
            string errMessage = result.Message ?? "Unknown error";
            errMessage = string.Format("Error executing script ({0}): {1}", this.GetScriptName(), errMessage);
            // IsRetryable decides between a retryable error and a final CompletedWithError result.
            OperationResult opsRes = result.IsRetryable ? OperationResult.GetRetryableError(errMessage) :
                                     OperationResult.GetCompletedWithError(errMessage);

            opsRes.HostOutput = result.HostOutput;

            if (!string.IsNullOrEmpty(_tenantType))
            {
                var vmConfig = repository.GetVMConfig(this._subscriptionId, _tenantType.TryParseInt(0));

                RestoreVMOperation.MarkVmConfigFailed(repository, vmConfig, errMessage);
            }
            return opsRes;
        }
        var jsonResult = result.GetResult<JsonStringResult>();

        // A script that reports it is still running yields a wait result; completion is then
        // checked through GetAsyncResult.
        if (jsonResult.IsWaitingForAsyncCompletion)
        {
            var waitForAsyncResult = OperationResult.GetWaitForAsyc
                                        (jsonResult.Message, jsonResult.Details);
            waitForAsyncResult.HostOutput = result.HostOutput;

            return waitForAsyncResult;
        }

        //Success
        var operationResult = new JsonParameters(jsonResult.DetailsJson);
        // DetailsJson becomes the result parameters. When the script sends no message, the default
        // reads "Script : VMWareExecutePowership-Deploy completed successfully."
        var retOps = OperationResult.GetSuccessWithResult(result.Message ??
                                    String.Format("Script : {0} completed successfully.", BuildOperationDescription()), operationResult);
        retOps.HostOutput = result.HostOutput;
        return retOps;
    }
    #endregion BuildOperationResult

    /// <summary>
    /// Returns the text captured in RunScript, or null if RunScript has not reached that point, as
    /// when the missing file was skipped.
    /// </summary>
    public string GetProcessedScript2()
    {
        return _processedScript;
    }

    #endregion Private methods
}

/*
 * Runs a PowerShell script against one VM and turns the outcome into an OperationResult. Execute
 * and GetAsyncResult both enter ExecuteOperation, which loads the VM config, marks it Running and
 * gathers provider-scope variable, script and credential assets. GetVmScriptCommand then sorts
 * those assets and the template or input parameters into the command's inputs. ExecuteTask runs
 * the command and records the processed script in _generatedScript, which GetGeneratedScript
 * returns. SubscriptionId and VMConfigDataId select the VM config, so they must be set before
 * Execute or GetAsyncResult is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class VMScriptOp : SelbeLix.WAP.VConnect.VMWare.Operations.AbstractVCenterOperation
    {
        private int _vmConfigDataId;
        private string _subscriptionId;
        private ParamValues _templateParams;
        private string _scriptFileName;
        private readonly bool _skipIfFileNotExist;
        private readonly bool _testMode;
        private string _generatedScript;

        /// <param name="repository"></param>
        /// <param name="inputParameters"></param>
        public VMScriptOp(SelbeLix.WAP.VConnect.Public.Contracts.IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) :
            base(repository, inputParameters)
        {
            // Keys are matched ignoring case, so "scriptfilename" or "SCRIPTFILENAME" is read as
            // the script file name.
            ScriptFileName = inputParameters.FirstOrDefault(x => "ScriptFileName".Equals(x.Key, StringComparison.OrdinalIgnoreCase)).Value;
            string skipIfFileNotExist = inputParameters.FirstOrDefault(x => "SkipIfFileNotExist".Equals(x.Key, StringComparison.OrdinalIgnoreCase)).Value;
            _skipIfFileNotExist = skipIfFileNotExist.TryParseBool();
            string testMode = inputParameters.FirstOrDefault(x => "TestMode".Equals(x.Key, StringComparison.OrdinalIgnoreCase)).Value;

            // In test mode, ExecuteTask attaches a logging PowerShell host and copies its captured
            // output onto the result.
            this._testMode = testMode.TryParseBool();
        }

        /// <summary>
        /// This overload sets only the script file name, so _skipIfFileNotExist and _testMode keep
        /// their default false.
        /// </summary>
        public VMScriptOp(string scriptFileName, SelbeLix.WAP.VConnect.DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) :
            base(repository, inputParameters)
        {
            ScriptFileName = scriptFileName;
        }

        public override string OpDescription => "Executing VM Script " + ScriptFileName;

        public int VMConfigDataId
        {
            get { return _vmConfigDataId; }
            set { _vmConfigDataId = value; }
        }

        public string SubscriptionId
        {
            get { return _subscriptionId; }
            set { _subscriptionId = value; }
        }

        public ParamValues TemplateParams
        {
            get { return _templateParams; }
            set { _templateParams = value; }
        }

        /// <summary>
        /// e.g. SomeScriptFile.ps1
        /// </summary>
        protected string ScriptFileName
        {
            get { return _scriptFileName; }
            set { _scriptFileName = value; }
        }

        public override OperationResult Execute()
        {
            return ExecuteOperation(false, null);
        }

        /// <summary>
        /// Re-enters the same path as Execute, flagged as an async callback, with the stored state
        /// passed through to the script command.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            return this.ExecuteOperation(true, asyncState);
        }

        /// <summary>
        /// Any exception is turned into an error result rather than thrown. If loading the VM
        /// config itself failed, v is still null and OnError receives null. Once the config is
        /// loaded, a VM whose desired state is Deleted is routed to OnDeleteError instead.
        /// </summary>
        private OperationResult ExecuteOperation(bool isAsyncCallback, string asyncState)
        {
            using (var context = this.RepositoryFactory.Create())
            {
                IVMConfigData v = null;
                try
                {
                    v = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);
                    return
                        this.GetOperationResultFromExecutionResult(context, v,
                            ExecuteTask(context, v, isAsyncCallback, asyncState));
                }
                catch (Exception ex)
                {
                    var errorMessage = "Error: " + ex.Message;
                    if (v != null && v.DesiredState == ResourceConfigState.Deleted)
                    {
                        return
                            FinishCreateVMOp.OnDeleteError(OpDescription, context, v,
                                errorMessage, ex.ToString());
                    }
                    return FinishCreateVMOp.OnError(OpDescription, context, v, errorMessage,
                        ex.ToString());
                }
            }
        }

        private ExecutionTaskResult ExecuteTask(IVConnectOpsProviderRepository context, IVMConfigData v, bool isAsyncCallback, string asyncState)
        {
            // The status is only written and saved when it changes, so an async callback on a VM
            // that is already Running does no extra save.
            if (v.OperationStatus != ResourceConfigOperationStatus.Running)
            {
                v.UpdateStatus(context, "Executing VM Script " + ScriptFileName,
                    ResourceConfigOperationStatus.Running);
                context.SaveChanges();
            }

            var sub = context.GetSubscriptionData(v.SubscriptionId);
            var variableAssetDatas = context.GetAssets(AssetType.Variable, AssetScopeType.Provider);
            var scriptAssetDatas = context.GetAssets(AssetType.PowerShellScript, AssetScopeType.Provider);
            var credentialAssetDatas = context.GetAssets(AssetType.PowerShellCredential, AssetScopeType.Provider);

            var additionalConfigSettings = context.GetAdditionalSettings();

            return ExecuteTask(additionalConfigSettings, v, isAsyncCallback, asyncState, sub, variableAssetDatas, scriptAssetDatas, credentialAssetDatas);
        }

        /// <summary>
        /// The loaded data is passed in, so the command can be built and run apart from the
        /// repository lookups in the private overload.
        /// </summary>
        public ExecutionTaskResult ExecuteTask(IAdditionalConfigSettings additionalConfigSettings, IVMConfigData v, bool isAsyncCallback, string asyncStateJson, 
            ISubscriptionData sub, IEnumerable<IAutomationAssetData> variableAssetDatas, IEnumerable<IAutomationAssetData> scriptAssetDatas, IEnumerable<IAutomationAssetData> credentialAssetDatas)
        { 
            var script = GetVmScriptCommand(v, isAsyncCallback, asyncStateJson, sub, variableAssetDatas, scriptAssetDatas, credentialAssetDatas);
            // Stored so GetGeneratedScript can return the script as it was last prepared.
            this._generatedScript = script.GetProcessedScript();

            LoggingPsHostUserInterface ui = null;
            PsHostContext psHostContext = null;
            // Outside test mode psHostContext stays null, and ExecuteScriptOperation gets no
            // custom host.
            if (_testMode)
            {
                psHostContext = new PsHostContext
                {
                    IsRunInLocalScope = true,
                    IsCloseRunspaceAfterCompletion = true,
                };

                ui = new LoggingPsHostUserInterface(new SelbeLix.WAP.Common.PowerShell.PsHost.SimpleRawUserInterface());
                psHostContext.DefaultPsHost = new ServicePsHost(new PsHosterAppBase(), ui);

                #region Setup HostOutput stream for logging
                if (psHostContext.PsDataStreams == null)
                {
                    psHostContext.PsDataStreams = new List<PSDataStreams>();
                }

                psHostContext.OnErrorDataAddedEvent += ui.AddErrorRecords;
                psHostContext.OutputCollection = new PSDataCollection<PSObject>();
                // Each object added to the output collection is read back by its index and handed
                // to the logging UI. This is how pipeline output ends up in ui.Output.
                psHostContext.OutputCollection.DataAdded += (sender, e) => ui.ReadHostOutput(((PSDataCollection<PSObject>)sender)[e.Index]);
                #endregion
            }

            var scriptExecutionResult = OperationsExtensions.ExecuteScriptOperation<JsonStringResult>((SelbeLix.WAP.VConnect.DataContracts.IRepository.IVConnectRepositoryFactory)RepositoryFactory, script, additionalConfigSettings, scriptTimeout, psHostContext);

            if (_testMode && ui != null)
            {
                scriptExecutionResult.HostOutput = ui.Output;
                // Records are sorted by timestamp because error records and output arrive through
                // separate event handlers.
                scriptExecutionResult.HostOutputRecords = ui.Records.OrderBy(r => r.Timestamp).ToList();
                var scriptResult = scriptExecutionResult.Result as ScriptResult;
                if (scriptResult != null)
                {
                    // The host output is copied onto the inner ScriptResult too, but only when the
                    // result has that type.
                    scriptResult.HostOutput = scriptExecutionResult.HostOutput;
                }
            }
            return scriptExecutionResult;
        }

        /// <summary>
        /// Sorts parameters into three groups. taskData holds plain named values. scriptParameters
        /// holds script-asset text by name. inputParameters holds typed objects, such as numbers,
        /// booleans, secret strings and PSCredential instances.
        /// </summary>
        public VMScriptCommand GetVmScriptCommand(IVMConfigData v, bool isAsyncCallback, string asyncStateJson, 
            ISubscriptionData sub, IEnumerable<IAutomationAssetData> variableAssetDatas, IEnumerable<IAutomationAssetData> scriptAssetDatas, IEnumerable<IAutomationAssetData> credentialAssetDatas)
        {
            ParameterValues paramValues;
            // A VM built from a template gets the template's parameter values plus an extra
            // "Template Name" entry. Otherwise the operation's own input parameters are used.
            if (v.VMTemplateId != null)
            {
                paramValues = this.GetParamValues(v);

                var templateDef = RepositoryFactory.Create().GetVMTemplateDef(v.VMTemplateId.Value);
                paramValues.Values.Add(new WAP.Common.ParamVal
                {
                    Name = "Template Name",
                    Type = "String",
                    Value = templateDef.Name
                });
            }
            else
            {
                paramValues = this.GetInputParamValues();
            }

            #region InputParameters from Schedule

            // Names are compared ignoring case, and Dictionary.Add throws if a name is already
            // present. A CredentialParameter entry with the same name as a secret variable added
            // here would therefore fail the operation.
            var inputParameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var item in variableAssetDatas)
            {
                // A variable asset is skipped when a parameter already has its exact name. Here
                // the check is case-sensitive, unlike the dictionaries.
                if (paramValues.Values.Exists(x => x.Name == item.Name)) continue;
                var settingsJson = item.IsSettingsEncrypted ? DataProtector.Unprotect(item.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : item.SettingsJson;
                // A variable is treated as secret if it is encrypted or its lower-cased name
                // contains "password" or "pwd". For example, "AdminPwd" becomes a typed input
                // parameter and never appears in taskData.
                if (item.IsSettingsEncrypted || item.Name.ToLower().Contains("password") || item.Name.ToLower().Contains("pwd"))
                {
                    // Secret values are converted by subtype. A number subtype goes through
                    // int.Parse, so "42" becomes 42 and non-numeric text throws. A subtype other
                    // than number, boolean or "String" adds nothing.
                    if (item.SubType == VariableAssetSubTypes.NumberVariable)
                        inputParameters.Add(item.Name, int.Parse(settingsJson));
                    else if (item.SubType == VariableAssetSubTypes.BooleanVariable)
                        inputParameters.Add(item.Name, bool.Parse(settingsJson));
                    else if (item.SubType == "String")
                        inputParameters.Add(item.Name, settingsJson);

                }
                else
                {
                    // Variables that are not secret join the plain parameter list under their
                    // asset subtype as the type.
                    paramValues.Values.Add(new WAP.Common.ParamVal
                    {
                        Name = item.Name,
                        Type = item.SubType,
                        Value = settingsJson
                    });
                }
            }
            #endregion

            #region ScriptParameters and CredentialParameters from Schedule

            var taskData = new ParameterValues();
            foreach (var item in paramValues.Values)
            {
                // Credential-typed parameters leave the plain list and go to the typed input
                // dictionary. Everything else goes to taskData.
                if (item.Type == "CredentialParameter")
                {
                    inputParameters.Add(item.Name, item.Value);
                }
                else
                    taskData.Values.Add(item);
            }
            #endregion

            #region scriptParameters from provider/credential/script assets and pass to preconfigured scripts
            var scriptParameters = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var item in scriptAssetDatas)
            {
                // If two script assets share a name, ignoring case, only the first one is kept.
                if (scriptParameters.ContainsKey(item.Name)) continue;

                var settingsJson = item.IsSettingsEncrypted ? DataProtector.Unprotect(item.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : item.SettingsJson;
                scriptParameters.Add(item.Name, settingsJson);
            }

            foreach (var item in credentialAssetDatas)
            {
                // A credential asset is skipped if its name is already taken by a secret variable
                // or a credential parameter. Assets with empty settings add nothing.
                if (inputParameters.ContainsKey(item.Name)) continue;
                if (!string.IsNullOrEmpty(item.SettingsJson))
                {
                    var settingsJson = item.IsSettingsEncrypted ? DataProtector.Unprotect(item.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : item.SettingsJson;
                    var credSettings = JsonConvert.DeserializeObject<PsCredentialSettings>(settingsJson);

                    var securePassword = new System.Security.SecureString();
                    // The password is copied character by character into a SecureString. An empty
                    // or null password gives an empty SecureString, not a null one.
                    if (!string.IsNullOrEmpty(credSettings.Password))
                        credSettings.Password.ToCharArray().ToList().ForEach(securePassword.AppendChar);

                    var psCred = new System.Management.Automation.PSCredential(credSettings.UserName, securePassword);
                    inputParameters.Add(item.Name, psCred);
                }
            }
            #endregion

            var vCenterConnInfo = VSphereConnInfo.CreateFrom(this.VSphereConnectionData);

            var vmLocation = new VMwareVMLocation(v, sub);
            var unprotectedUniqueId = string.Empty;
            // The VM id passed on is the third colon-separated part of UniqueId, so "a:b:c" yields
            // "c". An empty or null UniqueId passes null.
            if (string.IsNullOrEmpty(v.UniqueId))
            {
                unprotectedUniqueId = null;
            }
            else
            {
                var protectedUniqueIdParts = v.UniqueId.Split(':');
                unprotectedUniqueId = protectedUniqueIdParts[2];
            }

            // Get additional setting for scripts folder
            using (var session = RepositoryFactory.Create())
            {
                return new VMScriptCommand(vCenterConnInfo, vmLocation,
                    v.SubscriptionId, v.VMName,
                    taskData, ScriptFileName,
                    session.GetAdditionalSettings().ScriptsFolder, scriptParameters,
                    inputParameters,
                    isAsyncCallback, asyncStateJson,
                    vmId: unprotectedUniqueId)
                { IsSkipIfFileNotExist = this._skipIfFileNotExist };
            }

        }

        /// <summary>
        /// A failed result becomes an error result. A result still waiting for async completion
        /// becomes a wait result. Anything else becomes success. The host output is copied onto the
        /// returned result in each case.
        /// </summary>
        public OperationResult GetOperationResultFromExecutionResult(IVConnectOpsProviderRepository context, IVMConfigData v, ExecutionTaskResult executionResult)
        {
            if (!executionResult.IsSuccess)
            {
                // A null failure message falls back to a generic one. Either way it is wrapped
                // with the script file name, so the message reads "Script Operation for
                // ScriptFileName: 'x.ps1' Failed. Error '…'".
                var message = executionResult.Message ?? "Script Operation Failed.";
                message = string.Format("Script Operation for ScriptFileName: '{0}' Failed. Error '{1}'", this.ScriptFileName, message);
                // A dropped PowerShell connection is detected by matching text in the exception
                // string and is marked retryable. Other failures keep whatever retry flag the
                // execution result already had.
                if (executionResult.Exception.Contains("connection was closed. This could be due to a change in the server or network"))
                {
                    executionResult.IsRetryable = true;
                }
                
                OperationResult result;
                // As in ExecuteOperation, the desired state decides whether the delete or the
                // create error path records the failure.
                if (v.DesiredState == ResourceConfigState.Deleted)
                {
                    result = FinishCreateVMOp.OnDeleteError(OpDescription, context, v, message, executionResult.Exception, executionResult.IsRetryable);
                }
                else
                {
                    result = FinishCreateVMOp.OnError(OpDescription, context, v, message, executionResult.Exception, executionResult.IsRetryable);
                }
                result.HostOutput = executionResult.HostOutput;

                return result;
            }

            var jsonResult = executionResult.GetResult<JsonStringResult>();
            if (jsonResult.IsWaitingForAsyncCompletion)
            {
                // The script's message and details are carried into the wait result, and
                // GetAsyncResult later returns them as asyncState.
                var result = OperationResult.GetWaitForAsyc(jsonResult.Message, jsonResult.Details, 1);
                result.HostOutput = executionResult.HostOutput;
                return result;
            }

            // The script's JSON details become the result payload, and the success message joins
            // the operation description with the execution message.
            var detailsObject = new JsonParameters(jsonResult.Details);

            var successResult = OperationResult.GetSuccessWithResult(string.Format("{0}, {1}", OpDescription, executionResult.Message), detailsObject);
            successResult.HostOutput = executionResult.HostOutput;
            return successResult;
        }

        public string GetGeneratedScript()
        {
            return _generatedScript;
        }
    }
}

/*
 * Runs a PowerShell script taken from the operation's input parameters and turns the outcome into
 * an OperationResult. Both Execute and GetAsyncResult go through InternalExecute to ExecuteTask,
 * which builds a SimpleScriptCommand in GetScriptCommand and hands it to ScriptExecutionHelper
 * with a shared timeout. GetScriptCommand merges the input parameters with optional variable,
 * script and credential asset lists. Each asset is routed either to plain script parameters or to
 * variables. GetOperationResultFromExecutionResult then maps the execution result to an error, a
 * wait-for-async or a success result. When the showOutput parameter is set, host output is
 * captured and attached to every result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using Newtonsoft.Json;
using SelbeLix.WAP.Common;
using ParameterValues = SelbeLix.WAP.Common.ParameterValues;
using PSCredential = System.Management.Automation.PSCredential;
using PSObject = System.Management.Automation.PSObject;
using SecureString = System.Security.SecureString;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class SimpleScriptOp : AbstractOperation
    {
        public SimpleScriptOp(JsonParameters inputParameters)
            : base(inputParameters)
        {
            // let's extract the script and cache it here.
            ScriptText = inputParameters.FirstOrDefault(kvp => kvp.Key.Equals("S", StringComparison.OrdinalIgnoreCase)).Value;

            var showOutputCsv = inputParameters.FirstOrDefault(kvp => kvp.Key.Equals("showOutput", StringComparison.OrdinalIgnoreCase)).Value;
            isShowOutput = showOutputCsv.TryParseBool();
        }

        /// <summary>
        /// Static, so every instance shares the same ten-minute limit that is passed to
        /// ScriptExecutionHelper.
        /// </summary>
        protected static TimeSpan scriptTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// The op should hold onto the template params so that we can pass the values to the actual script during execute
        /// </summary>
        public ParamValues TemplateParams { get; set; }
        protected string ScriptText { get; set; }
        public string OpDescription { get { return "Run PowerShell script"; } }

        /// <summary>
        /// Runs the script for the first time. No asset lists are passed here, so the command
        /// carries only the input parameters.
        /// </summary>
        public override OperationResult Execute()
        {
            var opResult = InternalExecute();
            return opResult;
        }

        /// <summary>
        /// Called when the result of an asynchronous run is requested.
        /// </summary>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            // Uses the same path as Execute but flags the run as an async callback and forwards
            // the stored state, which ends up inside the SimpleScriptCommand.
            var opResult = InternalExecute(isAsyncCallback: true, asyncState: asyncState);
            return opResult;
        }

        private OperationResult InternalExecute(bool isAsyncCallback = false, string asyncState = null)
        {
            // Any exception thrown while building or running the command becomes a
            // completed-with-error result rather than propagating. This includes a failed
            // Int32.Parse or Boolean.Parse and a duplicate dictionary key.
            try
            {
                var executionResult = ExecuteTaskOrDirectly(isAsyncCallback, asyncState);
                return GetOperationResultFromExecutionResult(executionResult);
            }
            catch (Exception ex)
            {
                return OperationResult.GetCompletedWithError("Error executing script: " + ex.Message, ex.ToString());
            }
        }

        private ExecutionTaskResult ExecuteTaskOrDirectly(bool isAsyncCallback = false, string asyncState = null)
        {
            var taskResult = ExecuteTask(isAsyncCallback, asyncState);
            return taskResult;
        }

        public ExecutionTaskResult ExecuteTask(
            bool isAsyncCallback,
            string asyncStateJson,
            IEnumerable<IAutomationAssetData> variableAssetDatas = null,
            IEnumerable<IAutomationAssetData> scriptAssetDatas = null,
            IEnumerable<IAutomationAssetData> credentialAssetDatas = null
            )
        {
            var scriptCommand = GetScriptCommand(isAsyncCallback, asyncStateJson, variableAssetDatas, scriptAssetDatas, credentialAssetDatas);
            // Cached before the script runs, so GetGeneratedScript returns null until ExecuteTask
            // has been called at least once.
            processedScript = scriptCommand.GetProcessedScript();

            LoggingPsHostUserInterface loggingPsHostUserInterface = null;
            PsHostContext psContext = null;
            // Without showOutput, psContext stays null and nothing from the host is captured.
            if (isShowOutput)
            {
                psContext = new PsHostContext
                {
                    IsRunInLocalScope = true,
                    IsCloseRunspaceAfterCompletion = true
                };
                loggingPsHostUserInterface = new LoggingPsHostUserInterface(new SimpleRawUserInterface());
                // The logging UI wraps a raw UI and receives error records and pipeline output
                // through the handlers wired below, so both end up in one log.
                psContext.DefaultPsHost = new ServicePsHost(new PsHosterAppBase(), loggingPsHostUserInterface);

                if (psContext.PsDataStreams == null)
                {
                    psContext.PsDataStreams = new List<System.Management.Automation.PSDataStreams>();
                }

                psContext.OnErrorDataAddedEvent += loggingPsHostUserInterface.AddErrorRecords;
                psContext.OutputCollection = new System.Management.Automation.PSDataCollection<PSObject>();
                // Each object added to the output collection is read back by its index and written
                // as one line; a null item writes a null line.
                psContext.OutputCollection.DataAdded += (sender, e) =>
                    loggingPsHostUserInterface.WriteLine(((System.Management.Automation.PSDataCollection<PSObject>)sender)[e.Index]?.ToString());
            }

            ExecutionTaskResult executionTaskResult = ScriptExecutionHelper.ExecuteSimpleScriptOperation<ScriptResult<string>>(scriptCommand, scriptTimeout, psContext);

            if (isShowOutput && loggingPsHostUserInterface != null)
            {
                executionTaskResult.HostOutput = loggingPsHostUserInterface.Output;
                // Records are ordered by Timestamp, so error records and output lines interleave
                // in the order they were produced.
                executionTaskResult.HostOutputRecords = loggingPsHostUserInterface.Records.OrderBy(record => record.Timestamp).ToList();

                // If the result is a ScriptResult, it gets a copy of the host output too, so
                // callers that only read the result still see it.
                var scriptResult = executionTaskResult.Result as ScriptResult;
                if (scriptResult != null)
                {
                    scriptResult.HostOutput = executionTaskResult.HostOutput;
                }
            }

            return executionTaskResult;
        }

        public SimpleScriptCommand GetScriptCommand(
            bool isAsyncCallback,
            string asyncStateJson,
            IEnumerable<IAutomationAssetData> variableAssetDatas = null,
            IEnumerable<IAutomationAssetData> scriptAssetDatas = null,
            IEnumerable<IAutomationAssetData> credentialAssetDatas = null
            )
        {
            // First of all, get the template/op params into the PS command: these are the custom params specified in the json cmdlet
            ParameterValues inputParamValues = GetInputParamValues();

            // Keys ignore case, so "Cred" and "cred" collide. Add throws on such a duplicate, and
            // InternalExecute turns that into an error result.
            Dictionary<string, object> variablesToPass = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            // Secondly, get the variables, scripts and credentials from the automation service and make them available to the script
            if (variableAssetDatas != null)
            {
                foreach (var dataItem in variableAssetDatas)
                {
                    // check if this variable is already covered by the params that come in through the json cmdlet
                    bool alreadyInTemplateVars = inputParamValues.Values.Exists(pv => pv.Name == dataItem.Name);
                    if (alreadyInTemplateVars) continue;

                    string settings = dataItem.IsSettingsEncrypted ? DataProtector.Unprotect(dataItem.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : dataItem.SettingsJson;
                    // An asset counts as secured if it is encrypted or if its lower-cased name
                    // contains "password" or "sharedkey", for example "AdminPassword" or
                    // "StorageSharedKey".
                    if (dataItem.IsSettingsEncrypted ||
                        dataItem.Name.ToLower().Contains("password") || dataItem.Name.ToLower().Contains("sharedkey"))
                    {
                        // secured values are passed as variables instead of parameters
                        if (dataItem.SubType == VariableAssetSubTypes.NumberVariable)
                        {
                            // Number and boolean settings are parsed strictly, so "12" becomes 12
                            // but "abc" throws. A secured asset of any other subtype is neither
                            // passed as a variable nor as a parameter.
                            var value = Int32.Parse(settings);
                            variablesToPass.Add(dataItem.Name, value);
                        }
                        else if (dataItem.SubType == VariableAssetSubTypes.BooleanVariable)
                        {
                            var value = Boolean.Parse(settings);
                            variablesToPass.Add(dataItem.Name, value);
                        }
                        else if (dataItem.SubType == VariableAssetSubTypes.StringVariable)
                        {
                            variablesToPass.Add(dataItem.Name, settings);
                        }
                    }
                    else
                    {
                        // Non-secured assets join the input values with their subtype as Type.
                        // That way they pass through the SecureString split below just like the
                        // template parameters.
                        inputParamValues.Values.Add(new WAP.Common.ParamVal
                        {
                            Name = dataItem.Name,
                            Type = dataItem.SubType,
                            Value = settings
                        });
                    }
                }

            }

            var parameters = new ParameterValues();
            foreach (WAP.Common.ParamVal paramVal in inputParamValues.Values)
            {
                // The match is exact and case-sensitive. Values typed "SecureString" become
                // variables and every other type becomes a script parameter.
                if (paramVal.Type == "SecureString")
                {
                    variablesToPass.Add(paramVal.Name, paramVal.Value);
                }
                else
                {
                    parameters.Values.Add(paramVal);
                }
            }

            Dictionary<string, string> scriptToPass = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (scriptAssetDatas != null)
            {
                foreach (var dataItem in scriptAssetDatas)
                {
                    // When the same name appears more than once (ignoring case), the first script
                    // asset wins.
                    if (scriptToPass.ContainsKey(dataItem.Name)) continue;

                    string settingsJson = dataItem.IsSettingsEncrypted ? DataProtector.Unprotect(dataItem.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : dataItem.SettingsJson;
                    scriptToPass.Add(dataItem.Name, settingsJson);
                }
            }

            if (credentialAssetDatas != null)
            {
                foreach (var dataItem in credentialAssetDatas)
                {
                    // check if this variable is already covered by the params that come in through the json cmdlet
                    bool alreadyInTemplateVars = variablesToPass.ContainsKey(dataItem.Name);
                    if (alreadyInTemplateVars) continue;

                    // Credential assets with empty settings are skipped entirely.
                    if (!String.IsNullOrEmpty(dataItem.SettingsJson))
                    {
                        var secureString = new SecureString();

                        // Converting data into proper credential object
                        var credentialAssetData = dataItem.IsSettingsEncrypted ? DataProtector.Unprotect(dataItem.SettingsJson, DataProtector.MachineKeyDataProtectionPurpose) : dataItem.SettingsJson;
                        // The settings JSON is expected to hold UserName and Password. A missing
                        // password leaves the SecureString empty, and the PSCredential still
                        // carries the user name.
                        var psCredentialSettings = JsonConvert.DeserializeObject<PsCredentialSettings>(credentialAssetData);
                        if (!String.IsNullOrEmpty(psCredentialSettings.Password))
                            psCredentialSettings.Password.ToCharArray().ToList().ForEach(secureString.AppendChar);

                        var psCredential = new PSCredential(psCredentialSettings.UserName, secureString);
                        variablesToPass.Add(dataItem.Name, psCredential);
                    }
                }
            }

            // Parameters, scripts and variables are passed as three separate collections together
            // with the async flag and state.
            return new SimpleScriptCommand(ScriptText, parameters, scriptToPass, variablesToPass, isAsyncCallback, asyncStateJson);
        }

        public OperationResult GetOperationResultFromExecutionResult(ExecutionTaskResult executionResult)
        {
            // Any error?
            if (executionResult.IsSuccess == false)
            {
                // A missing message becomes "unknown error", so the text reads "[Run PowerShell
                // script] Failed with error: unknown error".
                var error = executionResult.Message ?? "unknown error";
                error = string.Format("[{0}] Failed with error: {1}", "Run PowerShell script", error);

                // Choose between error that's retryable or not
                OperationResult errorResult;
                // IsRetryable picks a retryable error over a final one; either way the captured
                // host output is attached.
                errorResult = executionResult.IsRetryable
                              ? OperationResult.GetRetryableError(error)
                              : OperationResult.GetCompletedWithError(error);
                errorResult.HostOutput = executionResult.HostOutput;
                return errorResult;
            }

            var resultData = executionResult.GetResult<ScriptResult<string>>();
            // When the script reports that it is waiting for async completion, its Message and
            // Details go into a wait result with a factor of 1.0.
            if (resultData != null && resultData.IsWaitingForAsyncCompletion)
            {
                var waitResult = OperationResult.GetWaitForAsyc(resultData.Message, resultData.Details, 1.0);
                waitResult.HostOutput = executionResult.HostOutput;
                return waitResult;
            }

            // A missing result gives a null opResult, and the run still counts as a success.
            string resultValue = resultData?.Details;

            JsonParameters result = new JsonParameters();
            result.Add("opResult", resultValue);

            // Without a message, the description is used, giving "[Run PowerShell script]
            // Success".
            var op = OperationResult.GetSuccessWithResult(executionResult.Message ?? string.Format("[{0}] Success", OpDescription), result);
            op.HostOutput = executionResult.HostOutput;
            return op;
        }

        public string GetGeneratedScript()
        {
            return processedScript;
        }

        private string processedScript;
        private readonly bool isShowOutput;
    }
}

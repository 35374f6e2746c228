/*
 * Runs one named script against an SPF VM cloud for a single stored VM configuration and turns the
 * script's JSON reply into an operation result. The constructor reads the script file name and the
 * skip-if-missing flag from the input parameters. Execute and GetAsyncResult both go through the
 * outer InternalExecute, which opens a repository context, loads the VM configuration and passes
 * both to the inner overload. The inner overload builds the script command, runs it through the
 * execution helper, and returns a wait state, a success carrying the script's output parameters,
 * or an error routed by the VM's desired state.
 */
using System;
using System.Linq;
using SelbeLix.Operations.Common;
using DesiredState = SelbeLix.WAP.VConnect.Public.Contracts.Provider.ResourceConfigState;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    /// <summary>
    /// Runs a script for SPF VM.
    /// Input parameters: 
    ///     SubscriptionId
    ///     VMConfigDataId 
    ///     ScriptFileName
    /// Optional Input:
    ///     IsSkipIfFileNotExist
    /// </summary>
    internal class SpfVmScriptOp : AbstractSpfVmCloudOperation
    {
        /// <summary>
        /// Set once in the constructor; a missing or unparseable value becomes false through the
        /// TryParseBool default, and the value is copied onto every script command this operation
        /// builds.
        /// </summary>
        private readonly bool IsSkipIfFileNotExist;

        public override string OpDescription
        {
            get { return "VMScriptOp: " + this.ScriptFileName; }
        }

        public int VMConfigDataId { get; set; }

        public string SubscriptionId { get; set; }
        public ParamValues TemplateParams { get; set; }

        protected string ScriptFileName { get; set; }
        protected string ScriptsBaseDir { get; set; }

        private ScriptServerInfo SpfServerInfo { get; set; }
        public SpfVmScriptOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters, ScriptServerInfo spfServerInfo, string scriptsBaseDir) :
            base(repository, inputParameters)
        {
           // Keys are matched case-insensitively, so "scriptfilename" finds the same entry as
           // "ScriptFileName".
           this.ScriptFileName= inputParameters.FirstOrDefault(p => p.Key.Equals("ScriptFileName", StringComparison.OrdinalIgnoreCase)).Value;
            ScriptsBaseDir = scriptsBaseDir;
            var isSkipIfFileNotExist = inputParameters.FirstOrDefault(p => p.Key.Equals("IsSkipIfFileNotExist", StringComparison.OrdinalIgnoreCase)).Value;
            IsSkipIfFileNotExist = isSkipIfFileNotExist.TryParseBool(false);
            this.SpfServerInfo = spfServerInfo;

        }

        public override OperationResult Execute()
        {
            return InternalExecute();
        }

        /// <summary>
        /// Passes true and the given async state so the command is built as a callback for a script
        /// that earlier reported it was still running.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {            
            return InternalExecute(true, asyncState);
        }

        private OperationResult InternalExecute(bool isAsyncCallback = false, string asyncStateJson = null)
        {

            // The using block keeps the context open until a result is returned, so the error
            // handlers in the catch can still write through it.
            using (var context = this.RepositoryFactory.Create())
            {
                // Declared outside the try so the catch can read the desired state of whatever
                // configuration was loaded before the failure.
                IVMConfigData vmConfigData = null;
                try
                {
                    vmConfigData = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);
                    return InternalExecute(context, vmConfigData, isAsyncCallback, asyncStateJson);
                }
                catch (Exception ex)
                {
                    var error = "Exception: " + ex.Message;
                    // A machine whose desired state is Deleted (not deployed) is being removed, so the
                    // failure goes to removal error handling; any other state, or a machine that could
                    // not be loaded, is recorded as a provisioning error.
                    if (vmConfigData?.DesiredState == DesiredState.Deleted)
                    {
                        return FinishCreateSpfVmOp.OnDeleteError(this.OpDescription, context, vmConfigData, error, ex.ToString(), false);
                    }
                    else
                    {
                        return FinishCreateSpfVmOp.OnError(this.OpDescription, context, vmConfigData, error, ex.ToString(), false);
                    }

                }
            }
        }

        private OperationResult InternalExecute(IVConnectOpsProviderRepository context, IVMConfigData vmConfigData, bool isAsyncCallback = false, string asyncStateJson = null)
        {
            ParameterValues paramValues;
            // With a template id the parameter values come from the VM configuration; without one
            // they come from GetInputParamValues.
            if (vmConfigData.VMTemplateId != null)
                paramValues = GetParamValues(vmConfigData);
            else
                paramValues = GetInputParamValues();

            var vmCloudSubscription = context.GetSubscriptionData(vmConfigData.SubscriptionId);

            var spfConnection = new SpfVmCloudConnection(context.GetPlatformConnection(vmConfigData.ConnectionId));

            // On a first run the async flag is false and the state is null; on a callback both
            // come from GetAsyncResult.
            var cmd = new SpfVmScriptCommand(vmConfigData.SubscriptionId, spfConnection, paramValues, this.ScriptFileName, this.ScriptsBaseDir, isAsyncCallback, asyncStateJson, null);
            cmd.IsSkipIfFileNotExist = this.IsSkipIfFileNotExist;

            // Runs under the shared ScriptTimeout with the additional settings read from the
            // repository.
            var result = SpfVmScriptExecutionHelper.ExecuteScriptOperation<JsonStringResult>(cmd, this.SpfServerInfo, context.GetAdditionalSettings(), AbstractSpfVmCloudOperation.ScriptTimeout);

            if (result.IsSuccess == false)
            {
                // A null message falls back to a fixed text, so a failing script X with no message
                // reports "Error executing script: X. Error Message: Unknown error."; the helper's
                // retryable flag is passed on to the error handler.
                var message = result.Message ?? "Unknown error.";
                message = String.Format("Error executing script: {0}. Error Message: {1}", this.ScriptFileName, message);
                if (vmConfigData.DesiredState == DesiredState.Deleted)
                    return FinishCreateSpfVmOp.OnDeleteError(this.OpDescription, context, vmConfigData, message, result.Exception, result.IsRetryable);
                else
                    return FinishCreateSpfVmOp.OnError(this.OpDescription, context, vmConfigData, message, result.Exception, result.IsRetryable);
            }

            var jsonResponse = result.GetResult<JsonStringResult>();

            // A script still in progress returns a wait state built from its message and details
            // instead of a success.
            if (jsonResponse.IsWaitingForAsyncCompletion)
            {
                var waitState = OperationResult.GetWaitForAsyc(jsonResponse.Message, jsonResponse.Details, 1, null);
                return waitState;
            }

            // The details of the JSON reply become the output parameters returned with the success
            // result.
            var outparams = new JsonParameters(jsonResponse.Details);

            return OperationResult.GetSuccessWithResult(String.Format("{0}: Successfully completed. {1}", this.OpDescription, result.Message),
                outparams);
        }
    }
}

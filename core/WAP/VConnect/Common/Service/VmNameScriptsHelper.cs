/*
 * Resolves VM names through optional scripts whose paths are read from the additional settings.
 * One script judges a proposed name; the other turns a VM config creation input into the final
 * name. Both methods read their setting from the caller's repository context and fall back to
 * plain behaviour when the setting is empty. Otherwise they run the script through Run, which
 * turns a failed script into an exception.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    /// <summary>
    /// VM names through the optional name scripts of the additional settings (PreValidateVmNameScript,
    /// FinalizeVmNameScript: a script file's path, under the scripts folder). With no script set the name
    /// is taken as given; a script that fails throws.
    /// </summary>
    public class VmNameScriptsHelper
    {
        /// <summary>
        /// Used only by Run to execute scripts; settings and the scripts folder come from the
        /// context passed to each call.
        /// </summary>
        private readonly IVConnectRepositoryFactory _repositoryFactory;

        public VmNameScriptsHelper(IVConnectRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        public VMNameValidationOut PreValidateVMName(ValidateVMNameInput input, IVConnectRepository context)
        {
            var scriptPath = GetScriptPath(context, VConnectDataContext.PreValidateVmNameScriptSetting);
            // With no script, a name is valid just when it is not blank, so "   " is invalid; no
            // alternate names or message are set.
            if (string.IsNullOrWhiteSpace(scriptPath))
                return new VMNameValidationOut { VMName = input.VMName, IsValid = !string.IsNullOrWhiteSpace(input.VMName) };
            // Validity, the comma-separated alternate names and the message all come from the
            // script's result.
            var result = Run<PreValidateVmNameResult>(new PreValidateVMNameScriptCommand(scriptPath, input, context.GetAdditionalSettings().ScriptsFolder));
            return new VMNameValidationOut { VMName = input.VMName, IsValid = result.Details.IsValid, AlternateVmNamesCsv = result.Details.AlternateVmNamesCsv, Message = result.Message };
        }

        public string FinalizeAndGetVMName(string subscriptionId, CreateVMConfigInput input, IVConnectRepository context)
        {
            var scriptPath = GetScriptPath(context, VConnectDataContext.FinalizeVmNameScriptSetting);
            if (string.IsNullOrWhiteSpace(scriptPath))
                return input.VMName;
            // The script gets the VM's template values, its proposed name and its subscription.
            var values = new ParameterValues { Values = new List<ParamVal>(input.TemplateParamValues?.Values ?? new List<ParamVal>()) };
            // The template values were copied into a new list, so adding VMName and SubscriptionId
            // after them leaves input.TemplateParamValues unchanged. A null template list gives a
            // list holding just these two.
            values.Values.Add(new ParamVal("VMName", input.VMName, Parameter.StringType));
            values.Values.Add(new ParamVal("SubscriptionId", subscriptionId, Parameter.StringType));
            // The name returned is whatever the script produced, unchecked here.
            return Run<FinalizeVmNameResult>(new FinalizeVMNameScriptCommand(scriptPath, values, context.GetAdditionalSettings().ScriptsFolder)).Details.FinalizedVmName;
        }

        private static string GetScriptPath(IVConnectRepository context, string key)
        {
            // A missing setting yields null, which both callers treat as "no script configured".
            return context.GetAppSetting(VConnectDataContext.AdditionalSettingsGroupName, key)?.Value;
        }

        private T Run<T>(SelbeLix.WAP.Common.PowerShell.Script script) where T : ScriptResult, new()
        {
            // Any failed run surfaces as SelbeLixOpError with the script's message, so callers
            // never see an unsuccessful result.
            var result = ScriptExecutionHelper.ExecuteScriptOperation<T>(_repositoryFactory, script);
            if (!result.IsSuccess)
                throw new SelbeLixOpError(result.Message);
            return result.GetResult<T>();
        }
    }
}

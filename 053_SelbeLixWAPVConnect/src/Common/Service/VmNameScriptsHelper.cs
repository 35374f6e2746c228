using System;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    /// <summary>
    /// VM names through the optional name scripts of the additional settings (PreValidateVmNameScript,
    /// FinalizeVmNameScript). With no script set the name is taken as given.
    /// </summary>
    public class VmNameScriptsHelper
    {
        private readonly IVConnectRepositoryFactory _repositoryFactory;

        public VmNameScriptsHelper(IVConnectRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        public VMNameValidationOut PreValidateVMName(ValidateVMNameInput input, IVConnectRepository context)
        {
            CheckNoScript(context, VConnectDataContext.PreValidateVmNameScriptSetting);
            return new VMNameValidationOut { VMName = input.VMName, IsValid = !string.IsNullOrWhiteSpace(input.VMName) };
        }

        public string FinalizeAndGetVMName(string subscriptionId, CreateVMConfigInput input, IVConnectRepository context)
        {
            CheckNoScript(context, VConnectDataContext.FinalizeVmNameScriptSetting);
            return input.VMName;
        }

        // The name scripts are PowerShell, which has no runtime on this host.
        private static void CheckNoScript(IVConnectRepository context, string key)
        {
            var script = context.GetAppSetting(VConnectDataContext.AdditionalSettingsGroupName, key)?.Value;
            if (!string.IsNullOrWhiteSpace(script))
                throw new NotSupportedException("The VM name script '" + key + "' needs PowerShell, which is not available.");
        }
    }
}

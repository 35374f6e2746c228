namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    using System;
    using SelbeLix.Operations.Common;
    using SelbeLix.WAP.Common;
    using ParamVal = SelbeLix.WAP.Common.ParamVal;
    using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.Common.Operations;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

    /// <summary>
    /// Base of the operations run against a vCenter connection: the connection named by the
    /// ConnectionId input parameter, and the parameters of a VM merged with the input.
    /// </summary>
    public abstract class AbstractVCenterOperation : VConnectOperation
    {
        protected static TimeSpan scriptTimeout = TimeSpan.FromMinutes(10);

        private IVSphereConnectionData _vSphereConnectionData;

        protected AbstractVCenterOperation(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public abstract string OpDescription { get; }

        public int ConnectionId { get; set; }

        /// <summary>
        /// The vCenter connection, read once from the database.
        /// </summary>
        protected IVSphereConnectionData VSphereConnectionData
        {
            get
            {
                if (_vSphereConnectionData == null)
                {
                    using (var context = RepositoryFactory.Create())
                    {
                        _vSphereConnectionData = context.GetVSphereConnection(ConnectionId);
                    }
                }
                return _vSphereConnectionData;
            }
        }

        /// <summary>
        /// The input parameters, completed by the VM's template parameters; an input value wins
        /// over a template value of the same name (ignoring case).
        /// </summary>
        protected virtual ParameterValues GetParamValues(IVMConfigData vmConfig)
        {
            ParameterValues output = GetInputParamValues();
            if (vmConfig == null || string.IsNullOrEmpty(vmConfig.TemplateDefParamValuesString))
            {
                return output;
            }
            foreach (ParamVal templateValue in ParamDefHelper.GetParamValues(vmConfig.TemplateDefParamValuesString).Values)
            {
                if (!output.Values.Exists(p => p.Name.Equals(templateValue.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    output.Values.Add(new ParamVal { Name = templateValue.Name, Type = templateValue.Type, Value = templateValue.Value });
                }
            }
            return output;
        }

        /// <summary>
        /// Runs a VM script on the PowerCLI host; a failure marks the VM's creation failed.
        /// </summary>
        protected OperationResult RunVMScript(IVConnectOpsProviderRepository context, IVMConfigData vmConfig, SelbeLix.WAP.Common.PowerShell.Script script)
        {
            var result = OperationsExtensions.ExecuteScriptOperation<ScriptResult>((IVConnectRepositoryFactory)RepositoryFactory, script, context.GetAdditionalSettings(), scriptTimeout);
            return result.IsSuccess ? OperationResult.GetSuccess(result.Message) : OnStepError(context, vmConfig, result.Message, result.Exception, result.IsRetryable);
        }

        protected OperationResult OnStepError(IVConnectOpsProviderRepository context, IVMConfigData vmConfig, string message, string details, bool isRetryable)
        {
            message = $"{OpDescription}: {message}";
            vmConfig?.UpdateStatus(context, message, isRetryable ? ResourceConfigOperationStatus.FailingWillRetry : ResourceConfigOperationStatus.VMCreationFailed, isRetryable ? (ResourceConfigState?)null : ResourceConfigState.Error, true, details);
            return isRetryable ? OperationResult.GetRetryableError(message) : OperationResult.GetCompletedWithError(message, details);
        }
    }
}

/*
 * Deploy-from-template step of VM creation. It carries template parameters and a flag saying
 * whether a resource pool is required, and its constructor sets IsAutoGenerateParamVariables. The
 * template and datastore names are left for callers to assign through properties.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnCreateVM_DeployNewVMFromTemplate : VMOperationBase
    {
        public string VMTemplateName { get; set; }
        public string DataStoreName { get; set; }

        public ParameterValues TemplateParams { get; set; }

        public bool IsResourcePoolRequired { get; set; }

        public OnCreateVM_DeployNewVMFromTemplate(VSphereConnInfo vsc, VMwareVMLocation vmLocation, string subscriptionId, bool isRPRequired, string vmName, ParameterValues templateParams)
            : base(vsc, vmLocation, subscriptionId, vmName)
        {
            TemplateParams = templateParams;
            IsAutoGenerateParamVariables = true;
            IsResourcePoolRequired = isRPRequired;
        }
    }
}

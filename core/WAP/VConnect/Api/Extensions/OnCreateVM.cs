/*
 * VM creation operation whose script file is chosen by OSType. The constructor stores only the
 * template parameters and sets IsAutoGenerateParamVariables. OSType and the sizing fields are
 * assigned afterwards through properties.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnCreateVM : VMOperationBase
    {
        public string VMTemplateName { get; set; }
        public bool IsPowerOn { get; set; }
        public int CPUCores { get; set; }
        public long MemoryMB { get; set; }
        public string OSType { get; set; }
        public ParameterValues TemplateParams { get; set; }

        public OnCreateVM(IVSphereConnectionData hc, VirtualMachineDetails vmDetails, ParameterValues templateParams, string hostName = null)
            : base(hc, vmDetails, hostName)
        {
            TemplateParams = templateParams;
            IsAutoGenerateParamVariables = true;
        }

        protected override string ScriptFile
        {
            get
            {
                // OSType must be assigned before ScriptFile is read. The match is exact and
                // case-sensitive, so "windows" or a null OSType reaches the default branch and
                // throws SelbeLixOpError.
                switch (OSType)
                {
                    case "Windows":
                        return "OnCreateVM_Windows.ps1";
                    case "Linux":
                        return "OnCreateVM_Linux.ps1";
                    default:
                        throw new SelbeLixOpError("Unsupported OS Platform: " + OSType);
                }
            }
        }
    }
}

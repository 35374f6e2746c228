/*
 * Customization step of VM creation that picks a per-OS script: "Windows" and "Linux" each map to
 * their own file, and any other value throws. OSType and the template parameters come from the
 * constructor. CPU cores and memory are left for callers to set through properties.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnCreateVM_CustomizeVM : VMOperationBase
    {
        public string OSType { get; set; }
        public int CPUCores { get; set; }
        public long MemoryMB { get; set; }

        public ParameterValues TemplateParams { get; set; }
        protected override string ScriptFile
        {
            get
            {
                // This is an exact, case-sensitive match, so a null or differently cased OSType
                // throws SelbeLixOpError with that value in the message.
                switch (OSType)
                {
                    case "Windows":
                        return "OnCreateVM_CustomizeVM_Windows.ps1";
                    case "Linux":
                        return "OnCreateVM_CustomizeVM_Linux.ps1";
                    default:
                        throw new SelbeLixOpError("Unsupported OS Platform: " + OSType);
                }
            }
        }
        public OnCreateVM_CustomizeVM(VSphereConnInfo vsc, VMwareVMLocation vmLocation, string subscriptionId, string vmName, string osType, ParameterValues templateParams)
            : base(vsc, vmLocation, subscriptionId, vmName)
        {
            OSType = osType;
            TemplateParams = templateParams;
            IsAutoGenerateParamVariables = true;
        }
    }
}

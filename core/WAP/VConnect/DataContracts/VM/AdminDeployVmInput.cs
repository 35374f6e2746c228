/*
 * Bundles what an administrator supplies to deploy a VM: subscription, VM configuration input and
 * operations template JSON.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;

namespace SelbeLix.WAP.VConnect.DataContracts.VM
{
    public class AdminDeployVmInput
    {
        public string SubscriptionId { get; set; }
        public CreateVMConfigInput VmConfigInput { get; set; }
        public string OperationsTemplateJson { get; set; }
    }
}

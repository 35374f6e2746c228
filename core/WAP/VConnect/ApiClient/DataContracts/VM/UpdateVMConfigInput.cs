/*
 * Input for changing a VM config: its name, compute instance, CPU and memory, and resource group.
 * Flags mark a hot update, a resource-group-only change or a custom compute instance.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class UpdateVMConfigInput
    {
        public string SubscriptionId { get; set; }

        public int VmConfigDataId { get; set; }

        public string NewVMName { get; set; }

        public int ComputeInstanceId { get; set; }

        public bool IsHotUpdate { get; set; }

        public int CPUCores { get; set; }

        public int MemoryMB { get; set; }

        public int ResourceGroupId { get; set; }

        public bool IsUpdateResourceGroupOnly { get; set; }

        public bool IsCustomComputeInstance { get; set; }
    }
}

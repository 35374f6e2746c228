/*
 * Input for moving a VM config from one subscription to another, with the new admin id and the VM
 * name.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class MigrateVmInput
    {
        public string ExistingSubscriptionId { get; set; }

        public int VmConfigDataId { get; set; }

        public string NewSubscriptionId { get; set; }

        public string NewAdminId { get; set; }

        public string VMName { get; set; }
    }
}

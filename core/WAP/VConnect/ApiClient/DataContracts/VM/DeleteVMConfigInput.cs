/*
 * Input for deleting a VM config in a subscription, with a force flag, an optional resource group
 * id and a list of VM names.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class DeleteVMConfigInput
    {
        public string SubscriptionId { get; set; }

        public int VmConfigDataId { get; set; }

        public bool IsForceDelete { get; set; }

        public int? ResourceGroupId { get; set; }

        public List<string> VmsList { get; set; }
    }
}

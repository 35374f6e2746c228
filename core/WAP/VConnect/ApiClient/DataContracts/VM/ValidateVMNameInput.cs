/*
 * Input for checking a VM name within a subscription and connection.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class ValidateVMNameInput
    {
        public string VMName { get; set; }

        public string SubscriptionId { get; set; }

        public int ConnectionId { get; set; }
    }
}

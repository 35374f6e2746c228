/*
 * Input for extending a VM's expiration by a number of months, or for marking it as never
 * expiring.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class RenewVMExpirationInput
    {
        public string SubscriptionId { get; set; }

        public int VmConfigDataId { get; set; }

        public int ExtendExpirationMonths { get; set; }

        public bool IsNeverExpireVM { get; set; }
    }
}

/*
 * Wraps a subscription's quota usage for a detailed VM view.
 */
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{

    public class VMDetailedInfoOut
    {
        public SubscriptionQuotaUsage SubscriptionQuotaUsage { get; set; }
    }
}

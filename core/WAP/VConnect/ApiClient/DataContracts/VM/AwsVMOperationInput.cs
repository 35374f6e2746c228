/*
 * Identifies one VM for an operation on a single connection, by subscription, VM config id, name
 * and connection id.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class AwsVMOperationInput
    {
        public string SubscriptionId { get; set; }

        public int VMConfigId { get; set; }

        public string VMName { get; set; }

        public int ConnectionId { get; set; }
    }
}

/*
 * Links an external subscription id to a registered subscription id under a numeric Id.
 */
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class SubscriptionMapper : ISubscriptionMapperData
    {
        public long Id { get; set; }
        public string ExternalSubscriptionId { get; set; }
        public string RegisteredSubscriptionId { get; set; }
    }
}

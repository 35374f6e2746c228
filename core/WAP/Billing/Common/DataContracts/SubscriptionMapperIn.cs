/*
 * Input form of ISubscriptionMapperData, holding the same three fields as SubscriptionMapper.
 */
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class SubscriptionMapperIn : ISubscriptionMapperData
    {
        public long Id { get; set; }
        public string ExternalSubscriptionId { get; set; }
        public string RegisteredSubscriptionId { get; set; }
    }
}

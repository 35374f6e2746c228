/*
 * Holds one subscription record with owner email, provider name, extra details as JSON text and
 * its timestamps; CreatedTime always has a value, while UpdatedTime and DeletedTime can be null.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class AzurePackSubscriptionInfo : IAzurePackSubscriptionInfo
    {
        public string SubscriptionId { get; set; }
        public string EmailId { get; set; }
        public string ProviderName { get; set; }
        public string AdditionalInfoJson { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime? UpdatedTime { get; set; }
        public DateTime? DeletedTime { get; set; }
    }
}

/*
 * Reports the outcome of a quota update: the subscriptions that were updated, those that failed,
 * and an optional error, serialized in that member order.
 */
namespace SelbeLix.WAP.Billing.Common.WAPContracts
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class QuotaUpdateResultBatch : IExtensibleDataObject
    {
        /// <summary>
        /// DataContractSerializer does not run constructors, so after deserialization the lists
        /// hold whatever the payload contains. These empty lists only serve instances built in
        /// code.
        /// </summary>
        public QuotaUpdateResultBatch()
        {
            UpdatedSubscriptionIds = new List<string>();
            FailedSubscriptionIds = new List<string>();
        }

        [DataMember(Order = 1)]
        public IList<string> UpdatedSubscriptionIds { get; set; }

        [DataMember(Order = 2)]
        public IList<string> FailedSubscriptionIds { get; set; }

        [DataMember(Order = 3)]
        public ResourceProviderError Error { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}

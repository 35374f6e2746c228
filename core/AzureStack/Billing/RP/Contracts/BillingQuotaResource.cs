namespace SelbeLix.AzureStack.Billing.RP.Contracts
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a billing quota resource.
    /// This model corresponds to the WAP RP Plan Quota relationship
    /// </summary>
    public class BillingQuotaResource
    {
        /// <summary>
        /// Gets or sets the ID of the Azure Stack plan quota object representation
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string QuotaName { get; set; }

        /// <summary>
        /// Gets or sets the location
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the properties
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public BillingQuotaProperties Properties { get; set; }
    }
}

namespace SelbeLix.AzureStack.Billing.RP.Contracts
{
    using Newtonsoft.Json;
    
    /// <summary>
    /// Represents a billing quota's properties
    /// </summary>
    public class BillingQuotaProperties
    {
        /// <summary>
        /// Gets or sets the pricing profile ID
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public int PricingProfileId { get; set; }

        /// <summary>
        /// Gets or sets the plan quota ID
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public int QuotaId { get; set; }
    }
}

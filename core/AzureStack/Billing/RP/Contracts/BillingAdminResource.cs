namespace SelbeLix.AzureStack.Billing.RP.Contracts
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a billing admin resource which can be tied via ARM to a plan
    /// </summary>
    public class BillingAdminResource
    {
        /// <summary>
        /// Gets or sets the name
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the status for this resource
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public int Status { get; set; }
    }
}

namespace SelbeLix.AzureStack.Billing.RP.Contracts
{
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a usage meter definition.
    /// corresponds to the UsageMeterDefinition ARM definition
    /// </summary>
    public class UsageMeterDefinition
    {
        /// <summary>
        /// Gets or sets the meter id
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string MeterId { get; set; }

        /// <summary>
        /// Gets or sets the description of the meter
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public LocalizableString Description { get; set; }

        /// <summary>
        /// Gets or sets the name for the meter to be shown in UX
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the location for the region to be shown in UX, used for Aggregation Dimension
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public string Region { get; set; }

        /// <summary>
        /// Gets or sets the service for the meter to be shown in UX, used for Aggregation Dimension
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public string Service { get; set; }

        /// <summary>
        /// Gets or sets the service category for the meter to be shown in UX, used for Aggregation Dimension
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public string ServiceType { get; set; }

        /// <summary>
        /// Gets or sets the unit meter is measured in
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public string Unit { get; set; }
    }
}

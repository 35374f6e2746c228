namespace SelbeLix.AzureStack.Billing.RP.Contracts
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents the admin connection resource which can be sent via ARM admin API
    /// </summary>
    public class AdminConnectionResource
    {
        /// <summary>
        /// Gets or sets the id
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Gets the location of the resource - Always local
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public string Location
        {
            // The location is fixed and has no setter, so any location sent in a request is not
            // bound. The JSON always carries "local" whatever the caller sends, so this resource
            // is never placed in another region.
            get
            {
                return "local";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether connection is enabled for provisioning actions
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public bool IsEnabledForProvisioning { get; set; }
    }
}

/*
 * Models instance data whose only key is the dotted name Microsoft.Resources. That key holds a
 * resource URI, tags, a location, part and order numbers, and additional info.
 */
namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class InstanceDataType
    {
        /// <summary>
        /// NullValueHandling.Ignore leaves the key out when the value is null during serialization.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Microsoft.Resources")]
        public MicrosoftResourcesDataType MicrosoftResources { get; set; }
    }

    public class MicrosoftResourcesDataType
    {
        public string resourceUri { get; set; }

        public Dictionary<string, string> tags { get; set; }

        /// <summary>
        /// Kept as a raw JToken so additional info of any shape can be read. AdditionalInfo is a
        /// typed shape with four string fields.
        /// </summary>
        public JToken additionalInfo { get; set; }

        public string location { get; set; }

        public string partNumber { get; set; }

        public string orderNumber { get; set; }
    }

    public class AdditionalInfo
    {
        public string ImageType { get; set; }

        public string ServiceType { get; set; }

        public string VMName { get; set; }

        public string UsageType { get; set; }
    }
}

using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    /// <summary>
    /// The properties of one usage aggregate returned by the Azure and Azure Stack usage APIs
    /// (names as on the wire). instanceData arrives as JSON text; InstanceData is it parsed.
    /// </summary>
    public class Properties
    {
        public string subscriptionId { get; set; }
        public string usageStartTime { get; set; }
        public string usageEndTime { get; set; }
        public string meterId { get; set; }
        public string meterName { get; set; }
        public string meterCategory { get; set; }
        public string meterSubCategory { get; set; }
        public string meterRegion { get; set; }
        public string unit { get; set; }
        public double quantity { get; set; }
        public object infoFields { get; set; }
        public string instanceData { get; set; }

        [JsonIgnore]
        public InstanceDataType InstanceData
        {
            get { return string.IsNullOrEmpty(instanceData) ? null : JsonConvert.DeserializeObject<InstanceDataType>(instanceData); }
        }
    }
}

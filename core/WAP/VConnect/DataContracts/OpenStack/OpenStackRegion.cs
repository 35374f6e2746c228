/*
 * Json.NET binding for an availability-zone listing. "availabilityZoneInfo" becomes a list of
 * zones, each with its name, its hosts kept as an untyped object, and a zone state whose
 * "available" flag binds to IsAvailable.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class OpenStackAvailabiityZones
    {
        [JsonProperty("availabilityZoneInfo")]
        public List<AvailabilityZoneInfo> AvailabilityZoneInfo { get; set; }
    }
    public class ZoneState
    {
        [JsonProperty("available")]
        public bool IsAvailable { get; set; }
    }

    public class AvailabilityZoneInfo
    {
        [JsonProperty("zoneState")]
        public ZoneState ZoneState { get; set; }

        [JsonProperty("hosts")]
        public object Hosts { get; set; }

        [JsonProperty("zoneName")]
        public string ZoneName { get; set; }
    }
}

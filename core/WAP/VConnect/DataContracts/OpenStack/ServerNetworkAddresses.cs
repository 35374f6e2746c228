/*
 * Json.NET shapes for an OpenStack server address map. Addresses reads only the "public" key, as a
 * list of PublicData entries. Each entry gives the address, IP version, and the OS-EXT MAC and
 * type fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class PublicData
    {
        [JsonProperty("OS-EXT-IPS-MAC:mac_addr")]
        public string MacAddr { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("addr")]
        public string Addr { get; set; }

        [JsonProperty("OS-EXT-IPS:type")]
        public string Type { get; set; }
    }

    public class Addresses
    {
        [JsonProperty("public")]
        public List<PublicData> Public { get; set; }
    }
}

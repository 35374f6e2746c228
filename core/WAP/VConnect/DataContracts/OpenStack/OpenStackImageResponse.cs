/*
 * Json.NET binding for an image list response. The "images" array becomes Image items, each with
 * an id, a name and a list of links that carry href, rel and type.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class Link
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("rel")]
        public string Rel { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
    public class Image
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Stays null when the JSON has no "links" key.
        /// </summary>
        [JsonProperty("links")]
        public List<Link> Links { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
    public class OpenStackImageResponse
    {
        [JsonProperty("images")]
        public List<Image> Images { get; set; }
    }
}

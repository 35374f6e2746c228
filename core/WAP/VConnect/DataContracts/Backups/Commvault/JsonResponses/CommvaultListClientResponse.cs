/*
 * Json.NET shapes for a Commvault client listing of virtual server pseudo clients. Each
 * VSPseudoClientsList entry holds an instance type number and a PseudoClient with host name, id,
 * client name and a ClientEntity for its type.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class PseudoClient
    {
        [JsonProperty("hostName")]
        public string HostName { get; set; }

        [JsonProperty("clientId")]
        public int ClientId { get; set; }

        [JsonProperty("clientName")]
        public string ClientName { get; set; }

        [JsonProperty("clientEntity")]
        public PseudoClientEntity ClientEntity { get; set; }
    }

    /// <summary>
    /// The client's type, e.g. VMWAREPSEUDOCLIENT or VIRTUALSERVERPSEUDOCLIENT.
    /// </summary>
    public class PseudoClientEntity
    {
        [JsonProperty("clientType")]
        public string ClientType { get; set; }
    }

    /// <summary>
    /// Differs only in letter case from VsPseudoClientsList in the browse response, and C# treats
    /// them as two distinct types. Here Client is a PseudoClient, not a Client.
    /// </summary>
    public class VSPseudoClientsList
    {
        [JsonProperty("VSInstanceType")]
        public int VsInstanceType { get; set; }

        [JsonProperty("client")]
        public PseudoClient Client { get; set; }
    }

    public class CommvaultListClientResponse
    {
        [JsonProperty("VSPseudoClientsList")]
        public IList<VSPseudoClientsList> VSPseudoClientsList { get; set; }
    }
}

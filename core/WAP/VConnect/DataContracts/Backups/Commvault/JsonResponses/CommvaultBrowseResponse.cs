/*
 * Json.NET shapes for a Commvault browse reply that lists virtual server pseudo clients. Each
 * VsPseudoClientsList entry pairs an instance type number with a Client that carries the host
 * name, id, client and display names, and GUID.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultBrowseResponse
    {
        [JsonProperty("VSPseudoClientsList")]
        public List<VsPseudoClientsList> VsPseudoClientsList { get; set; }
    }

    public class VsPseudoClientsList
    {
        [JsonProperty("VSInstanceType")]
        public int VsInstanceType { get; set; }

        [JsonProperty("client")]
        public Client Client { get; set; }

        /// <summary>
        /// True for the pseudo client a restore runs through.
        /// </summary>
        [JsonProperty("pseudoClient")]
        public bool PseudoClient { get; set; }
    }

    /// <summary>
    /// Clients has no JsonProperty attribute, so Json.NET matches it by its own property name.
    /// VsaClients is not referenced by CommvaultBrowseResponse.
    /// </summary>
    public class VsaClients
    {
        public List<Client> Clients { get; set; }
    }

    public class Client
    {
        [JsonProperty("hostName")]
        public string HostName { get; set; }

        [JsonProperty("clientId")]
        public int ClientId { get; set; }

        [JsonProperty("clientName")]
        public string ClientName { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("clientGUID")]
        public string ClientGuid { get; set; }
    }
}

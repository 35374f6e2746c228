/*
 * Json.NET shapes for a Commvault browse of restorable items. The reply holds a list of
 * BrowseResponse, each with a BrowseResult of DataResultSet items and a list of Messages. Each
 * item gives its path, names, node properties and AdvancedData. AdvancedData links the item to its
 * backup job and source CommCell and, through BrowseMetaData, to the virtual server's ESX host,
 * datastore and NIC settings.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class SourceCommServer
    {
        [JsonProperty("commCellId")]
        public int CommCellId { get; set; }
    }

    public class VirtualServerMetaData
    {
        [JsonProperty("esxHost")]
        public string EsxHost { get; set; }

        [JsonProperty("datastore")]
        public string DataStore { get; set; }

        /// <summary>
        /// Nics and VCloudNics are single strings, stored as the reply gives them without being
        /// split or parsed here.
        /// </summary>
        [JsonProperty("nics")]
        public string Nics { get; set; }

        [JsonProperty("vcloudNics")]
        public string VCloudNics { get; set; }
    }

    public class BrowseMetaData
    {
        [JsonProperty("virtualServerMetaData")]
        public VirtualServerMetaData VirtualServerMetaData { get; set; }
    }

    public class AdvancedData
    {
        /// <summary>
        /// The backup job id arrives as a string here, while the job listings read jobId as int.
        /// </summary>
        [JsonProperty("backupJobId")]
        public string BackupJobId { get; set; }

        [JsonProperty("sourceCommServer")]
        public SourceCommServer SourceCommServer { get; set; }

        [JsonProperty("browseMetaData")]
        public BrowseMetaData BrowseMetaData { get; set; }
    }

    public class DataResultSet
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("advancedData")]
        public AdvancedData AdvancedData { get; set; }

        [JsonProperty("nodeProperties")]
        public NodeProperties NodeProperties { get; set; }
    }

    /// <summary>
    /// Marks whether a browsed item is the pseudo client (read by the Commvault restore job).
    /// </summary>
    public class NodeProperties
    {
        [JsonProperty("pseudoClient")]
        public bool PseudoClient { get; set; }
    }

    public class BrowseResult
    {
        [JsonProperty("dataResultSet")]
        public IList<DataResultSet> DataResultSet { get; set; }
    }

    public class Message
    {
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// BrowseResult and Messages are read independently, and either stays null when its key is
    /// missing from the reply.
    /// </summary>
    public class BrowseResponse
    {
        [JsonProperty("browseResult")]
        public BrowseResult BrowseResult { get; set; }

        [JsonProperty("messages")]
        public List<Message> Messages { get; set; }
    }

    public class CommvaultBrowseResponses
    {
        [JsonProperty("browseResponses")]
        public IList<BrowseResponse> BrowseResponses { get; set; }
    }

}

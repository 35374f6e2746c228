/*
 * Adds resource-specific filters to the shared DataTables paging request, for discovery jobs and
 * for discovered resources. Both default to the first page of 100 rows, which is rows 0 to 99.
 */
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class DiscoveryJobQuery : DataTablesQuery
    {
        public long? DiscoveryJobDeploymentId { get; set; }
        public long? Id { get; set; }

        public DiscoveryJobQuery()
        {
            Start = 0;
            Length = 100;
        }
    }

    public class DiscoveredResourceQuery : DataTablesQuery
    {
        /// <summary>
        /// Nullable filters stay null when the client leaves them out.
        /// </summary>
        public long? JobId { get; set; }

        public int? PlaformConnectionId { get; set; }

        public long? ResourceId { get; set; }

        public string ResourceName { get; set; }

        public string ResourceType { get; set; }

        public string ResourceSubType { get; set; }

        public DiscoveredResourceQuery()
        {
            Start = 0;
            Length = 100;
        }
    }

}

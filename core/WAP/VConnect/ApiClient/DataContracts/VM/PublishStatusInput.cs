/*
 * Input that sets one published status for a connection, together with the list of resources, each
 * with an id and a published name.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class PublishStatusInput
    {
        public int ConnectionId { get; set; }

        public bool Status { get; set; }

        public List<ResourceDetail> ResourceDetails { get; set; }
    }

    public class ResourceDetail
    {
        public int ResourceId { get; set; }

        public string PublishedName { get; set; }
    }
}

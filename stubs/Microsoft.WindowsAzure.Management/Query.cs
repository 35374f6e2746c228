// Stand-in for the Windows Azure Pack grid query and paged result contracts (Microsoft.WindowsAzure.Management.Models).
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.WindowsAzure.Management.Models
{
    [DataContract]
    public class Query
    {
        [DataMember] public string Filter { get; set; }
        [DataMember] public string SortProperty { get; set; }
        [DataMember] public string SortDirection { get; set; }
        [DataMember] public int? Skip { get; set; }
        [DataMember] public int? Take { get; set; }
    }

    [DataContract]
    public class QueryResult<T>
    {
        public QueryResult() { items = new List<T>(); }
        [DataMember] public List<T> items { get; set; }
        [DataMember] public int totalCount { get; set; }
        [DataMember] public int filteredTotalCount { get; set; }
    }
}

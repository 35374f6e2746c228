// Stand-in for the Windows Azure Pack grid query and paged result contracts (Microsoft.WindowsAzure.Management.Models).
using System;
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

        /// <summary>The options as URL query parameters, e.g. "skip=0&amp;take=25&amp;filter=abc".</summary>
        public string AsQueryString
        {
            get
            {
                var parts = new List<string>();
                if (Skip.HasValue) parts.Add("skip=" + Skip.Value);
                if (Take.HasValue) parts.Add("take=" + Take.Value);
                if (!string.IsNullOrEmpty(Filter)) parts.Add("filter=" + Uri.EscapeDataString(Filter));
                if (!string.IsNullOrEmpty(SortProperty)) parts.Add("sortProperty=" + Uri.EscapeDataString(SortProperty));
                if (!string.IsNullOrEmpty(SortDirection)) parts.Add("sortDirection=" + Uri.EscapeDataString(SortDirection));
                return string.Join("&", parts);
            }
        }
    }

    [DataContract]
    public class QueryResult<T>
    {
        public QueryResult() { items = new List<T>(); }
        [DataMember] public IList<T> items { get; set; }
        [DataMember] public int totalCount { get; set; }
        [DataMember] public int filteredTotalCount { get; set; }
    }
}

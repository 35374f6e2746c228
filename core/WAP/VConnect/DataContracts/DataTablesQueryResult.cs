/*
 * The response for a DataTables server-side request: the echoed draw, the total and filtered row
 * counts, and the current page of items sent under data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class DataTablesQueryResult<T>
    {
        [JsonProperty(PropertyName = "draw")]
        public int Draw { get; set; }

        [JsonProperty(PropertyName = "recordsTotal")]
        public int TotalRecords { get; set; }

        [JsonProperty(PropertyName = "recordsFiltered")]
        public int RecordsFiltered { get; set; }

        [JsonProperty(PropertyName = "data")]
        public IList<T> Items { get; set; }

        public DataTablesQueryResult()
        {
            // Empty by default, so an empty page serializes as [].
            Items = new List<T>();
        }
    }
}

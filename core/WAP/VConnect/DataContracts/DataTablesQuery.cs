/*
 * Models the request that the DataTables grid library sends for server-side processing. It holds a
 * draw counter, a paging window, the search box and the sort columns, all bound to lowercase JSON
 * names.
 */
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class DataTablesQuery
    {
        /// <summary>
        /// DataTables expects this counter to come back in the result's draw field, so it can match
        /// each response to its request.
        /// </summary>
        [JsonProperty(PropertyName = "draw")]
        public int? Draw { get; set; }

        [JsonProperty(PropertyName = "start")]
        public int? Start { get; set; }

        [JsonProperty(PropertyName = "length")]
        public int? Length { get; set; }

        [JsonProperty(PropertyName = "search")]
        public Search Search { get; set; }

        [JsonProperty(PropertyName = "order")]
        public Order[] OrderBy { get; set; }

        public DataTablesQuery()
        {
            // Starts as an empty array, so a request without sort columns gives no entries rather
            // than null.
            OrderBy = new Order[0];
        }
    }

    public class Search
    {
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "regex")]
        public bool Regex { get; set; }
    }

    public class Order
    {
        [JsonProperty(PropertyName = "column")]
        public int? Column { get; set; }

        [JsonProperty(PropertyName = "dir")]
        public string Dir { get; set; }
    }
}

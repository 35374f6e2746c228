// Stands in for the AWS SDK v3 Athena client (Amazon.Athena). No Athena here: each access key and region
// has an in-memory catalog of tables (rows of named cells), empty until AthenaCatalog.AddRows fills one.
// A query is not evaluated: it returns every row of the table named after FROM; a query naming an unknown
// table fails, as Athena's does. Results come in pages of MaxResults rows with a NextToken, the first row
// of the first page holding the column names, as Athena's do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Amazon.Athena.Model;
using Amazon.Runtime;

namespace Amazon.Athena.Model
{
    public class QueryExecutionContext { public string Database { get; set; } }
    public class ResultConfiguration { public string OutputLocation { get; set; } }
    public class StartQueryExecutionRequest : AmazonWebServiceRequest
    {
        public string QueryString { get; set; }
        public QueryExecutionContext QueryExecutionContext { get; set; }
        public ResultConfiguration ResultConfiguration { get; set; }
        public List<string> ExecutionParameters { get; set; } = new List<string>();
    }
    public class StartQueryExecutionResponse : AmazonWebServiceResponse { public string QueryExecutionId { get; set; } }
    public class GetQueryExecutionRequest : AmazonWebServiceRequest { public string QueryExecutionId { get; set; } }
    public class QueryExecutionStatus { public QueryExecutionState State { get; set; } public string StateChangeReason { get; set; } }
    public class QueryExecution { public string QueryExecutionId { get; set; } public QueryExecutionStatus Status { get; set; } }
    public class GetQueryExecutionResponse : AmazonWebServiceResponse { public QueryExecution QueryExecution { get; set; } }
    public class GetQueryResultsRequest : AmazonWebServiceRequest
    {
        public string QueryExecutionId { get; set; }
        public string NextToken { get; set; }
        public int MaxResults { get; set; }
    }
    public class Row { public List<Datum> Data { get; set; } = new List<Datum>(); }
    public class ResultSet { public List<Row> Rows { get; set; } = new List<Row>(); }
    public class GetQueryResultsResponse : AmazonWebServiceResponse { public ResultSet ResultSet { get; set; } public string NextToken { get; set; } }
}

namespace Amazon.Athena
{
    public class QueryExecutionState : ConstantClass
    {
        public static readonly QueryExecutionState QUEUED = new QueryExecutionState("QUEUED");
        public static readonly QueryExecutionState RUNNING = new QueryExecutionState("RUNNING");
        public static readonly QueryExecutionState SUCCEEDED = new QueryExecutionState("SUCCEEDED");
        public static readonly QueryExecutionState FAILED = new QueryExecutionState("FAILED");
        public QueryExecutionState(string value) : base(value) { }
    }

    /// <summary>The tables of one access key and region, and the results of its queries.</summary>
    public sealed class AthenaCatalog
    {
        private static readonly Dictionary<string, AthenaCatalog> Catalogs = new Dictionary<string, AthenaCatalog>();

        public static AthenaCatalog For(string accessKey, RegionEndpoint region)
        {
            lock (Catalogs)
            {
                var key = accessKey + "|" + region?.SystemName;
                if (!Catalogs.TryGetValue(key, out var catalog)) Catalogs[key] = catalog = new AthenaCatalog();
                return catalog;
            }
        }

        internal readonly Dictionary<string, List<Dictionary<string, string>>> Tables = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, QueryExecution> Executions = new Dictionary<string, QueryExecution>();
        internal readonly Dictionary<string, List<Row>> Results = new Dictionary<string, List<Row>>();

        /// <summary>Adds rows (column name to value) to the table "database.table".</summary>
        public void AddRows(string database, string table, IEnumerable<Dictionary<string, string>> rows)
        {
            lock (this)
            {
                var name = database + "." + table;
                if (!Tables.TryGetValue(name, out var list)) Tables[name] = list = new List<Dictionary<string, string>>();
                list.AddRange(rows);
            }
        }
    }

    public class AmazonAthenaClient : IDisposable
    {
        private readonly AthenaCatalog catalog;

        /// <summary>
        /// The secret key is never used, so wrong credentials go unnoticed here, whereas the real
        /// client's calls are rejected when credentials are invalid.
        /// </summary>
        public AmazonAthenaClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region) { catalog = AthenaCatalog.For(awsAccessKeyId, region); }

        public StartQueryExecutionResponse StartQueryExecution(StartQueryExecutionRequest request)
        {
            lock (catalog)
            {
                var id = Guid.NewGuid().ToString();
                // Each query is marked SUCCEEDED or FAILED within this call, whereas Athena can
                // first report QUEUED or RUNNING, so callers poll GetQueryExecution until it
                // settles.
                var status = new QueryExecutionStatus { State = QueryExecutionState.SUCCEEDED };
                // Only a FROM that names both database and table is matched.
                // QueryExecutionContext.Database, ExecutionParameters and the output location are
                // ignored, whereas Athena resolves an unqualified table against that database.
                var from = Regex.Match(request.QueryString, @"\bFROM\s+""?(\w+)""?\.""?(\w+)""?", RegexOptions.IgnoreCase);
                if (!from.Success || !catalog.Tables.TryGetValue(from.Groups[1].Value + "." + from.Groups[2].Value, out var table))
                {
                    status = new QueryExecutionStatus { State = QueryExecutionState.FAILED, StateChangeReason = "Table not found: " + (from.Success ? from.Value : request.QueryString) };
                }
                else
                {
                    var columns = table.SelectMany(r => r.Keys).Distinct().ToList();
                    var rows = new List<Row> { new Row { Data = columns.Select(c => new Datum { VarCharValue = c }).ToList() } };
                    rows.AddRange(table.Select(r => new Row { Data = columns.Select(c => new Datum { VarCharValue = r.TryGetValue(c, out var v) ? v : null }).ToList() }));
                    catalog.Results[id] = rows;
                }

                catalog.Executions[id] = new QueryExecution { QueryExecutionId = id, Status = status };
                return new StartQueryExecutionResponse { QueryExecutionId = id };
            }
        }

        public GetQueryExecutionResponse GetQueryExecution(GetQueryExecutionRequest request)
        {
            lock (catalog) return new GetQueryExecutionResponse { QueryExecution = catalog.Executions[request.QueryExecutionId] };
        }

        public GetQueryResultsResponse GetQueryResults(GetQueryResultsRequest request)
        {
            lock (catalog)
            {
                var rows = catalog.Results[request.QueryExecutionId];
                int start = string.IsNullOrEmpty(request.NextToken) ? 0 : int.Parse(request.NextToken);
                int take = request.MaxResults > 0 ? request.MaxResults : 1000;
                var page = rows.Skip(start).Take(take).ToList();
                return new GetQueryResultsResponse
                {
                    ResultSet = new ResultSet { Rows = page },
                    NextToken = start + take < rows.Count ? (start + take).ToString() : null
                };
            }
        }

        /// <summary>
        /// Dispose does nothing here.
        /// </summary>
        public void Dispose() { }
    }
}

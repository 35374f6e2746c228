using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon;
using Amazon.Athena;
using Amazon.Athena.Model;
using SelbeLix.WAP.Billing.Common.AWS;
using SelbeLix.WAP.Billing.Common.Lanvitor;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.AWS
{
    /// <summary>
    /// Reads AWS cost-and-usage report rows through Athena, one day of usage per query, from
    /// NumberOfDaysOfUsage days back up to NumberOfHoursOfNoUsage hours ago. Each row is a map of
    /// column name to value. LastId is the AwsUsageLastId JSON (day window and results page
    /// token); after the last page of the last day IsSuspendProcessing is set.
    /// </summary>
    public class AwsUsageReader : ISourceReader<Dictionary<Datum, Datum>>
    {
        private readonly ILogWriter _logWriter;
        private AmazonAthenaClient _client;
        private string _database;
        private string _outputLocation;
        private int _numberOfDaysOfUsage;
        private int _numberOfHoursOfNoUsage;
        private string _queryExecutionId;
        private List<Datum> _columns;

        public AwsUsageReader(ILogWriter logWriter)
        {
            _logWriter = logWriter;
        }

        public bool Initialize(IDictionary<string, string> settings)
        {
            _database = settings["AWSDatabase"];
            _outputLocation = settings["OutputLocation"];
            _numberOfDaysOfUsage = settings["NumberOfDaysOfUsage"].TryParseInt(1);
            _numberOfHoursOfNoUsage = settings["NumberOfHoursOfNoUsage"].TryParseInt(24);
            _client = new AmazonAthenaClient(settings["AWSAccessKey"], settings["AWSAccessSecretKey"], RegionEndpoint.GetBySystemName(settings["RegionEndPoint"]));
            return true;
        }

        public SourceDataCollection<Dictionary<Datum, Datum>> Read(string lastId, int readBatchSize)
        {
            var result = new AwsUsageRecord(_numberOfDaysOfUsage, 24);
            result.LastId = lastId;
            var window = result.AwsLastId;

            // A new day window starts a new query (from its first page); a page token continues the current one.
            if (window.ContinuationToken == null || _queryExecutionId == null)
            {
                window.ContinuationToken = null;
                _queryExecutionId = StartQuery(window.ReportedStartTime, window.ReportedEndTime);
            }

            var response = _client.GetQueryResults(new GetQueryResultsRequest { QueryExecutionId = _queryExecutionId, NextToken = window.ContinuationToken, MaxResults = readBatchSize });
            var rows = response.ResultSet.Rows;

            // The first row of a query's first page holds the column names.
            var header = window.ContinuationToken == null ? rows.FirstOrDefault() : null;
            if (header != null)
            {
                _columns = header.Data;
                rows = rows.Skip(1).ToList();
            }

            result.Data = rows.Select(r => Enumerable.Range(0, _columns.Count).ToDictionary(i => _columns[i], i => r.Data[i])).ToList();
            _logWriter.WriteInfo("AwsUsageReader.Read", "{0} rows read for {1:yyyy-MM-dd}", result.Data.Count, window.ReportedStartTime);

            window.ContinuationToken = response.NextToken;
            if (window.ContinuationToken == null)
            {
                // Next day, unless it reaches into the hours that have no complete usage yet.
                window.ReportedStartTime = window.ReportedEndTime;
                window.ReportedEndTime = window.ReportedEndTime.AddHours(24);
                result.IsSuspendProcessing = window.ReportedEndTime > DateTime.UtcNow.AddHours(-_numberOfHoursOfNoUsage);
            }

            return result;
        }

        private string StartQuery(DateTime startTime, DateTime endTime)
        {
            // The cost-and-usage report's Athena table is named after the report, as its database is here.
            var request = new StartQueryExecutionRequest
            {
                QueryString = $"SELECT * FROM \"{_database}\".\"{_database}\" WHERE line_item_usage_start_date >= ? AND line_item_usage_start_date < ?",
                ExecutionParameters = new List<string> { $"timestamp '{startTime:yyyy-MM-dd HH:mm:ss}'", $"timestamp '{endTime:yyyy-MM-dd HH:mm:ss}'" },
                QueryExecutionContext = new QueryExecutionContext { Database = _database },
                ResultConfiguration = new ResultConfiguration { OutputLocation = _outputLocation }
            };
            var id = _client.StartQueryExecution(request).QueryExecutionId;

            while (true)
            {
                var status = _client.GetQueryExecution(new GetQueryExecutionRequest { QueryExecutionId = id }).QueryExecution.Status;
                if (status.State == QueryExecutionState.SUCCEEDED) return id;
                if (status.State == QueryExecutionState.FAILED) throw new InvalidOperationException("Athena query failed: " + status.StateChangeReason);
                Thread.Sleep(1000);
            }
        }
    }
}

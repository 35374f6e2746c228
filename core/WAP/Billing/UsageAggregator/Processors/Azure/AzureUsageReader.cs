using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.Azure
{
    /// <summary>
    /// Reads daily usage aggregates of the configured Azure subscriptions from the ARM usage API.
    /// LastId is the address of the next page to read (the service's nextLink, or the first page
    /// of the next subscription); after the last page IsSuspendProcessing is set.
    /// </summary>
    public class AzureUsageReader : ISourceReader<UsageAggregate>
    {
        private readonly ILogWriter _logWriter;
        private readonly AzureConnection _connection = new AzureConnection();
        private List<string> _subscriptionIds;
        private string _armBillingServiceUrl;
        private DateTime _startTime;
        private DateTime _endTime;

        public AzureUsageReader(ILogWriter logWriter)
        {
            _logWriter = logWriter;
        }

        public bool Initialize(IDictionary<string, string> settings)
        {
            _subscriptionIds = settings["AzureSubscriptionIdCsv"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            settings.TryGetValue("ARMBillingServiceURL", out _armBillingServiceUrl);
            if (string.IsNullOrEmpty(_armBillingServiceUrl)) _armBillingServiceUrl = "https://management.azure.com";

            // Daily aggregates take whole days: the window ends NumberOfHoursOfNoUsage hours ago,
            // rounded down to midnight UTC, and spans NumberOfDaysOfUsage days.
            _endTime = DateTime.UtcNow.AddHours(-settings["NumberOfHoursOfNoUsage"].TryParseInt(24)).Date;
            _startTime = _endTime.AddDays(-settings["NumberOfDaysOfUsage"].TryParseInt(1));

            return _connection.Initialize(settings["AzureTenantId"], settings["AadAppId"], settings["AadAppPassword"]);
        }

        public SourceDataCollection<UsageAggregate> Read(string lastId, int readBatchSize)
        {
            var result = new SourceDataCollection<UsageAggregate>();
            if (_subscriptionIds.Count == 0)
            {
                result.IsSuspendProcessing = true;
                return result;
            }

            string url = lastId ?? FirstPageUrl(_subscriptionIds[0]);
            _logWriter.WriteInfo("AzureUsageReader.Read", "Reading {0}", url);

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _connection.GetToken());
                var response = client.GetAsync(url).Result;
                response.EnsureSuccessStatusCode();
                var payload = JsonConvert.DeserializeObject<UsagePayload>(response.Content.ReadAsStringAsync().Result);
                result.Data = payload?.value ?? new List<UsageAggregate>();
                result.LastId = string.IsNullOrEmpty(payload?.nextLink) ? NextSubscriptionUrl(url) : payload.nextLink;
            }

            result.IsSuspendProcessing = result.LastId == null;
            return result;
        }

        private string FirstPageUrl(string subscriptionId)
        {
            return $"{_armBillingServiceUrl.TrimEnd('/')}/subscriptions/{subscriptionId}/providers/Microsoft.Commerce/UsageAggregates" +
                $"?api-version=2015-06-01-preview&reportedStartTime={_startTime:yyyy-MM-ddTHH:mm:ssZ}&reportedEndTime={_endTime:yyyy-MM-ddTHH:mm:ssZ}" +
                "&aggregationGranularity=Daily&showDetails=true";
        }

        /// <summary>
        /// The first page of the subscription after the one the given address reads, or null after
        /// the last subscription.
        /// </summary>
        private string NextSubscriptionUrl(string url)
        {
            int index = _subscriptionIds.FindIndex(id => url.IndexOf("/subscriptions/" + id + "/", StringComparison.OrdinalIgnoreCase) >= 0);
            return index + 1 < _subscriptionIds.Count ? FirstPageUrl(_subscriptionIds[index + 1]) : null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack
{
    /// <summary>
    /// Reads daily usage aggregates from the Azure Stack admin ARM endpoint: all subscribers'
    /// usage (SubscriberUsageAggregates) or the admin subscription's own (UsageAggregates).
    /// LastId is the service's nextLink; after the last page IsSuspendProcessing is set.
    /// </summary>
    public class AzureStackUsageReader : ISourceReader<UsageAggregate>
    {
        private readonly AzureStackConnection _connection = new AzureStackConnection();
        private string _firstPageUrl;

        public bool Initialize(IDictionary<string, string> settings)
        {
            // Daily aggregates take whole days: the window ends NumberOfHoursOfNoUsage hours ago,
            // rounded down to midnight UTC, and spans NumberOfDaysOfUsage days.
            var endTime = DateTime.UtcNow.AddHours(-settings["NumberOfHoursOfNoUsage"].TryParseInt(24)).Date;
            var startTime = endTime.AddDays(-settings["NumberOfDaysOfUsage"].TryParseInt(1));
            var provider = settings["AzureStackUsageRequestType"] == "SubscriberUsageAggregates"
                ? "Microsoft.Commerce.Admin/subscriberUsageAggregates"
                : "Microsoft.Commerce/UsageAggregates";
            _firstPageUrl = $"{settings["AzureStackAdminArmEndpointUrl"].TrimEnd('/')}/subscriptions/{settings["SubscriptionId"]}/providers/{provider}" +
                $"?api-version=2015-06-01-preview&reportedStartTime={startTime:yyyy-MM-ddTHH:mm:ssZ}&reportedEndTime={endTime:yyyy-MM-ddTHH:mm:ssZ}" +
                "&aggregationGranularity=Daily";

            return _connection.Initialize(settings["TenantId"], settings["ApplicationId"], settings["AzureStackAuthorityEndpointUrl"],
                settings["CertificateThumbprint"], settings["AzureStackTokenRequestResourceUrl"], settings["IsAdfs"].TryParseBool(false));
        }

        public SourceDataCollection<UsageAggregate> Read(string lastId, int readBatchSize)
        {
            var result = new SourceDataCollection<UsageAggregate>();
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _connection.GetToken());
                var response = client.GetAsync(lastId ?? _firstPageUrl).Result;
                response.EnsureSuccessStatusCode();
                var payload = JsonConvert.DeserializeObject<UsagePayload>(response.Content.ReadAsStringAsync().Result);
                result.Data = payload?.value ?? new List<UsageAggregate>();
                result.LastId = string.IsNullOrEmpty(payload?.nextLink) ? null : payload.nextLink;
            }

            result.IsSuspendProcessing = result.LastId == null;
            return result;
        }
    }
}

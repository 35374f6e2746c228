/*
 * Web API actions that read and store usage records through a repository from RepoFactory. Each
 * action opens its own repository in a using block, so no state is shared between requests. The
 * write actions add records and then call SaveChanges, while the read action filters by provider,
 * service, time window and an optional processed flag.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class CustomUsageCollectorController : BillingCommonApiController
    {
        [HttpGet]
        public IEnumerable<IUsageRecord> GetCustomUsageRecords(string provider, string service, DateTime startTime, DateTime endTime, bool? isProcessedOnly = null)
        {
            using (var repo = RepoFactory.Create())
            {
                // A null isProcessedOnly turns the IsProcessed test off, so both processed and
                // unprocessed records match; true or false keeps only that state.
                bool isProcessedHasValue = isProcessedOnly.HasValue;
                bool isProcessed = isProcessedOnly.GetValueOrDefault();
                // A record matches only if it lies wholly inside the window, with both bounds
                // inclusive.
                var records = repo.GetRawUsageRecords((r => r.ServiceType == service && r.ProviderName == provider && r.StartTime >= startTime && r.EndTime <= endTime && (!isProcessedHasValue || r.IsProcessed == isProcessed)));
                // ToList runs the query before the repository is disposed at the end of the using
                // block.
                return records.ToList();
            }
        }

        [HttpGet]
        public void CollectSimpleUsage(string subscriptionId, string provider, string service, DateTime startTime, DateTime endTime, string resourceName, string meterName, decimal meterValue, string resourceId = null)
        {
            using (var repo = RepoFactory.Create())
            {
                var resources = new Dictionary<string, string> {{"ResourceName", resourceName}};
                // The invariant culture keeps the decimal point fixed, so 1.5 is stored as "1.5"
                // and not "1,5".
                var resourceUsage = new Dictionary<string, string> {{meterName, meterValue.ToString(System.Globalization.CultureInfo.InvariantCulture)}};
                repo.Add(new UsageRecord
                {
                    CreatedTime = DateTime.UtcNow,
                    ProviderName = provider,
                    SubscriptionId = subscriptionId,
                    ResourceId = resourceId,
                    EndTime = endTime,
                    StartTime = startTime,
                    ServiceType = service,
                    Properties = resources,
                    Resources = resourceUsage
                });
                repo.SaveChanges();
            }
        }

        [HttpPost]
        public void CollectUsageRecord(UsageRecord record)
        {
            using (var repo = RepoFactory.Create())
            {
                repo.Add(record);
                repo.SaveChanges();
            }
        }

        [HttpPost]
        public void CollectUsageRecords(IEnumerable<UsageRecord> records)
        {
            using (var repo = RepoFactory.Create())
            {
                // The whole collection is persisted by one SaveChanges call.
                repo.Add(records);
                repo.SaveChanges();
            }
        }
    }
}

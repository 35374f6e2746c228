/*
 * Serves usage records through a Web API GET endpoint, which at present returns an empty list. A
 * private helper checks the paging cursor and batch size, answering bad input with a 400 response.
 * It then builds zero to nine sample records tied to the first subscription from the settings
 * service, or to a new random GUID when there is none. Reading the Subscriptions property queries
 * that service again each time.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Api.Global;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class UsageController : BillingCommonApiController
    {
        [HttpGet]
        public IEnumerable<UsageRecord> GetUsageData(string lastId = null, int batchSize = 0) 
        {
            return new List<UsageRecord>();
        }
        private List<UsageRecord> GetFakeUsageRecords(string lastId, int batchSize)
        {
            int callerLastId;

            // A null or blank lastId counts as starting from 0, while a non-integer such as "abc"
            // is rejected as BadRequest.
            if (string.IsNullOrWhiteSpace(lastId))
            {
                callerLastId = 0;
            }
            else if (!int.TryParse(lastId, out callerLastId))
            {
               string message = string.Format(CultureInfo.CurrentCulture, ErrorMessages.InvalidLastId, lastId);
               throw Utility.ThrowResponseException(Request, HttpStatusCode.BadRequest, message, null);
            }

            if (batchSize < 0)
            {
               throw Utility.ThrowResponseException(Request, HttpStatusCode.BadRequest, ErrorMessages.InvalidBatchSize, null);
            }
            var records = new List<UsageRecord>();
            // A batch size of 0 returns the empty list before any subscription lookup.
            if (batchSize == 0)
            {
               return records;
            }

            // Each read of Subscriptions calls the service again, so this expression may query it
            // twice.
            var subscriptionId = Subscriptions != null && Subscriptions.Count > 0
                ? Subscriptions[0].SubscriptionId
                : Guid.NewGuid().ToString();

            var rnd = new Random();
            // Next(10) yields 0 through 9, so the result can be empty.
            var itemCount = rnd.Next(10); // Cap fake items at 10 for test purposes.
            for (int i = 0; i < itemCount; i++)
            {
               // All records share EventId 0 and a window from ten to nine minutes before now.
               records.Add(new UsageRecord
               {
                   EventId = 0,
                   StartTime = DateTime.Now.Subtract(TimeSpan.FromMinutes(10)),
                   EndTime = DateTime.Now.Subtract(TimeSpan.FromMinutes(9)),
                   SubscriptionId = subscriptionId,
                   ServiceType = "Sample record or asset name",
                   Properties = null,
                   Resources = new Dictionary<string, string>
                   {
                       {"QuotaPropertyName1", "QuotaPropertyValue1"},
                       {"QuotaPropertyName2", "QuotaPropertyValue2"},
                       {"QuotaPropertyName3", "QuotaPropertyValue3"}
                   }
               });
            }

            return records;
        }
        /// <summary>
        /// Builds a new subscriptions service from RepoFactory on every get and copies all returned
        /// subscriptions into a fresh list.
        /// </summary>
        public List<ISubscriptionData> Subscriptions
        {
            get
            {
               return RPSettingsService
                    .CreateSubscriptionsService(RepoFactory)
                    .GetSubscriptions(null)
                    .ToList();
            }
        }
    }
}

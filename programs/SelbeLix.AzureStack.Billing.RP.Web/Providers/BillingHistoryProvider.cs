/*
 * Serves tenant usage CSV downloads for a subscription and month. Tenant calls go through a
 * property that builds a new client from the configured endpoint and the caller identity in the
 * current request, so an active HttpContext is needed. One path builds the CSV locally from daily
 * resource summaries, reflected properties, and server-supplied column order and formats. The
 * other passes through bytes and a file name that the client produced.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    internal class BillingHistoryProvider
    {
        private readonly SelbeLixBillingAdminClient adminClient;

        /// <summary>
        /// Built anew on every access, so each use within a method creates another client. userId
        /// is null when the x-ms-client-principal-name header is absent.
        /// </summary>
        private SelbeLixBillingTenantClient TenantClient
        {
            get
            {
                var rpBaseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
                var userId = HttpContext.Current.Request.Headers.GetValues("x-ms-client-principal-name")?.FirstOrDefault();

                return new SelbeLixBillingTenantClient(rpBaseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword, userId);
            }
        }

        internal BillingHistoryProvider()
        {
            var rpBaseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);

            adminClient = new SelbeLixBillingAdminClient(rpBaseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        public async Task<HttpResponseMessage> DownloadUsageHistoryAsync(string subscriptionId, string loggedInUserId, DateTime startDate)
        {
            var endDate = startDate.GetDateTimeForLastDayInThisMonth();
            // The same subscriptionId fills both subscription arguments. loggedInUserId is passed
            // apart from the header-derived user that the client already carries.
            var dailyRecordsResult = await TenantClient.GetBillingResourceDailySummary(subscriptionId, subscriptionId, startDate, endDate, false, loggedInUserId);
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;
            var props = typeof(BillingResourceDailySummary).GetProperties(flags);
            // Column order and CSV settings are fetched per subscription, after the rows, each
            // through another newly built client.
            var colOrder = await TenantClient.GetCsvColumnOrder(subscriptionId);
            var dateTimeFormat = await TenantClient.GetDefaultCsvSettings(subscriptionId);
            var fileContentBytes = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, dailyRecordsResult, dateTimeFormat);
            // The start date, formatted with the tenant's CSV file-name date format, comes before
            // the subscription id.
            var fileName = $"UsageHistory_{startDate.ToString(dateTimeFormat.DateFormatForCsvFileName)}_{subscriptionId}.csv";

            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(fileContentBytes)
            };

            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/csv");

            return response;
        }

        public async Task<HttpResponseMessage> DownloadUsageHistoryForSubscriptionsAsync(string subscriptionId, string loggedInUserId, DateTime startDate, string currencySymbol, string subscriptionIdsJson)
        {
            var endDate = startDate.GetDateTimeForLastDayInThisMonth();
            // The client returns the finished CSV and its file name. subscriptionIdsJson and
            // currencySymbol pass through unchanged, and both boolean flags are fixed to false.
            var csvDataOut = await TenantClient.DownloadDailyUsageForSubscriptions(subscriptionId, subscriptionId, startDate, endDate, false, loggedInUserId, subscriptionIdsJson, currencySymbol, false);
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(csvDataOut.Data)
            };

            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = csvDataOut.FileName };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/csv");

            return response;
        }
    }
}

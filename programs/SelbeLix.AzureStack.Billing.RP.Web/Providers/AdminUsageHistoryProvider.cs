/*
 * Serves admin usage data through one billing admin client built from configured endpoint
 * settings. Billing cycles are reshaped into display objects, and a month's history is fetched by
 * year and month. A CSV download is either built locally, using reflected properties and the
 * column order and formats supplied by the server, or passed through as ready-made bytes from the
 * client. Both download paths return an OK text/csv attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    internal class AdminUsageHistoryProvider
    {
        /// <summary>
        /// Built in the constructor and shared by every method, so an invalid configured base URI
        /// makes new Uri throw when the provider is created.
        /// </summary>
        private readonly SelbeLixBillingAdminClient adminClient;

        internal AdminUsageHistoryProvider()
        {
            var rpBaseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);

            adminClient = new SelbeLixBillingAdminClient(rpBaseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        
        /// <summary>
        /// Get list of Billing periods 
        /// </summary>
        public async Task<object> GetBillingPeriods()
        {
            var periods = await adminClient.GetBillingCyclesAsync();
            // Each cycle becomes an anonymous object, so the caller gets the list typed as object.
            // StartDate and EndDate use culture-dependent short dates, while Text always uses a
            // yyyy-MM-dd range with " (Current)" appended for the current cycle.
            return periods.Select(x =>
            {
                string valueText = $"{x.StartDate:yyyy-MM-dd} - {x.EndDate:yyyy-MM-dd}";
                if (x.IsCurrent)
                {
                    valueText += " (Current)";
                }

                return new
                {
                    StartDate = x.StartDate.ToShortDateString(),
                    EndDate = x.EndDate.ToShortDateString(),
                    IsCurrent = x.IsCurrent,
                    Text = valueText
                };
            }).ToList();
        }

        /// <summary>
        /// Get history of Usage
        /// </summary>
        public async Task<List<BillingSubscriptionUsageSummary>> ListUsageHistoryAsync(DateTime startDate)
        {
            DateTime endDate = startDate.GetDateTimeForLastDayInThisMonth();
            // Only the year and month of startDate choose the cycle, so any day within a month
            // gives the same history.
            var cyclePeriodInput = new BillingCyclePeriodInput { Year = startDate.Year, Month = startDate.Month };
            var usages = await adminClient.ListBillingHistoryForAdminAsync(cyclePeriodInput);
            return usages.Subscriptions;
        }

        /// <summary>
        /// Download overall/subscription usage as CSV
        /// </summary>
        public async Task<HttpResponseMessage> DownloadUsageAsync(string subscriptionId, int year, int month, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            // An invalid year or month makes the DateTime constructor throw before any remote call
            // is made.
            var startDate = new DateTime(year, month, 1);
            var endDate = startDate.GetDateTimeForLastDayInThisMonth();

            // Fetched for the same flag that picks the row type below, so the column order and the
            // properties describe the same record kind.
            List<string> colOrder = await adminClient.GetCsvColumnOrderForAdmin(isOverallUsage);

            //to get property names for each column
            PropertyInfo[] props;
            IEnumerable<object> rows;
            if (!isOverallUsage)
            {
                // Per-subscription path: daily resource summaries for the month, with
                // isOverallDetailedUsage forwarded to the client.
                props = typeof(BillingResourceDailySummary).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
                IEnumerable<BillingResourceDailySummary> dailyRecordsResult = await adminClient.GetBillingResourceDailySummaryForAdmin(subscriptionId, startDate, endDate, isOverallDetailedUsage);
                rows = dailyRecordsResult;
            }
            else
            {
                // Overall path: subscriptionId is ignored, and the rows are every subscription's
                // summary for the cycle, highest BillableCost first.
                props = typeof(BillingSubscriptionUsageSummary).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
                var cyclePeriodInput = new BillingCyclePeriodInput(year, month);
                var usages = await adminClient.ListBillingHistoryForAdminAsync(cyclePeriodInput);
                rows = usages.Subscriptions.OrderByDescending(o => o.BillableCost);
            }

            // Supplies the formats for the CSV helper and the date format used in the file name.
            var dateTimeFormat = await adminClient.GetDefaultCsvSettings();

            byte[] fileContentBytes = CsvColumnOrderingHelper.GetCsvFileContentBytes(colOrder, props, rows, dateTimeFormat);
            var fileName = $"UsageReport_Subscriptions_{startDate.ToString(dateTimeFormat.DateFormatForCsvFileName)}.csv";
            // Overall reports and detailed per-subscription reports share one name pattern. Only a
            // per-subscription request with both flags false gets a name containing the
            // subscription id.
            if (!isOverallUsage && !isOverallDetailedUsage)
            {
                fileName = $"MonthlyUsageReport_{subscriptionId}_{startDate.ToString(dateTimeFormat.DateFormatForCsvFileName)}.csv";
            }
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(fileContentBytes)
            };

            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/csv");

            return response;
        }

        /// <summary>
        /// Download overall/subscription usage as CSV
        /// </summary>
        public async Task<HttpResponseMessage> DownloadUsageAsync(string subscriptionId, int year, int month, string currencySymbol, bool isOverallUsage, bool isOverallDetailedUsage)
        {
            // Nothing is built locally: the client returns the finished CSV bytes and file name,
            // shaped by the currency symbol and flags.
            var csvData = await adminClient.DownloadDailyUsage(subscriptionId, year, month, currencySymbol, isOverallUsage, isOverallDetailedUsage);
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(csvData.Data)
            };

            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = csvData.FileName };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/csv");

            return response;
        }
    }
}

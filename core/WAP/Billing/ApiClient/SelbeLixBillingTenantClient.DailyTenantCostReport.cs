/*
 * Requests daily cost trend data for a tenant from the cost report controller. Each method POSTs a
 * filter object as JSON to its own action and reads back a list of daily trend entries. Failures
 * are turned into HttpException by EnsureSucessStatusCode before anything is deserialized.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.DailyTenantCostReport;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.Billing.ApiClient.Tenant;

namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// Portal Tenant APIs
    /// </summary>
    public partial class SelbeLixBillingTenantClient
    {
        #region DailyTenantCostReport

        /// <summary>
        /// The filter goes in the POST body rather than the query. The result is one trend list for
        /// the whole tenant.
        /// </summary>
        public async Task<List<DailyTenantCostTrend>> GetDailyTenantCostReportTrendForTenant(string subscriptionId, DailyTenantCostTrendInForTenant dataIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantDailyTenantCostReportPath, "GetDailyTenantCostReportTrendForTenant");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, dataIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DailyTenantCostTrend>>();
        }

        /// <summary>
        /// Same flow as GetDailyTenantCostReportTrendForTenant, but it takes the
        /// subscription-scoped filter type and calls a separate action.
        /// </summary>
        public async Task<List<DailyTenantCostTrend>> GetDailyTenantCostReportTrendForTenantSubscriptions(string subscriptionId, DailyTenantCostTrendInForTenantSubscriptions dataIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantDailyTenantCostReportPath, "GetDailyTenantCostReportTrendForTenantSubscriptions");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, dataIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<DailyTenantCostTrend>>();
        }
        #endregion
    }
}

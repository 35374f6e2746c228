/*
 * Wraps the billing API's quota actions in async calls on the admin client. Each call builds its
 * address from RegisteredPath plus "BillingQuota/{action}", sends the request through the shared
 * httpClient, and runs EnsureSucessStatusCode before reading the body. Every action returns a
 * QuotaProcessingStatusEnum, so callers see the server's outcome as an enum value. Scalar ids and
 * names go in the query string; settings objects go as JSON bodies.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// Billing quotas (the billing API's BillingQuota controller), as the Azure Stack billing
    /// resource provider manages them.
    /// </summary>
    public partial class SelbeLixBillingAdminClient
    {
        public async Task<QuotaProcessingStatusEnum> AddBillingQuota(string name, BillingQuotaSettings billingQuotaSettings)
        {
            // Only the name goes in the query, URL-encoded, so a name like "a b" is sent as "a+b".
            // The settings travel as the JSON body.
            var uri = CreateRequestUri(RegisteredPath + "/BillingQuota/AddBillingQuota", $"name={HttpUtility.UrlEncode(name)}");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, billingQuotaSettings);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<QuotaProcessingStatusEnum>();
        }

        public async Task<QuotaProcessingStatusEnum> CloneBillingQuota(int quotaId, string name)
        {
            // The integer id is formatted with the invariant culture, so 1234 is sent as "1234"
            // whatever the machine's culture. The clone request is sent as a GET, not a POST.
            var uri = CreateRequestUri(RegisteredPath + "/BillingQuota/CloneBillingQuota", $"quotaId={HttpUtility.UrlEncode(Convert.ToString(quotaId, CultureInfo.InvariantCulture))}&name={HttpUtility.UrlEncode(name)}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<QuotaProcessingStatusEnum>();
        }

        public async Task<QuotaProcessingStatusEnum> UpdateBillingQuota(BillingQuotaIn quotaIn)
        {
            // The query is empty because the quota to change is identified inside the
            // BillingQuotaIn body.
            var uri = CreateRequestUri(RegisteredPath + "/BillingQuota/UpdateBillingQuota", "");
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, quotaIn);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<QuotaProcessingStatusEnum>();
        }

        public async Task<QuotaProcessingStatusEnum> DeleteBillingQuota(int quotaId)
        {
            // Deletion is requested by GET with the id in the query string, not by an HTTP DELETE.
            var uri = CreateRequestUri(RegisteredPath + "/BillingQuota/DeleteBillingQuota", $"quotaId={HttpUtility.UrlEncode(Convert.ToString(quotaId, CultureInfo.InvariantCulture))}");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<QuotaProcessingStatusEnum>();
        }

        public async Task<List<BillingQuotaOut>> GetBillingQuotaList()
        {
            // Takes no arguments and returns the quota list read directly from the body.
            var uri = CreateRequestUri(RegisteredPath + "/BillingQuota/GetBillingQuotaList", "");
            var response = await httpClient.GetAsync(uri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<BillingQuotaOut>>();
        }
    }
}

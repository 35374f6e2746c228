/*
 * Wraps the invoice controller endpoints: listing invoices, fetching an external invoice link,
 * downloading invoice documents, checking a flag for meter names and getting cost estimates. Each
 * method forms a tenant URL from the subscription id and an action name. User and invoice ids are
 * URL-encoded into the query, and list or record inputs are sent as JSON bodies.
 * EnsureSucessStatusCode runs on every response before the typed body is read.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Billing.ApiClient.Tenant;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// Portal Tenant APIs
    /// </summary>
    public partial class SelbeLixBillingTenantClient
    {
        #region Invoices

        /// <summary>
        /// Lists the invoices visible to one user. The response is deserialized as a list.
        /// </summary>
        public async Task<List<BillingInvoiceOut>> ListInvoices(string subscriptionId, string userId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantInvoicesPath, "ListInvoices");
            // userId is URL-encoded before it is inserted into the query.
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BillingInvoiceOut>>();
        }
        public async Task<List<BillingInvoiceOut>> ListInvoicesForSubscriptions(string subscriptionId, string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantInvoicesPath, "ListInvoicesForSubscriptions");
            // Query example: userId "a b" with the default flag gives
            // "userId=a+b&showOnlyForSubscriptions=False". The subscription ids form the JSON
            // body.
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}&showOnlyForSubscriptions={showOnlyForSubscriptions}");

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, subscriptionIdList);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BillingInvoiceOut>>();
        }

        /// <summary>
        /// Same request shape as ListInvoices, but it calls the user-invoice action and returns a
        /// different record type.
        /// </summary>
        public async Task<List<BillingUserInvoiceOut>> ListUserInvoices(string subscriptionId, string userId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantInvoicesPath, "ListUserInvoices");
            var uri = CreateRequestUri(uriString, $"userId={HttpUtility.UrlEncode(userId)}");

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<List<BillingUserInvoiceOut>>();
        }

        /// <summary>
        /// The invoice id is a string here and is URL-encoded before it goes into the query.
        /// </summary>
        public async Task<TenantExternalInvoiceInfo> GetExternalInvoiceLinkAsync(string subscriptionId, string invoiceId)
        {
            string queryString = string.Format("invoiceId={0}", HttpUtility.UrlEncode(invoiceId));

            string uriString = CreateTenantUri(subscriptionId, Urls.TenantInvoicesPath, "GetExternalInvoiceLink");
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantExternalInvoiceInfo>();
        }
        public async Task<InvoicePDF> DownloadInvoiceAsync(string subscriptionId, long invoiceId)
        {
            // A long's text holds only digits and possibly a leading minus, so encoding leaves it
            // unchanged; for example 1001 gives "invoiceId=1001".
            string queryString = string.Format("invoiceId={0}", HttpUtility.UrlEncode(invoiceId.ToString()));

            string uriString = CreateTenantUri(subscriptionId, Urls.TenantInvoicesPath, "DownloadInvoice");
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<InvoicePDF>();
        }

        /// <summary>
        /// Posts the meter names as a JSON array and returns the service's boolean answer.
        /// </summary>
        public async Task<bool> IsMrpEnabled(string subscriptionId, List<string> meterNameList)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantInvoicesPath, "IsMrpEnabled");
            var uri = CreateRequestUri(uriString);
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, meterNameList);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<bool>();
        }
        public async Task<Dictionary<long, List<CostEstimateOut>>> GetCostEstimateAsync(string subscriptionId, List<UsageRecordIn> input)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantInvoicesPath, "GetCostEstimate");
            var uri = CreateRequestUri(uriString);

            // Uses PUT instead of POST. The reply is a map from a long key to that key's list of
            // estimates.
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<Dictionary<long, List<CostEstimateOut>>>();
        }
        /// <summary>
        /// Same flow as DownloadInvoiceAsync, but it calls the user-invoice download action and
        /// returns that action's document type.
        /// </summary>
        public async Task<InvoiceUserPDF> DownloadUserInvoiceAsync(string subscriptionId, long invoiceId)
        {
            string queryString = string.Format("invoiceId={0}", HttpUtility.UrlEncode(invoiceId.ToString()));

            string uriString = CreateTenantUri(subscriptionId, Urls.TenantInvoicesPath, "DownloadUserInvoice");
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<InvoiceUserPDF>();
        }
        #endregion
    }
}

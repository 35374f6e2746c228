/*
 * Wraps the payment controller endpoints. They fetch payment gateway definitions, post gateway
 * callbacks back to the service, pay invoices through Stripe, read gateway settings and mark an
 * invoice as in progress. Each method builds a tenant URL from the subscription id and an action
 * name, sends a GET or a JSON POST, and checks the response before reading the typed body. The two
 * definition lookups test for 404 before the general check, so a missing resource reaches the
 * caller as a PortalException with NotFound instead of a generic HttpException.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.Billing.ApiClient.Tenant;
using SelbeLix.Common;

namespace SelbeLix.WAP.Billing.ApiClient
{
    public partial class SelbeLixBillingTenantClient
    {
        #region Payments

        /// <summary>
        /// the tenant is redirected to the payment gateway to enter the billing information
        /// </summary>
        public async Task<TenantPaymentProfileCreateDefn> GetPaymentProfileCreateDefinition(string subscriptionId, string userId, string ipAddressStr)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "GetPaymentProfileCreateDefinition");
            // userId is encoded with WebUtility.UrlEncode, and ipAddressStr is inserted as given.
            string queryString = string.Format("userId={0}&ipAddress={1}", WebUtility.UrlEncode(userId), ipAddressStr);
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            // This test must come before EnsureSucessStatusCode. That method throws HttpException
            // 500 for every failure, which would hide the 404.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new PortalException(response.ReasonPhrase, HttpStatusCode.NotFound);
            }

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantPaymentProfileCreateDefn>();
        }

        /// <summary>
        /// the tenant, after entering the billing information, is redirected to this callback.
        /// </summary>
        public async Task<PaymentServiceResultOut> OnCreateOrUpdateTenantPaymentProfile(string subscriptionId, TenantPaymentProfileCreatePostBack input)
        {
            // The action name is "OnCreateTenantPaymentProfile", and the same action serves both
            // create and update. The gateway postback is the JSON body.
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "OnCreateTenantPaymentProfile");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<PaymentServiceResultOut>();
        }

        /// <summary>
        /// the tenant is redirected to the payment gateway to enter the payment information
        /// </summary>
        public async Task<TenantPaymentCreateDefn> GetTenantPaymentDefinition(string subscriptionId, string userId, long invoiceId, string ipAddressStr)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "GetTenantPaymentDefinition");
            // userId and ipAddress are URL-encoded. invoiceId is a long and needs no encoding.
            string queryString = string.Format("userId={0}&invoiceId={1}&ipAddress={2}", WebUtility.UrlEncode(userId), invoiceId, WebUtility.UrlEncode(ipAddressStr));
            var uri = CreateRequestUri(uriString, queryString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            // Same 404 handling as GetPaymentProfileCreateDefinition. It must run before
            // EnsureSucessStatusCode for the NotFound status to reach the caller.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new PortalException(response.ReasonPhrase, HttpStatusCode.NotFound);
            }

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<TenantPaymentCreateDefn>();
        }

        /// <summary>
        /// the tenant, after entering the payment information, is redirected to this callback.
        /// </summary>
        public async Task<InvoicePaymentResultOut> PostPayment(string subscriptionId, TenantPaymentCreatePostBack input)
        {
            // Posts the payment gateway callback data as JSON and returns the payment result.
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "PostPayment");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<InvoicePaymentResultOut>();
        }

        /// <summary>
        /// Posts the Stripe payment input as JSON and returns the Stripe result object.
        /// </summary>
        public async Task<StripePaymentInfoOut> PayInvoiceViaStripe(string subscriptionId, StripePaymentInfoIn stripePaymentInfoIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "PayInvoiceViaStripe");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, stripePaymentInfoIn);
            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<StripePaymentInfoOut>();
        }

        public async Task<string> PayInvoiceViaStripeWithCreditCard(string subscriptionId, StripeCardOptionsIn cardIn)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "PayInvoiceViaStripeWithCreditCard");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, cardIn);
            EnsureSucessStatusCode(response);

            // The body is read as a JSON string value, so the reply must be a quoted JSON string
            // for deserialization to succeed.
            return await response.Content.ReadAsAsync<string>();
        }
        /// <summary>
        /// GET with no query string. It returns the gateway settings object for this subscription.
        /// </summary>
        public async Task<PayUMoneySettings> GetPayUMoneySettings(string subscriptionId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "GetPayUMoneySettings");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<PayUMoneySettings>();
        }
        public async Task<RazorpayResponse> GetRazorpaySettings(string subscriptionId, float amount, string receiptId, string currency)
        {
            // The amount, receipt id and currency are packed into a request object that becomes
            // the POST body. No query string is sent.
            RazorpayRequest reqData = new RazorpayRequest()
            {
                Amount = amount,
                ReceiptId = receiptId,
                Currency = currency
            };
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "GetRazorpaySettings");
            var uri = CreateRequestUri(uriString);

            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, reqData);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<RazorpayResponse>();
        }
        public async Task<string> GetAppSettingValue(string subscriptionId, string group, string key)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "GetAppSettingValue");
            // group and key are joined into the query as given; for example, group "g" and key "k"
            // give "group=g&key=k".
            var uri = CreateRequestUri(uriString, "group=" + group + "&key=" + key);

            var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead);

            EnsureSucessStatusCode(response);

            return await response.Content.ReadAsAsync<string>();
        }
        public async Task MarkInvoiceAsInProgress(string subscriptionId, long invoiceId)
        {
            string uriString = CreateTenantUri(subscriptionId, Urls.TenantPaymentsPath, "MarkInvoiceAsInProgress");
            var uri = CreateRequestUri(uriString);

            // The whole JSON body is the bare invoice number, and nothing is read back on success.
            var response = await httpClient.PostAsJsonAsync(uri.AbsoluteUri, invoiceId);
            EnsureSucessStatusCode(response);
        }
        #endregion
    }
}

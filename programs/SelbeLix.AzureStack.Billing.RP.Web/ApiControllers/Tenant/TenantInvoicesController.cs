/*
 * Serves the tenant-facing invoice endpoints: creating or updating invoices, reading and listing
 * them, paying through Stripe, a few payment settings and downloading invoice PDFs. Every action
 * takes its route values, body and the caller identity from the x-ms-client-principal-name header
 * and passes them to one InvoiceProvider, which does the work. The controller keeps no state
 * besides that provider. It wraps each result in an HttpResponseMessage, usually with status 200.
 * Two actions build their own status or content: Stripe payment failures become error responses,
 * and the PDF download returns raw bytes as an attachment.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Tenant
{
    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using SelbeLix.AzureStack.Billing.RP.Web.Providers;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;

    public class TenantInvoicesController : ApiController
    {
        #region Variables
        /// <summary>
        /// Every action delegates to this provider; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly InvoiceProvider invoiceProvider;
        #endregion

        #region Constructor
        /// <summary>
        /// Internal, so only code in the same assembly can build the controller and supply its
        /// provider.
        /// </summary>
        internal TenantInvoicesController(InvoiceProvider invoiceProvider)
        {
            this.invoiceProvider = invoiceProvider;
        }

        #endregion

        #region RPAPI
        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/invoices/{invoiceId}")]
        public async Task<HttpResponseMessage> PutInvoiceAsync(string subscriptionId, string location, string invoiceId)
        {
            // The whole request body is read as the resource definition, and the provider decides
            // whether to create or update.
            ResourceDefinition<GroupWideResourceIdentifier> resource = await this.Request.Content.ReadAsAsync<ResourceDefinition<GroupWideResourceIdentifier>>().ConfigureAwait(false);
            var result = await this.invoiceProvider.CreateOrUpdateInvoiceAsync(subscriptionId, location, invoiceId, resource).ConfigureAwait(false);
            HttpStatusCode generate;
            // A created invoice yields 201 Created and an updated one yields 200 OK, so callers
            // can tell the two outcomes apart from the status alone.
            generate = (!result.IsCreated) ? HttpStatusCode.OK : HttpStatusCode.Created;
            return Request.CreateResponse(generate, result.Value);
        }

        /// <summary>
        /// POST is used for a read because the body carries the list of subscription ids to
        /// consider; invoiceId must parse as a long to bind.
        /// </summary>
        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/{invoiceId}")]
        public async Task<HttpResponseMessage> GetInvoiceAsync(string subscriptionId, long invoiceId, [FromBody]List<string> subscriptionIds)
        {

            // HttpHeaders.GetValues throws when the header is absent, so requests without the
            // principal header fail here. With several values, only the first one is used.
            var loggedInUserId = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            InvoiceModel result = await invoiceProvider.GetInvoiceAsync(subscriptionId, loggedInUserId, invoiceId, subscriptionIds).ConfigureAwait(false);

            return this.Request.CreateResponse(HttpStatusCode.OK, result);
        }


        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/invoices")]
        public async Task<HttpResponseMessage> ListInvoicesForSubscriptionsAsync(string subscriptionId, [FromBody]List<string> subscriptionIds)
        {
            var loggedInUserId = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            // The provider receives both the route subscription and the body list, so it can scope
            // the listing across several subscriptions for this user.
            var result = await this.invoiceProvider.ListInvoicesAsync(subscriptionId, loggedInUserId, subscriptionIds).ConfigureAwait(false);
            return this.Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/overviews/listInvoicingHistoryForUser")]
        public async Task<HttpResponseMessage> ListInvoicingHistoryForUser(string subscriptionId)
        {
            var loggedInUserId = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            var result = await this.invoiceProvider.ListInvoicingHistoryForUser(subscriptionId, loggedInUserId);
            return this.Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/PayInvoiceViaStripe")]
        public async Task<HttpResponseMessage> PayInvoiceViaStripe(string subscriptionId, [FromBody] StripePaymentInfoIn stripePaymentInfoIn)
        {
            var loggedInUserId = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // Any LoggedInUserId sent in the body is overwritten with the header identity before
            // the provider sees it.
            stripePaymentInfoIn.LoggedInUserId = loggedInUserId;
            var stripePaymentInfoOut = await this.invoiceProvider.PayInvoiceViaStripe(subscriptionId, stripePaymentInfoIn);

            if (stripePaymentInfoOut.Paid)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, stripePaymentInfoOut);
            }
            else
            {
                // On failure, FailureCode is read as a numeric HTTP status, so "402" becomes 402
                // PaymentRequired with FailureMessage as the error text. int.Parse throws on a
                // null or non-numeric code.
                var statusCode = int.Parse(stripePaymentInfoOut.FailureCode);
                return this.Request.CreateErrorResponse((HttpStatusCode)statusCode, stripePaymentInfoOut.FailureMessage);
            }
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/GetStripePublishableAPIKey")]
        public async Task<HttpResponseMessage> GetStripePublishableAPIKey(string subscriptionId)
        {
            // The provider resolves the key per subscription, and this action returns whatever it
            // gives.
            var result = await invoiceProvider.GetStripePublishableAPIKey(subscriptionId);
            return this.Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/GetBillingTenantUrl")]
        public HttpResponseMessage GetBillingTenantUrl(string subscriptionId)
        {
            // The value comes straight from application settings. If the key is missing, the
            // response body is null.
            var billingTenantUrl = ConfigurationManager.AppSettings["BillingRp.BillingMasTenantEndpointUri"];
            return this.Request.CreateResponse(HttpStatusCode.OK, billingTenantUrl);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/ShouldShowPayInvoiceButton")]
        public async Task<HttpResponseMessage> ShouldShowPayInvoiceButton(string subscriptionId)
        {
            // The provider's answer is returned as-is for the client to decide whether to offer
            // payment.
            var result = await invoiceProvider.ShowPayInvoiceButton(subscriptionId);
            return this.Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/{invoiceId}/MarkInvoiceAsInProgress")]
        public async Task<HttpResponseMessage> MarkInvoiceAsInProgress(string subscriptionId, long invoiceId)
        {
            // No body is returned; success is signalled only by the 200 status after the provider
            // finishes.
            await invoiceProvider.MarkInvoiceAsInProgress(subscriptionId, invoiceId);
            return this.Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpPost]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/token/{stripeToken}/PayInvoiceViaStripeWithCreditCard")]
        public async Task<HttpResponseMessage> PayInvoiceViaStripeWithCreditCard(string subscriptionId, [FromBody] StripeCardOptionsInModel cardIn)
        {
            // The card details come from the body, and the provider's returned invoice summary is
            // sent back to the caller.
            var invoiceLight = await invoiceProvider.PayInvoiceViaStripeWithCreditCard(subscriptionId, cardIn);
            return this.Request.CreateResponse(HttpStatusCode.OK, invoiceLight);
        }

        /// <summary>
        /// No Route attribute is declared, so its parameters bind from whatever route or query
        /// string reaches it.
        /// </summary>
        [HttpDelete]
        public async Task<HttpResponseMessage> DeleteInvoiceAsync(string subscriptionId, string locationName, string invoiceName)
        {
            await invoiceProvider.DeleteInvoiceAsync(subscriptionId, locationName, invoiceName);
            return this.Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/invoices/{invoiceId}/DownloadPdf")]
        public async Task<HttpResponseMessage> DownloadInvoicePdfAsync(string subscriptionId, int invoiceId)
        {
            var loggedInUserId = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();

            // The provider returns the PDF bytes together with a file name for the download.
            InvoicePDF result = await invoiceProvider.DownloadInvoicesAsync(subscriptionId, invoiceId);
            var httpResponseMessage = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(result.Data)
            };

            // An attachment disposition with the provider's file name makes browsers save the file
            // instead of showing it inline.
            httpResponseMessage.Content.Headers.ContentDisposition =
                new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
                {
                    FileName = result.FileName
                };
            // The content type is fixed as PDF whatever bytes the provider returned.
            httpResponseMessage.Content.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/pdf");

            return httpResponseMessage;
        }


        #endregion


    }

}

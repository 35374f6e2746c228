/*
 * Exposes admin invoice operations over ASP.NET Web API. Each action binds route and query values,
 * passes them to the one AdminInvoiceProvider supplied at construction, and turns the result into
 * an HTTP response. Reads serialize the provider's object with 200 OK. Updates, deletes and
 * mark-paid return 200 once the provider call finishes, and any exception from the provider
 * propagates instead. The PDF action builds its own attachment response, while the CSV action
 * returns the provider's response message as it is.
 */
using System;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Controllers;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    public class AdminInvoicesController : ApiController
    {
        private readonly AdminInvoiceProvider invoiceProvider;

        /// <summary>
        /// The provider is stored without a null check, so a null provider fails only when an
        /// action first calls it.
        /// </summary>
        internal AdminInvoicesController(AdminInvoiceProvider invoiceProvider)
        {
            this.invoiceProvider = invoiceProvider;
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/invoices/{invoiceId}")]
        public async Task<HttpResponseMessage> GetInvoiceAsync(string subscriptionId, long invoiceId)
        {
            // Only invoiceId reaches the provider; subscriptionId and location just match the
            // route.
            var invoice = await invoiceProvider.GetInvoiceAsync(invoiceId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, invoice);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/invoices")]
        public async Task<HttpResponseMessage> ListInvoicesAsync(string subscriptionId, string location, DateTime month)
        {
            // month has no route segment, so it is bound from the query string as a DateTime and
            // is the only value the provider receives.
            var invoice = await invoiceProvider.ListInvoicesAsync(month).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, invoice);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/invoices/{invoiceId}/MarkInvoiceAsPaid")]
        public async Task<HttpResponseMessage> MarkInvoiceAsPaid(long invoiceId)
        {
            await invoiceProvider.MarkInvoiceAsPaid(invoiceId);
            // The fixed text body is written only after the provider call completes without
            // throwing.
            return Request.CreateResponse(HttpStatusCode.OK, "Marked Invoice as Paid");
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/invoices")]
        public async Task<HttpResponseMessage> UpdateInvoiceLineItemsAsync(string subscriptionId, string location, BillingInvoiceUpdateIn invoice)
        {
            // invoice is bound from the PUT request body, and the response carries no content.
            await invoiceProvider.UpdateInvoiceLineItemsAsync(invoice).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpDelete]
        public async Task<HttpResponseMessage> DeleteInvoiceAsync(string subscriptionId, string locationName, string invoiceName)
        {
            // This is the only action that passes subscription and location values to the
            // provider, along with invoiceName.
            await invoiceProvider.DeleteInvoiceAsync(subscriptionId, locationName, invoiceName);
            return Request.CreateResponse(HttpStatusCode.OK);
        }


        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/invoices/{invoiceId}/DownloadPdf")]
        public async Task<HttpResponseMessage> DownloadInvoicePdfAsync(string subscriptionId, int invoiceId)
        {
            var pdf = await invoiceProvider.DownloadInvoicesAsync(invoiceId);
            // The provider's bytes are sent unchanged as the response body.
            var result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(pdf.Data)
            };
            // An "attachment" disposition with the provider's file name makes clients save the PDF
            // rather than show it inline.
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = pdf.FileName
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
            return result;
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/year/{year}/month/{month}/isUserLevel/{isUserLevel}DownloadInvoicesAsCsvAsync")]
        public async Task<HttpResponseMessage> DownloadInvoicesAsCsvAsync(string subscriptionId, int year, int month,bool isUserLevel)
        {
            // The provider builds the whole response, including content and headers. year, month
            // and isUserLevel come straight from route segments.
            return await invoiceProvider.DownloadInvoicesAsCsvAsync(year,month,isUserLevel);
        }
    }
}

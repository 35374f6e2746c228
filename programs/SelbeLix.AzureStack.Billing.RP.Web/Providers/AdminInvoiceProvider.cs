/*
 * Passes admin invoice requests through to the billing API's admin client. Each call gets a fresh
 * client from MainRpClientFactory and awaits with ConfigureAwait(false), so the caller's context
 * is not resumed. The only method with logic of its own is the CSV export: it reads a month's
 * invoices, turns their simple properties into columns by reflection and returns a ready HTTP
 * attachment. Deleting an invoice is always refused.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.Azure.ResourceProvider.Common.Exceptions;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    /// <summary>
    /// The admin's invoices, through the billing API's admin client.
    /// </summary>
    internal class AdminInvoiceProvider
    {
        public async Task<BillingInvoiceOut> GetInvoiceAsync(long invoiceId)
        {
            return await MainRpClientFactory.GetAdminClient().GetInvoiceById(invoiceId).ConfigureAwait(false);
        }

        public async Task<IList<BillingInvoiceOut>> ListInvoicesAsync(DateTime month)
        {
            return await MainRpClientFactory.GetAdminClient().GetBillingInvoicesForMonth(month).ConfigureAwait(false);
        }

        public async Task MarkInvoiceAsPaid(long invoiceId)
        {
            await MainRpClientFactory.GetAdminClient().MarkInvoiceAsPaid(invoiceId).ConfigureAwait(false);
        }

        public async Task UpdateInvoiceLineItemsAsync(BillingInvoiceUpdateIn invoice)
        {
            await MainRpClientFactory.GetAdminClient().UpdateInvoice(invoice).ConfigureAwait(false);
        }

        /// <summary>
        /// The billing API keeps every invoice; it has no call that deletes one.
        /// </summary>
        public Task DeleteInvoiceAsync(string subscriptionId, string locationName, string invoiceName)
        {
            // The method is not async, so the exception is thrown at call time rather than stored
            // in a returned Task.
            throw new ResourceProviderException(
                string.Format(CultureInfo.CurrentCulture, "Invoice '{0}' cannot be deleted.", invoiceName), "40645", HttpStatusCode.BadRequest);
        }

        public async Task<InvoicePDF> DownloadInvoicesAsync(long invoiceId)
        {
            return await MainRpClientFactory.GetAdminClient().DownloadInvoiceAsync(invoiceId).ConfigureAwait(false);
        }

        /// <summary>
        /// The month's invoices (per user or per subscription) as a CSV file, one column per
        /// simple property.
        /// </summary>
        public async Task<HttpResponseMessage> DownloadInvoicesAsCsvAsync(int year, int month, bool isUserLevel)
        {
            var adminClient = MainRpClientFactory.GetAdminClient();
            // The month is requested by its first day; a month outside 1 to 12 makes this
            // constructor throw ArgumentOutOfRangeException before the API is asked for anything.
            var firstDay = new DateTime(year, month, 1);
            // Both lists are cast to object so one loop serves either invoice type; the columns
            // below come from the matching type, so each property is read from the right class.
            IEnumerable<object> invoices = isUserLevel
                ? (await adminClient.GetBillingUserInvoicesForMonth(firstDay).ConfigureAwait(false)).Cast<object>()
                : (await adminClient.GetBillingInvoicesForMonth(firstDay).ConfigureAwait(false)).Cast<object>();

            // Only scalar properties become columns: primitives, enums, strings, decimals,
            // DateTimes and any Nullable<T>. Collections and nested objects are left out, and
            // columns follow the order reflection returns.
            var columns = (isUserLevel ? typeof(BillingUserInvoiceOut) : typeof(BillingInvoiceOut)).GetProperties()
                .Where(p => p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string)
                    || p.PropertyType == typeof(decimal) || p.PropertyType == typeof(DateTime)
                    || Nullable.GetUnderlyingType(p.PropertyType) != null)
                .ToList();
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", columns.Select(c => c.Name)));
            foreach (var invoice in invoices)
            {
                // Each value is formatted with the invariant culture, wrapped in double quotes,
                // and has inner quotes doubled, so Big "A" becomes "Big ""A""" and embedded commas
                // stay in one field; a null becomes an empty quoted field. Header names are not
                // quoted.
                csv.AppendLine(string.Join(",", columns.Select(c => "\"" + Convert.ToString(c.GetValue(invoice), CultureInfo.InvariantCulture)?.Replace("\"", "\"\"") + "\"")));
            }

            var result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(csv.ToString(), Encoding.UTF8, "text/csv") };
            // The month is padded to two digits, so month 3 gives a file name ending in -03.csv.
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = string.Format(CultureInfo.InvariantCulture, "Invoices-{0}-{1:00}.csv", year, month)
            };
            return result;
        }
    }
}

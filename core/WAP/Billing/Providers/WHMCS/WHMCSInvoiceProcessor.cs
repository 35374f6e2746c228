/*
 * Sends one billing invoice to WHMCS through a REST client and turns the outcome into a send
 * record. Process first checks for a zero total, then runs a fixed chain: find the client product
 * for the subscription, generate an invoice, fetch it, rewrite its dates and line items, and
 * trigger the invoice-created email. Each step blocks on its async call, sets a shared state label
 * passed by ref, and throws WHMCSInvoiceSendException on a bad response. Process catches
 * exceptions from the chain, so a failed step yields a record marked as an error instead of an
 * exception.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.WHMCS;
using SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts;
using SelbeLix.WAP.Billing.Common.WHMCS.DataContracts;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;

namespace SelbeLix.WAP.Billing.Providers.WHMCS
{
    public class WHMCSInvoiceProcessor : IBillingInvoiceProcessor
    {
        /// <summary>
        /// Connection settings; a new REST client is built from them on each Process call.
        /// </summary>
        readonly string _uri;
        readonly string _username;
        readonly string _password;
        /// <summary>
        /// Fallback offset, added to the current UTC time, used when the WHMCS product has no next
        /// due date.
        /// </summary>
        readonly TimeSpan _defaultDueTimeFromInvoiceDate;
        readonly bool _isUpdateInvoiceProductLineItemDescription;
        /// <summary>
        /// Stored as the inverse of the constructor's dispatch flag, so passing false for
        /// dispatching zero-amount invoices turns skipping on.
        /// </summary>
        readonly bool _isSkipZeroAmountInvoices;

        // By default WHMCS sends invoices as Unpaid. And the core Post Payment Handling does not support auto live payment capture.
        // This can be added later if needed. WHMCS supports gateways for this.
        readonly string _paymentMethod = string.Empty;

        public WHMCSInvoiceProcessor(
            string uri,
            string username,
            string password,
            TimeSpan dueTimeFromInvoiceDate,
            bool isUpdateInvoiceProductLineItemDescription,
            bool isDispatchInvoicesWithZeroAmount)
        {
            _uri = uri;
            _username = username;
            _password = password;
            _defaultDueTimeFromInvoiceDate = dueTimeFromInvoiceDate;
            _isUpdateInvoiceProductLineItemDescription = isUpdateInvoiceProductLineItemDescription;
            _isSkipZeroAmountInvoices = !isDispatchInvoicesWithZeroAmount;
        }

        /// <summary>
        /// Creation and attempt times share one UTC timestamp, and completion time is stamped
        /// separately on each outcome. additionalInfoJson must deserialize to WHMCSAdditionalInfo,
        /// whose ProductInstanceId serves as the WHMCS service id.
        /// </summary>
        public IBillingInvoiceSendData Process(
            IBillingInvoiceData invoice,
            ISubscriptionData subscription,
            string additionalInfoJson)
        {
            var client = new WHMCSRestClient(new Uri(_uri), _username, _password);
            var nowTime = DateTime.UtcNow;

            var sendInfo = new BillingInvoiceSendInfo()
            {
                InvoiceId = invoice.Id,
                InvoiceSendCreatedTime = nowTime,
                ExternalInvoiceProvider = typeof(WHMCSInvoiceProcessor).Name,
                SendAttemptedTime = nowTime
            };

            if (_isSkipZeroAmountInvoices)
            {
                // A total of exactly zero is skipped too: a 0.00 invoice returns SkippedSending
                // before any WHMCS call is made.
                if (invoice.GetCurrentInvoiceTotal() <= 0M)
                {
                    sendInfo.SendStatus = InvoiceSendStatusEnum.SkippedSending;
                    sendInfo.SendResultMessages = "Skipped sending due to Invoice amount being less than or equal to zero. Amount: " +
                        invoice.GetCurrentInvoiceTotal();
                    sendInfo.SendCompletedTime = DateTime.UtcNow;

                    return sendInfo;
                }
            }

            // Note: State should not be read or used. Is just for in case of any logs/errors. (Exceptions messagea are sufficient)
            // Should caputure/track each state variable change as state changes.
            var state = "Initial";
            // Stays "N/A" in the error text when the failure comes before an invoice is generated.
            var externalInvoiceId = "N/A";

            try
            {
                var additionalInfo = JsonConvert.DeserializeObject<WHMCSAdditionalInfo>(additionalInfoJson);
                // The product instance id from the additional info is used as the service id; the
                // account user id is passed only for the error message.
                var clientProduct = GetClientProduct(invoice, client, additionalInfo.ProductInstanceId, invoice.AccountUserId, ref state);

                // Generate an Invoice with the latest line items.
                externalInvoiceId = GenerateInvoice(client, sendInfo, clientProduct.ClientId, clientProduct.ServiceId, ref state);
                // Recorded right away so the record keeps the WHMCS id even if fetching, updating
                // or emailing fails afterwards.
                sendInfo.ExternalInvoiceResultId = externalInvoiceId;

                // Fetch the generated Invoice and update the line items with the usage invoice line items.
                var whmcsInvoice = FetchGeneratedInvoice(client, externalInvoiceId, ref state);
                // Must follow generation and fetch, because the update works on the fetched
                // invoice object.
                UpdateInvoiceWithActuals(invoice, subscription, client, clientProduct, sendInfo, whmcsInvoice, ref state);

                // Send Invoice Created email.
                SendInvoiceCreatedEmail(client, externalInvoiceId, ref state);

                // Reached only when every step has returned without throwing.
                sendInfo.SendStatus = InvoiceSendStatusEnum.SentSuccessfully;
                sendInfo.SendCompletedTime = DateTime.UtcNow;
                sendInfo.SendResultMessages = "Successfully sent Invoice. WHMCS Id: " + externalInvoiceId;
            }
            catch (Exception ex)
            {
                // The state label names the step that failed, e.g. "Generating Invoice".
                var message = string.Format(
                    "Error while at State: {0}\nMessage: {1}\nWHMCS Invoice Id: {2}\n",
                    state,
                    ex.Message,
                    externalInvoiceId);

                sendInfo.SendStatus = InvoiceSendStatusEnum.ErrorSending;
                sendInfo.SendResultMessages = message;
                // Wait wraps task failures in an AggregateException, so the full ToString keeps
                // inner details that the short message may lack.
                sendInfo.Exception = ex.ToString();

                var logMsg = string.Format(
                    "WHMCS Invoice Send Processor: Error/Exception while sending Invoice to WHMCS.\n{0}\nCloud Assert U&B Invoice Id: {1}\nUser Email Id: {2}\nSubscription Id: {3}\nException:\n{4}",
                    message,
                    invoice.Id,
                    invoice.AccountUserId,
                    invoice.SubscriptionId,
                    ex.ToString());

                // After logging, the errored record is returned rather than rethrown.
                Log.WriteError(this.GetType().Name, logMsg);
            }

            return sendInfo;
        }

        /// <summary>
        /// Looks up the WHMCS client by the invoice's account user id, throws if none is found, and
        /// copies the client's id into the send record.
        /// </summary>
        static Client FindClient(
            IBillingInvoiceData invoice,
            WHMCSRestClient client,
            BillingInvoiceSendInfo sendInfo,
            ref string state)
        {
            state = "Finding the Invoice's client";
            var getClientTask = client.GetClientAsync(invoice.AccountUserId);
            getClientTask.Wait();
            var clientData = getClientTask.Result;
            
            if (clientData == null)
            {
                throw new WHMCSInvoiceSendException("No WHMCS client user exists with email id: '" + invoice.AccountUserId + "'");
            }

            sendInfo.ExternalClientId = clientData.Id;

            return clientData;
        }

        /// <summary>
        /// Fetches the products for the service id and keeps the first whose custom fields match
        /// the invoice's subscription, as judged by the client's IsSubscriptionMatch. An empty list
        /// or no match throws.
        /// </summary>
        static ClientProduct GetClientProduct(
            IBillingInvoiceData invoice,
            WHMCSRestClient client,
            string serviceId,
            string clientEmail,
            ref string state)
        {
            state = "Finding the Client's WHCMS Product";
            var getClientProductTask = client.GetClientProductByServiceId(serviceId);
            getClientProductTask.Wait();
            var clientProduct = getClientProductTask.Result.FirstOrDefault(p => client.IsSubscriptionMatch(p.CustomFields, invoice.SubscriptionId));
            
            if (clientProduct == null)
            {
                throw new WHMCSInvoiceSendException(
                    string.Format(
                        "No matching Client Product found with ServiceId: {0}\nSubscription Id: {1}\nWAP User Id: {2}",
                        serviceId,
                        invoice.SubscriptionId,
                        clientEmail));
            }

            return clientProduct;
        }

        /// <summary>
        /// Asks WHMCS to generate an invoice for the client's service and returns the new id as
        /// text. A non-positive id fails through IsErrorResult even when the status is success.
        /// </summary>
        static string GenerateInvoice(
            WHMCSRestClient client,
            BillingInvoiceSendInfo sendInfo,
            string clientUserId,
            string serviceId,
            ref string state)
        {
            state = "Generating Invoice";
            var genInvoicesTask = client.GenerateInvoiceAsync(clientUserId, serviceId);
            genInvoicesTask.Wait();
            var genInvoicesResult = genInvoicesTask.Result;

            if (genInvoicesResult.IsErrorResult)
            {
                throw new WHMCSInvoiceSendException(genInvoicesResult.GetErrorMessage());
            }

            return genInvoicesResult.LatestInvoiceId.ToString();
        }

        /// <summary>
        /// Throws on a missing or unsuccessful response, and on any status other than exactly
        /// "Unpaid", compared case-sensitively.
        /// </summary>
        static WHMCSInvoice FetchGeneratedInvoice(
            WHMCSRestClient client,
            string whmcsInvoiceId,
            ref string state)
        {
            state = "Fetching generated Invoice from WHMCS";
            var getInvoiceTask = client.GetInvoiceAsync(whmcsInvoiceId);
            getInvoiceTask.Wait();
            var invoice = getInvoiceTask.Result;

            if (invoice == null || !invoice.IsSuccess)
            {
                throw new WHMCSInvoiceSendException(invoice == null ? "No Invoice returned for Invoice Id: " + whmcsInvoiceId : invoice.Message);
            }

            if (invoice.status != "Unpaid")
            {
                throw new WHMCSInvoiceSendException("Generated Invoice is not in Unpaid status. Status: " + invoice.status);
            }

            return invoice;
        }

        void UpdateInvoiceWithActuals(
            IBillingInvoiceData invoice,
            ISubscriptionData subscription,
            WHMCSRestClient client,
            ClientProduct ourProduct,
            BillingInvoiceSendInfo sendInfo,
            WHMCSInvoice whmcsInvoice,
            ref string state)
        {
            state = "Updating Invoice with actual line items.";
            var whmcsInvoiceId = whmcsInvoice.invoiceid;
            var invoiceStartDate = invoice.InvoiceStartTime;
            // Due date is the start of the next month's invoice. Use the WHMCS product's NextDueDate, as it should have been updaed by the WHMCS by any ad-hoc operations.
            var invoiceDate = invoiceStartDate.AddMonths(1);
            // NextDueDate comes from the product fetched in GetClientProduct; a blank or
            // whitespace value keeps the fallback below.
            var invoiceDueDateString = ourProduct.NextDueDate;
            var invoiceDueDate = DateTime.UtcNow + _defaultDueTimeFromInvoiceDate;

            if (!string.IsNullOrWhiteSpace(invoiceDueDateString))
            {
                // The text must be a four-digit year, month and day joined by dashes. Any other
                // shape throws FormatException, which Process records as an error.
                invoiceDueDate = DateTime.ParseExact(invoiceDueDateString, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            
            // Set Product Line item description related stuff.
            string newProdLineItemDesc = null;
            if (_isUpdateInvoiceProductLineItemDescription)
            {
                // Builds three lines: the product name, the subscription's plan name and the
                // subscription id. The description stays null when the option is off.
                var desc = "{0}\nPlan: {1}\nSubscription Id: {2}";
                var planName = subscription.SubscriptionName;
                newProdLineItemDesc = string.Format(desc, ourProduct.Name, planName, invoice.SubscriptionId);
            }

            // Update the Invoice
            var updateInvoiceTask = client.UpdateInvoiceAsync(
                whmcsInvoice,
                invoiceDate,
                invoiceDueDate,
                _paymentMethod,
                true,
                _isUpdateInvoiceProductLineItemDescription,
                newProdLineItemDesc,
                invoice);

            // The call passes the empty payment method, the description flag and text, and the
            // billing invoice whose usage items go onto the WHMCS invoice. Its result is then
            // checked through IsErrorResult.
            updateInvoiceTask.Wait();

            var updateResult = updateInvoiceTask.Result;

            if (updateResult.IsErrorResult)
            {
                throw new WHMCSInvoiceSendException(updateResult.GetErrorMessage());
            }
        }

        /// <summary>
        /// Triggers the email template named by InvoiceCreatedEmailName for the generated invoice,
        /// only after the update has succeeded. A failure throws with the server's message.
        /// </summary>
        static void SendInvoiceCreatedEmail(
            WHMCSRestClient client,
            string whmcsInvoiceId,
            ref string state)
        {
            state = "Updated Invoice. Sending Email.";

            var sendEmailTask = client.SendEmailAsync(
                WHMCSRestClient.InvoiceCreatedEmailName,
                whmcsInvoiceId);

            sendEmailTask.Wait();
            var sendEmailResult = sendEmailTask.Result;

            if (!sendEmailResult.IsSuccess)
            {
                throw new WHMCSInvoiceSendException(sendEmailResult.Message);
            }
        }
    }
}

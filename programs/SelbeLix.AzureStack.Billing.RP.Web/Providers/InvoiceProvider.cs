/*
 * Serves tenant invoice requests by passing them to a remote billing API and reshaping the results
 * into the provider's own models. The admin client is built once in the constructor. Each read of
 * the tenant client property builds a new client that carries the caller's principal name, taken
 * from the current HTTP request, so tenant calls must run while a request is active. Invoice reads
 * flow through ListInvoicesForSubscriptions and then MapToInvoiceModel. Payment, download and
 * app-setting calls go straight to the tenant client, and deletion is handed to
 * AdminInvoiceProvider.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web;

    using Microsoft.Azure.ResourceProvider.Common.Web.DataModel;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using SelbeLix.AzureStack.Billing.RP.Web.Common;

    using SelbeLix.WAP.Billing.ApiClient;
    using SelbeLix.WAP.Billing.Common;

    using SelbeLix.WAP.Billing.Common.DataContracts;
    using Microsoft.AzureStack.ResourceProvider.Contracts.Context;
    using System.Net.Http;

    internal class InvoiceProvider
    {
        /// <summary>
        /// Built once per provider with the configured endpoint and credentials, and unlike the
        /// tenant client it carries no user principal.
        /// </summary>
        private readonly SelbeLixBillingAdminClient adminClient;

        /// <summary>
        /// Each get builds a new client; HttpContext.Current must be non-null, so this only works
        /// on a thread serving a request.
        /// </summary>
        private SelbeLixBillingTenantClient TenantClient
        {
            get
            {
                Uri baseEndPointUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
                var headerUser = HttpContext.Current.Request.Headers.GetValues("x-ms-client-principal-name");
                // GetValues gives null when the header is absent, and then the client is built
                // with a null principal rather than failing here.
                string userPrincipal =
                    (headerUser != null) ? headerUser.FirstOrDefault() : null;

                return new SelbeLixBillingTenantClient(
                    baseEndPointUri,
                    BillingRpConfiguration.BillingMainRpEndpointUsername,
                    BillingRpConfiguration.BillingMainRpEndpointPassword,
                    userPrincipal);
            }
        }

        internal InvoiceProvider()
        {
            // The Uri constructor throws if the configured base address is malformed, so a bad
            // setting stops the provider from being created.
            Uri baseEndPointUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            this.adminClient = new SelbeLixBillingAdminClient(
                baseEndPointUri,
                BillingRpConfiguration.BillingMainRpEndpointUsername,
                BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        /// <summary>
        /// Makes no remote call; it wraps the given resource unchanged, so the caller gets back
        /// exactly what it sent.
        /// </summary>
        public async Task<CreatedOrUpdatedEntity<ResourceDefinition<GroupWideResourceIdentifier>>> CreateOrUpdateInvoiceAsync(string subscriptionId, string location, string name, ResourceDefinition<GroupWideResourceIdentifier> resource)
        {
            var createdOrUpdatedInvoice = new CreatedOrUpdatedEntity<ResourceDefinition<GroupWideResourceIdentifier>>
            {
                Value = resource
            };

            return createdOrUpdatedInvoice;
        }

        public async Task<InvoiceModel> GetInvoiceAsync(string subscriptionId, string userId, long invoiceId, List<string> subscriptionIds)
        {
            var billingInvoiceOuts = await this.TenantClient.ListInvoicesForSubscriptions(subscriptionId, userId, subscriptionIds);
            // The API returns every invoice for the listed subscriptions, and the first one whose
            // Id equals invoiceId is chosen.
            BillingInvoiceOut invoiceMain = billingInvoiceOuts.FirstOrDefault(x => x.Id == invoiceId);

            return MapToInvoiceModel(subscriptionId, userId, invoiceMain);
        }

        public async Task<List<InvoiceModel>> ListInvoicesAsync(string subscriptionId, string loggedInUserId, List<string> subscriptionIds)
        {
            List<BillingInvoiceOut> invoiceMains = await this.TenantClient.ListInvoicesForSubscriptions(subscriptionId, loggedInUserId, subscriptionIds);
            var invoiceList = new List<InvoiceModel>();

            // The comparison is ordinal and case-sensitive against the lowercased argument, so an
            // invoice is kept only if the API stores its id in lowercase; "ABC-1" as the argument
            // matches "abc-1" but not "Abc-1".
            foreach (var invoiceMain in 
                invoiceMains.Where(i => i.Subscription_Id == subscriptionId.ToLowerInvariant()))
            {
                var invoice = MapToInvoiceModel(subscriptionId, loggedInUserId, invoiceMain);                
                invoiceList.Add(invoice);
            }

            return invoiceList;
        }

        /// <summary>
        /// Subscription and user ids come from the caller's arguments, not from the invoice, and
        /// the header, footer and notes are fixed: empty text with the label "Notes".
        /// </summary>
        private static InvoiceModel MapToInvoiceModel(string subscriptionId, string loggedInUserId, BillingInvoiceOut invoiceMain)
        {
            // Map the invoice line items to InvoiceLineItemModel, and create the InvoiceModel to return
            var lineItemList = invoiceMain.LineItems.Select(x => new InvoiceLineItemModel(x)).ToList();

            var invoice = new InvoiceModel
            {
                Id = invoiceMain.Id,
                SubscriptionId = subscriptionId,
                UserId = loggedInUserId,
                CanTenantDownload = invoiceMain.CanTenantDownload,
                InvoiceStartTime = invoiceMain.InvoiceStartTime,
                InvoiceEndTime = invoiceMain.InvoiceEndTime,
                BillingPeriodString = invoiceMain.BillingPeriodString,
                InvoiceDueDate = invoiceMain.InvoiceDueDate,
                InvoiceDueDateString = invoiceMain.InvoiceDueDateString,
                PaymentStatus = invoiceMain.PaymentStatus,
                CurrencySymbol = invoiceMain.CurrencySymbol,
                ISOCurrencySymbol = invoiceMain.ISOCurrencySymbol,
                LineItems = lineItemList,
                HeaderContent = "",
                FooterContent = "",
                NotesDisplayName = "Notes",
                Notes = "",
            };
            return invoice;
        }

        /// <summary>
        /// The billing API keeps every invoice: refused as the admin's delete is.
        /// </summary>
        public Task DeleteInvoiceAsync(string subscriptionId, string locationName, string invoiceName)
        {
            return new AdminInvoiceProvider().DeleteInvoiceAsync(subscriptionId, locationName, invoiceName);
        }

        public async Task<InvoicePDF> DownloadInvoicesAsync(string subscriptionId, int invoiceId)
        {
            return await this.TenantClient.DownloadInvoiceAsync(subscriptionId, invoiceId);
        }

        public async Task<object> ListInvoicingHistoryForUser(string subscriptionId, string loggedInUserId)
        {
            // The first tenant subscription id, or null when there is none, decides whose invoice
            // history is read.
            string mainSubscriptionId = this.TenantClient.ListTenantSubscriptionIds(subscriptionId, loggedInUserId).ToList().FirstOrDefault();

            var userInvoices = new List<BillingInvoiceOut>();

            //// Invoice History
            var invoices = await this.TenantClient.ListInvoices(mainSubscriptionId, loggedInUserId);

            userInvoices.AddRange(invoices);

            // Invoices are grouped by their start month under the current culture's month names,
            // and the groups stay in the order they first appear. Two invoices starting in the
            // same month of 2025 form one group with year 25 (the year minus 2000), month such as
            // "Mar", and total equal to the sum of their FinalBillableAmount.
            return userInvoices
                .GroupBy(i => i.InvoiceStartTime.ToString("MMM yy"))
                .Select(i => new
                {
                    year = i.First().InvoiceStartTime.Year - 2000,
                    month = i.First().InvoiceStartTime.ToString("MMM"),
                    total = i.Sum(a => a.FinalBillableAmount)
                }
                ).ToList();
        }

        public async Task<StripePaymentInfoOut> PayInvoiceViaStripe(string subscriptionId, StripePaymentInfoIn stripePaymentInfoIn)
        {
            return await this.TenantClient.PayInvoiceViaStripe(subscriptionId, stripePaymentInfoIn);
        }

        public async Task<string> PayInvoiceViaStripeWithCreditCard(string subscriptionId, StripeCardOptionsInModel cardIn)
        {
            var cardToSend = new StripeCardOptionsIn();
            // The model's card values are copied into the API's StripeCardOptionsIn contract
            // before sending, so the web model never goes over the wire itself.
            DataMapper.Map(cardIn, cardToSend);
            return await this.TenantClient.PayInvoiceViaStripeWithCreditCard(subscriptionId, cardToSend);
        }

        public async Task<string> GetStripePublishableAPIKey(string subscriptionId)
        {
            // Read from the remote app settings under section "PaymentGateway", key
            // "StripePublishableKey", per subscription.
            return await this.TenantClient.GetAppSettingValue(subscriptionId, "PaymentGateway", "StripePublishableKey");
        }

        public async Task<bool> ShowPayInvoiceButton(string subscriptionId)
        {
            var shouldShow = await this.TenantClient.GetAppSettingValue(subscriptionId, "Features", "AllowTenantsToPayViaStripe");
            // The false argument is the fallback, so a missing or unparsable setting is meant to
            // hide the button.
            return StringExtenstions.TryParseBool(shouldShow, false);
        }

        public async Task MarkInvoiceAsInProgress(string subscriptionId, long invoiceId)
        {
            // Only the remote call is made; no local state changes.
            await this.TenantClient.MarkInvoiceAsInProgress(subscriptionId, invoiceId);
        }

        public async Task<string> GetBillingTenantUrl(string subscriptionId)
        {
            return await this.TenantClient.GetAppSettingValue(subscriptionId, "PaymentGateway", "BillingTenantExtUrl");
        }

        private static async Task<List<InvoiceModel>> GetSampleInvoiceModel(string subscriptionId, string loggedInUserId)
        {
            // The sample covers the current month: the start comes from today, the end is the
            // month's last day, and the due date falls 20 days after that end.
            var startT = DateTimeExtensions.GetDateTimeAtThisMonth(DateTime.Today);
            var endT = DateTimeExtensions.GetDateTimeForLastDayInThisMonth(DateTime.Today);

            var items = new Dictionary<string, decimal>();
            items.Add("Some line item 1", 20.3m);
            items.Add("Some line item 2", 12.6m);

            var invoice = new InvoiceModel
            {
                Id = 1,
                SubscriptionId = subscriptionId,
                UserId = loggedInUserId,
                InvoiceStartTime = startT,
                InvoiceEndTime = endT,
                InvoiceDueDate = endT.AddDays(20),
            };

            // Task.FromResult wraps a list that is already built, so awaiting it completes at once
            // with one invoice whose Id is 1.
            return await Task.FromResult(new List<InvoiceModel>() { invoice });
        }
    }
}

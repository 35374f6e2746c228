/*
 * Serves a tenant's billing data over Web API: cost estimates, invoice lists, a link to an invoice
 * at the external billing provider, and invoice PDFs. Collaborators arrive through Unity property
 * injection, and every action hands its real work to them. The subscriptions service decides which
 * subscription ids a user may see, and the invoice service then lists invoices for exactly those
 * ids. The two invoice-listing actions differ only in how that id set is built. The listing
 * actions cache their responses on the server for 100 seconds, so a new invoice can take that long
 * to appear.
 */
using SelbeLix.Billing.WAP.Services.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class TenantInvoicesController : BillingCommonApiController
    {
        /// <summary>
        /// Unity sets this after construction because of the [Dependency] attribute, so this and
        /// the other injected properties are still null inside a constructor.
        /// </summary>
        [Dependency]
        public IInvoiceService _usageService { get; set; }

        [Dependency]
        public IWhcmsProviderService _whmcsService { get; set; }

        [Dependency]
        public IPdfGeneratorService _pdfGeneratorService { get; set; }

        [Dependency]
        public ISubscriptionsService _subService { get; set; }

        /// <summary>
        /// Both paths are resolved under the web application's physical root each time a controller
        /// instance is created.
        /// </summary>
        public string PhantomJSToolFolderPath = Path.Combine(HttpRuntime.AppDomainAppPath, @"Tools\PhantomJS");
        public string AppDataFolderPath = Path.Combine(HttpRuntime.AppDomainAppPath, @"App_Data");


        /// <summary>
        /// The invoice service computes the whole estimate; this action adds no checks and returns
        /// its dictionary unchanged.
        /// </summary>
        [HttpPut]
        public Dictionary<long, List<CostEstimateOut>> GetCostEstimate(List<UsageRecordIn> input)
        {
            return _usageService.GetCostEstimate(input);
        }

        /// <summary>
        /// List Invoices
        /// </summary>
        /// <param name="userId">Logged in admin User Name from Access portal</param>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public IList<BillingInvoiceOut> ListInvoices(string userId)
        {
            // Gathers the user's own subscriptions together with those they co-administer, then
            // lets GetEligibleCoAdminSubsForTenant narrow that set, keeping only the subscription
            // ids.
            var userAndBCoAdminSubs = _subService.GetUAndBCoAdminSubscriptions(userId);
            var eligibleSubs = _subService.GetEligibleCoAdminSubsForTenant(userAndBCoAdminSubs).Select(s => s.SubscriptionID).ToList();

            using (var repo = GetBillingDbContext())
            {
                // The show-only flag is always false here; only ListInvoicesForSubscriptions can
                // pass true.
                return _usageService.GetInvoicesForTenant(userId, eligibleSubs, false);
            }
        }

        /// <summary>
        /// List Invoices for BCO Admin
        /// </summary>
        /// <param name="userId">Logged in admin User Name from Access portal</param>
        /// <param name="subscriptionIdList">Subscription ids to list invoices for</param>
        /// <param name="showOnlyForSubscriptions">show only for given subscriptions without eligible co admin</param>
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 100)]
        public IList<BillingInvoiceOut> ListInvoicesForSubscriptions(string userId, List<string> subscriptionIdList, bool showOnlyForSubscriptions = false)
        {
            List<string> eligibleSubs = new List<string>();
            // Requested ids are first narrowed to those valid for the logged-in user, so both
            // branches below start from that set.
            List<string> validSubs = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
            if (showOnlyForSubscriptions)
            {
                // Show-only mode uses the valid ids as they are, with no co-admin eligibility
                // filter.
                eligibleSubs = validSubs;
            }
            else
            {
                // Ids the user administers directly are removed, and only the rest go through the
                // co-admin eligibility filter. For example, with valid ids A, B and C and the user
                // as admin of A, only B and C are checked, so A is never in the list passed on.
                List<string> bAdminSubs = _subService.GetSubscriptions(s => s.AdminId == userId).Select(i => i.SubscriptionId).ToList();
                List<string> bcoUAdminSubs = validSubs.Except(bAdminSubs).ToList();
                eligibleSubs = _subService.GetEligibleCoAdminSubIdsForTenant(bcoUAdminSubs);
            }

            using (var repo = this.GetBillingDbContext())
            {
                return _usageService.GetInvoicesForTenant(userId, eligibleSubs, showOnlyForSubscriptions);
            }
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public IList<BillingUserInvoiceOut> ListUserInvoices(string userId)
        {
            using (var repo = GetBillingDbContext())
            {
                return this._usageService.GetUserInvoicesForTenant(userId);
            }
        }

        /// <summary>
        /// Get external link to invoice to be shown to user
        /// </summary>
        /// <param name="invoiceId">invoice id</param>
        [HttpGet]
        public TenantExternalInvoiceInfo GetExternalInvoiceLink(string subscriptionId, string invoiceId)
        {
            using (var repo = GetBillingDbContext())
            {
                var subscription = repo.GetSubscriptionById(subscriptionId);
                var tenantUsername = subscription.AdminId;
                // A link can only be made for a subscription that has an admin user name;
                // otherwise the request fails with this message.
                if (string.IsNullOrWhiteSpace(tenantUsername))
                {
                    throw new ApplicationException("Admin Email Id is not set for this subscription id. Please contact administrator.");                   
                }
                // Only a relative page path carrying the invoice id is built here; the provider
                // service turns it into an auto-login link for the subscription's admin account.
                var baseUrl = $"viewinvoice.php?id={invoiceId}";
                var link = _whmcsService.GetWHMCSAutoAuthLink(tenantUsername, baseUrl);
                return new TenantExternalInvoiceInfo() { ExternalProviderName = "WHMCS", InvoiceLink = link };
            }
        }

        [HttpGet]
        public InvoicePDF DownloadInvoice(string subscriptionId, Int64 invoiceId)
        {
            return _pdfGeneratorService.GenerateInvoicePDF(invoiceId);
        }

        [HttpGet]
        public InvoiceUserPDF DownloadUserInvoice(string subscriptionId, Int64 invoiceId)
        {
            return _pdfGeneratorService.GenerateUserInvoicePDF(invoiceId);
        }
    }
}

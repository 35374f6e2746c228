/*
 * Exposes admin invoice endpoints that mostly forward to a lazily built InvoiceService: cost
 * estimates, invoice and user-invoice updates, approvals, paid marking, listings and subscription
 * properties. PDF downloads go through a separate lazily built PdfGeneratorService, and external
 * invoice links go through a provider service. All three services are built from the same
 * RepoFactory on first use per controller instance. List endpoints are output cached on the
 * server. The update and paid-marking endpoints invalidate the matching ListInvoices or
 * ListUserInvoices cache so that edits show up in the next listing. Adding subscription properties
 * that include a VacService entry first runs a license quota check.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using WebAPI.OutputCache;


namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class AdminInvoicesController : BillingCommonApiController
    {
        /// <summary>
        /// Both folder paths are resolved once per controller instance under the application's root
        /// folder.
        /// </summary>
        public string PhantomJSToolFolderPath = Path.Combine(HttpRuntime.AppDomainAppPath, @"Tools\PhantomJS");
        public string AppDataFolderPath = Path.Combine(HttpRuntime.AppDomainAppPath, @"App_Data");

        /// <summary>
        /// Created on first use by the PDFGeneratorService property.
        /// </summary>
        private PdfGeneratorService _pdfGeneratorService;
        
        [HttpPut]
        public Dictionary<long, List<CostEstimateOut>> GetCostEstimate(List<UsageRecordIn> input)
        {
            // The whole input list goes to the service in one call. The result is keyed by long
            // values exactly as the service returns it.
            return InvoiceService.GetCostEstimate(input);
        }

        /// <summary>
        /// Updates the invoice.
        /// </summary>
        /// <param name="invoiceInfo">BillingInvoiceUpdateIn</param>
        [HttpPost]
        [InvalidateCacheOutput("ListInvoices")]
        public void UpdateInvoice(BillingInvoiceUpdateIn invoiceInfo)
        {
            // After this call, the InvalidateCacheOutput attribute drops cached ListInvoices
            // responses, so the next listing reflects the change.
            InvoiceService.UpdateInvoice(invoiceInfo);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListInvoices")]
        public void UpdateInvoiceLineItems(BillingInvoiceUpdateIn invoiceInfo)
        {
            // Clears the same ListInvoices cache as UpdateInvoice, because line-item edits change
            // the listed invoices too.
            InvoiceService.UpdateInvoiceLineItems(invoiceInfo);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListUserInvoices")]
        public void UpdateUserInvoice(BillingUserInvoiceUpdateIn invoiceInfo)
        {
            // Invalidates the ListUserInvoices cache, the user-invoice counterpart of
            // ListInvoices.
            InvoiceService.UpdateUserInvoice(invoiceInfo);
        }

        [HttpPost]
        public void ApproveInvoices([FromBody] long[] invoiceIds)
        {
            // The id array is bound from the request body and passed to the service in a single
            // call.
            InvoiceService.ApproveInvoices(invoiceIds);
        }

        [HttpPost]
        public void ApproveUserInvoices([FromBody] long[] invoiceIds)
        {
            InvoiceService.ApproveUserInvoices(invoiceIds);
        }

        [HttpPost]
        public void ApproveInvoice([FromBody] long invoiceId)
        {
            InvoiceService.ApproveInvoice(invoiceId);
        }

        [HttpPost]
        public void ApproveUserInvoice([FromBody] long invoiceId)
        {
            InvoiceService.ApproveUserInvoice(invoiceId);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListInvoices")]
        public void MarkInvoiceAsPaid([FromBody] long invoiceId)
        {
            InvoiceService.MarkInvoiceAsPaid(invoiceId);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListUserInvoices")]
        public void MarkUserInvoiceAsPaid([FromBody] long invoiceId)
        {
            InvoiceService.MarkUserInvoiceAsPaid(invoiceId);
        }

        [HttpGet]
        public IList<BillingInvoiceOut> GetUnProcessedBillingInvoices()
        {
            // This is equivalent to calling GetInvoices with isSendAllInvoices set to false.
            return InvoiceService.GetInvoices(false);
        }

        [HttpGet]
        public IList<BillingInvoiceOut> GetInvoices(bool isSendAllInvoices)
        {
            return InvoiceService.GetInvoices(isSendAllInvoices);
        }

        [HttpGet]
        public IList<BillingInvoiceOut> GetBillingInvoicesForMonth(DateTime month)
        {
            return InvoiceService.GetBillingInvoicesForMonth(month);
        }

        [HttpGet]
        public IList<BillingUserInvoiceOut> GetBillingUserInvoicesForMonth(DateTime month)
        {
            return InvoiceService.GetBillingUserInvoicesForMonth(month);
        }

        /// <summary>
        /// Used to insert csv column names into csv file for invoices
        /// </summary>        
        [HttpGet]
        public IEnumerable<string> GetCsvColumnOrderForAllInvoices()
        {
            using (var db = GetBillingDbContext())
            {
                // Header names for the all-invoices CSV come from database configuration.
                return db.GetCsvColumnOrderForInvoice();
            }
        }

        /// <summary>
        /// Used to get availablbe invoice cycles
        /// </summary>   
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public IEnumerable<InvoiceCyclePeriod> GetInvoiceCycles()
        {
            using (var db = GetBillingDbContext())
            {
                var invoiceRepo = new BillingInvoicesRepository(db);
                // The oldest and newest invoice dates bound the cycle list, and every month
                // between them, both ends included, becomes one cycle.
                var datesRange = invoiceRepo.GetMaxAndMinDatesInInvoiceHistory();
                var start = datesRange.MinDate;
                var end = datesRange.MaxDate;
                // Each month's first day maps to a cycle ending on that month's last day. ToList
                // runs the projection before the context is disposed, and the response is cached
                // for 300 seconds.
                return BillingDbContext.GetMonthsInBetweenInclusive(start, end).Select(startDayOfMonth => new InvoiceCyclePeriod()
                {
                    StartDate = startDayOfMonth.ConsiderAsUtcTime(),
                    EndDate = startDayOfMonth.GetDateTimeForLastDayInThisMonth().ConsiderAsUtcTime()
                }).ToList();
            }
        }

        /// <summary>
        /// used to get the default csv settings which was specified in database while creating smtp settings
        /// </summary>              
        [HttpGet]
        public DefaultCsvSettingsOut GetDefaultCsvSettings()
        {
            using (var db = GetBillingDbContext())
            {
                return db.GetDefaultCsvSettings();
            }
        }

        #region WHMCS related Implementation

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public IList<BillingInvoiceOut> ListInvoices([FromUri] InvoiceFilterInput filter)
        {
            // Cached for 100 seconds. UpdateInvoice, UpdateInvoiceLineItems and MarkInvoiceAsPaid
            // clear this cache.
            return InvoiceService.ListInvoices(filter);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public IList<BillingUserInvoiceOut> ListUserInvoices([FromUri] InvoiceFilterInput filter)
        {
            // Cached for 100 seconds and cleared by UpdateUserInvoice and MarkUserInvoiceAsPaid.
            return InvoiceService.ListUserInvoices(filter);
        }

        [HttpGet]
        public TenantExternalInvoiceInfo GetTenantExternalInvoiceLink(string emailId, string invoiceId)
        {
            // Goto invoice in WHMCS
            var gotoInvoice = string.Format("viewinvoice.php?id={0}", invoiceId);
            // The relative invoice page and the email go to the provider service. The link it
            // returns is tagged with the provider name below.
            var link = WHMCSService.GetWHMCSAutoAuthLink(emailId, gotoInvoice);
            var externalInvoiceinfo = new TenantExternalInvoiceInfo()
            {
                ExternalProviderName = "WHMCS",
                InvoiceLink = link
            };

            return externalInvoiceinfo;
        }

        #endregion

        /// <summary>
        /// Built from RepoFactory on first access, then reused by both PDF download endpoints.
        /// </summary>
        private PdfGeneratorService PDFGeneratorService
        {
            get
            {
                if (_pdfGeneratorService == null)
                {
                    _pdfGeneratorService = new PdfGeneratorService(RepoFactory);
                }
                return _pdfGeneratorService;
            }
        }

        [HttpGet]
        public InvoicePDF DownloadInvoice(long invoiceId)
        {
            return PDFGeneratorService.GenerateInvoicePDF(invoiceId);

        }

        [HttpGet]
        public InvoiceUserPDF DownloadUserInvoice(long invoiceId)
        {
            return PDFGeneratorService.GenerateUserInvoicePDF(invoiceId);

        }
        /// <summary>
        /// Used to fetch Subscription data accross all provider 
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 500)]
        public List<SubscriptionInfo> GetSubscriptionsDataForCurrentMonth()
        {
            // Cached for 500 seconds, the longest span in this controller, so new subscriptions
            // can take that long to appear.
            return InvoiceService.GetSubscriptionsDataForCurrentMonth();
        }

        /// <summary>
        /// Returns Invoice csv columns name as per provider configuration in SelbeLix database            
        /// </summary>        
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public string GetInvoiceCsvColumnsName()
        {
            return InvoiceService.GetInvoiceCsvColumnsName();
        }

        /// <summary>
        /// Adds the Subscription Properties
        /// </summary>
        /// <param name="input">SubscriptionPropertiesIn</param>
        [HttpPost]
        [InvalidateCacheOutput("GetSubscriptionPropertiesWithExclusiveCredits", typeof(ExclusiveSubscriptionCreditsController))]
        public void AddSubscriptionProperties(SubscriptionPropertiesIn input)
        {
            // Only property sets containing a VacService key trigger the quota check; all others
            // go straight to the service.
            if (input.CustomSubscriptionProperties.ContainsKey("VacService"))
            {
                ValidateVacSubscriptionsLicenseQuota();
            }
            InvoiceService.AddSubscriptionProperties(input);
        }

        private void ValidateVacSubscriptionsLicenseQuota()
        {
            var activeVacSubscriptionsCount = InvoiceService.GetVacSubscriptionsCount();
            // Checks the quota against the count the new subscription would produce, so with 4
            // active subscriptions the check is made for 5. It runs before the properties are
            // saved.
            BillingLicenseManager.CheckVacSubscriptionsQuota(activeVacSubscriptionsCount + 1);
        }

        /// <summary>
        /// This method returns the provider names
        /// </summary>
        /// <returns>List of provider names</returns>
        [HttpGet]
        public List<string> GetProviderNames()
        {
            return InvoiceService.GetProviderNames();
        }

        /// <summary>
        /// Built on first access; the backing field is declared below, next to the provider service
        /// field.
        /// </summary>
        private InvoiceService InvoiceService
        {
            get
            {
                if (_invoiceService == null)
                {
                    _invoiceService = new InvoiceService(RepoFactory);
                }
                return _invoiceService;
            }
        }

        private WhmcsProviderService _whmcsService;
        private InvoiceService _invoiceService;

        /// <summary>
        /// Uses the same lazy pattern as the other service properties, and only
        /// GetTenantExternalInvoiceLink uses it.
        /// </summary>
        private WhmcsProviderService WHMCSService
        {
            get
            {
                if (_whmcsService == null)
                {
                    _whmcsService = new WhmcsProviderService(RepoFactory);
                }
                return _whmcsService;
            }
        }
    }
}

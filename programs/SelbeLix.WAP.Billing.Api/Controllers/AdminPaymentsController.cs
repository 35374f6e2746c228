/*
 * Exposes admin-side payment endpoints that delegate to PaymentsControllerHelper using the
 * CyberSource gateway and fixed admin identity values. The constructor builds the payment,
 * payment-profile and invoice services from RepoFactory. Failures during that setup are logged
 * rather than thrown, so the action methods then run with null services.
 */
using WebAPI.OutputCache;
using SelbeLix.Payment.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using SelbeLix.Billing.WAP.Services;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class AdminPaymentsController : BillingCommonApiController
    {
        /// <summary>
        /// Gateway name passed to every PaymentsControllerHelper call, so the definition and
        /// posting endpoints both go through the same provider.
        /// </summary>
        const string CyberSourcePaymentGateway = "CyberSource";

        TenantPaymentProfileService _paymentProfileService;
        TenantPaymentService _paymentService;
        InvoiceService _usageService;

        public AdminPaymentsController()
        {
            Init();
        }

        /// <summary>
        /// Skips setup once _paymentProfileService is set. On an exception the fields assigned
        /// before the failure keep their values and the rest stay null.
        /// </summary>
        private void Init()
        {
            if (_paymentProfileService != null)
                return;

            try
            {
                _paymentProfileService = new TenantPaymentProfileService(RepoFactory);
                _paymentService = new TenantPaymentService(RepoFactory, RepoFactory);
                _usageService = new InvoiceService(RepoFactory);
            }
            catch (Exception ex)
            {
                Log.WriteError(this.GetType().Name, "DB Initialization error: {0}", ex.ToString());
            }
        }

        [HttpGet]
        public TenantPaymentCreateDefn GetTenantPaymentDefinition(string userId, long invoiceId, string ipAddress)
        {
            // A fixed admin identifier is passed along with the "Admin" role string in place of a
            // value taken from the request.
            string adminId = "admin@admin";
            return PaymentsControllerHelper.GetTenantPaymentCreateDefn(userId, invoiceId, CyberSourcePaymentGateway, RepoFactory, _paymentService, ipAddress, adminId, "Admin");
        }

        // POST api/<controller>
        [HttpPost]
        [InvalidateCacheOutput("ListInvoices", typeof(TenantInvoicesController))]
        [InvalidateCacheOutput("ListInvoices", typeof(AdminInvoicesController))]
        public InvoicePaymentResultOut PostPayment(TenantPaymentProfileCreatePostBack input)
        {
            // A successful payment changes invoice state, so the ListInvoices output caches of
            // both the tenant and admin invoice controllers are invalidated.
            return PaymentsControllerHelper.PostPayment(input, CyberSourcePaymentGateway, RepoFactory, _paymentService, "Admin");
        }

        [HttpPost]
        public BillingInvoiceOut GetInvoiceById([FromBody] long invoiceId)
        {
            return _usageService.GetInvoiceById(invoiceId);
        }
    }
}

/*
 * Pairs an invoice payment result from the billing service with a portal URL. Both are settable
 * properties, filled by the two-argument constructor or one at a time after the empty one.
 */
namespace SelbeLix.WAP.Billing.Extensions.Tenant.Models
{
    public class InvoicePaymentResponseModel
    {
        public SelbeLix.WAP.Billing.Common.DataContracts.InvoicePaymentResultOut ServiceResult { get; set; }
        public string PortalURL { get; set; }

        public InvoicePaymentResponseModel()
        {

        }
        public InvoicePaymentResponseModel(SelbeLix.WAP.Billing.Common.DataContracts.InvoicePaymentResultOut serviceResult, string portalUrl)
        {
            ServiceResult = serviceResult;
            PortalURL = portalUrl;
        }
    }
}

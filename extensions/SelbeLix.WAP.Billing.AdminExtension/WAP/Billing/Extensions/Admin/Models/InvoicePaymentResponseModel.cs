/*
 * Pairs an invoice payment result from the service with a portal URL; the parameterless
 * constructor leaves both null, and the other sets both as given.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Models
{
    public class InvoicePaymentResponseModel
    {
        public InvoicePaymentResultOut ServiceResult { get; set; }

        public string PortalURL { get; set; }

        public InvoicePaymentResponseModel()
        {
        }

        public InvoicePaymentResponseModel(InvoicePaymentResultOut serviceResult, string portalUrl)
        {
            ServiceResult = serviceResult;
            PortalURL = portalUrl;
        }
    }
}

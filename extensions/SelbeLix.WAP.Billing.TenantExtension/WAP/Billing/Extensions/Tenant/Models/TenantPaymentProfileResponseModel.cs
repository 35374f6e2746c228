/*
 * Pairs a payment profile result from the billing service with a portal URL. Both are settable
 * properties, filled by the two-argument constructor or one at a time after the empty one.
 */
namespace SelbeLix.WAP.Billing.Extensions.Tenant.Models
{
    public class TenantPaymentProfileResponseModel
    {
        public SelbeLix.WAP.Billing.Common.DataContracts.PaymentServiceResultOut ServiceResult { get; set; }
        public string PortalURL { get; set; }

        public TenantPaymentProfileResponseModel()
        {

        }
        public TenantPaymentProfileResponseModel(SelbeLix.WAP.Billing.Common.DataContracts.PaymentServiceResultOut serviceResult, string portalUrl)
        {
            ServiceResult = serviceResult;
            PortalURL = portalUrl;
        }
    }
}

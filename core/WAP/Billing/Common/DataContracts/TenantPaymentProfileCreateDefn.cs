/*
 * Payment profile wizard definition as JSON text, with its post URL.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class TenantPaymentProfileCreateDefn
    {
        public string WizardJson { get; set; }
        public string PostUrl { get; set; }
    }
}

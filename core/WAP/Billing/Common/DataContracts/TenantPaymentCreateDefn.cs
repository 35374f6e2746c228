/*
 * Payment wizard definition as JSON text, with the URL to post to.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class TenantPaymentCreateDefn
    {
        public string WizardJson { get; set; }
        public string PostUrl { get; set; }
    }
}

/*
 * Adds display properties to MeteredResourcePricing: id and name are both Id as text, and
 * displayName joins provider and resource with " - ". Type is a fixed string, and
 * ProviderServiceType splits provider and service with an HTML <br>.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class MeteredResourcePricingOut : MeteredResourcePricing
    {
        public string id
        {
            get { return this.Id.ToString(); }
        }

        public string name
        {
            get { return this.id; }
        }

        public string displayName
        {
            get { return this.ProviderName + " - " + this.MeteredResourceName; }
        }

        public string Type
        {
            get { return "SelbeLixBillingMeteredPricing"; }
        }

        public string ProviderServiceType
        {
            get { return string.Format("{0}<br>{1}", this.ProviderName, this.ServiceType); }
        }
    }
}

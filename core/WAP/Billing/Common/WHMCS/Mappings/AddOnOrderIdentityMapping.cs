/*
 * Links an add-on order, keyed by subscription, add-on and instance ids joined with a pipe, to an
 * external id.
 */
namespace SelbeLix.WAP.Billing.Common.WHMCS.Mappings
{
    public class AddOnOrderIdentityMapping : IdentityMapping
    {
        protected AddOnOrderIdentityMapping()
            : base()
        { }

        public AddOnOrderIdentityMapping(string subscriptionId, string addOnId, string instanceId)
            : base(subscriptionId, addOnId, instanceId)
        { }

        public string ExternalId { get; set; }
    }
}

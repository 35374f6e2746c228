/*
 * Keys an accepted add-on order like an add-on order, but the mapping context stores it in its own
 * AcceptedAddOnOrders table.
 */
namespace SelbeLix.WAP.Billing.Common.WHMCS.Mappings
{
    public class AcceptedAddOnOrderIdentityMapping : AddOnOrderIdentityMapping
    {
        protected AcceptedAddOnOrderIdentityMapping()
            : base()
        {
        }

        public AcceptedAddOnOrderIdentityMapping(string subscriptionId, string addOnId, string instanceId)
            : base(subscriptionId, addOnId, instanceId)
        {
        }
    }
}

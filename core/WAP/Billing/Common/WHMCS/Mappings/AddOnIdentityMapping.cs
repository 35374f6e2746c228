/*
 * Links an add-on id, used as the key, to an external id, stored in the AddOns table.
 */
namespace SelbeLix.WAP.Billing.Common.WHMCS.Mappings
{
    public class AddOnIdentityMapping : IdentityMapping
    {
        private AddOnIdentityMapping()
            : base()
        { }

        public AddOnIdentityMapping(string addOnId)
            : base(addOnId)
        { }

        public string ExternalId { get; set; }
    }
}

namespace SelbeLix.WAP.Billing.Common.WHMCS.Mappings
{
    /// <summary>
    /// Keyed by email, so users whose emails differ only in case get separate keys.
    /// </summary>
    public class UserIdentityMapping : IdentityMapping
    {
        private UserIdentityMapping()
            : base()
        { }

        public UserIdentityMapping(string email)
            : base(email)
        { }

        public string ExternalId { get; set; }
    }
}

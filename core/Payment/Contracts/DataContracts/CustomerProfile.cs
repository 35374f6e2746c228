using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Infra.Operations.Common.Helpers;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    /// <summary>
    /// The tenant's billing details, filled by name from the tenant's basic profile.
    /// </summary>
    public class CustomerProfile : ICustomerProfile
    {
        public long Id { get; set; }

        public string UserId { get; set; }

        public string BillingFirstName { get; set; }

        public string BillingLastName { get; set; }

        public string BillingCompany { get; set; }

        public string BillingAddress1 { get; set; }

        public string BillingAddress2 { get; set; }

        public string BillingCity { get; set; }

        public string BillingState { get; set; }

        public string BillingPostalCode { get; set; }

        public string BillingCountryCode { get; set; }

        public string BillingPhoneNumber { get; set; }

        public string BillingEmailAddress { get; set; }

        public CustomerProfile()
        {
        }

        /// <summary>
        /// Gateway profile types are built by wrapping the incoming profile.
        /// </summary>
        public CustomerProfile(ICustomerProfile profile)
        {
            DataMapper.Map(profile, this);
        }
    }
}

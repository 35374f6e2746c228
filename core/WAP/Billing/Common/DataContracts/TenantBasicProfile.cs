/*
 * Tenant billing profile with billing and shipping contact details, currency, signup state and
 * audit fields, serving as both ITenantBasicProfile and ITenantBasicProfileIn. It can be built
 * from a TenantBasicProfileIn or from any ITenantBasicProfile. Built from an ITenantBasicProfile,
 * it also wraps that profile's billing and shipping countries in CountryOut objects.
 * GetBillingCountry and GetShippingCountry return those objects, so the countries carry over from
 * one implementation to another.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using SelbeLix.WAP.Billing.Common.Contracts;
    using System;

    public class TenantBasicProfile : ITenantBasicProfile, ITenantBasicProfileIn
    {
        public long Id { get; set; }
        public string UserId { get; set; }
        public bool IsInvoiceManual { get; set; }
        public string BillingFirstName { get; set; }
        public string BillingLastName { get; set; }
        public string BillingCompany { get; set; }
        public string BillingAddress1 { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingPostalCode { get; set; }
        /// <summary>
        /// The billing country id is a plain long and always holds a value, 0 when unset, while
        /// ShippingCountryId below is nullable and may be absent.
        /// </summary>
        public long BillingCountryId { get; set; }
        public string BillingPhoneNumber { get; set; }
        public string BillingFaxNumber { get; set; }
        public string BillingEmailAddress { get; set; }
        public string CurrencyCode { get; set; }
        public string ShippingFirstName { get; set; }
        public string ShippingLastName { get; set; }
        public string ShippingCompany { get; set; }
        public string ShippingAddress1 { get; set; }
        public string ShippingAddress2 { get; set; }
        public string ShippingCity { get; set; }
        public string ShippingState { get; set; }
        public string ShippingPostalCode { get; set; }
        public long? ShippingCountryId { get; set; }
        public string ShippingPhoneNumber { get; set; }
        public string ShippingEmailAddress { get; set; }
        public string ReferredBy { get; set; }
        public string SignupStateString { get; set; }
        public TenantSignupStateEnum SignupState { get; set; }
        public string CreatedBy { get; set; }
        public string LastUpdatedBy { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? SignupDate { get; set; }

        /// <summary>
        /// Formats the signup time as year-month-day and 24-hour time, so 9:05 in the evening shows
        /// as 21:05; with no signup date it returns "-".
        /// </summary>
        public string SignupDateString
        {
            get
            {
                if (this.SignupDate.HasValue)
                {
                    return this.SignupDate.Value.ToString("yyyy-MM-dd HH:mm");
                }

                return "-";
            }
        }

        public DateTime? LastUpdated { get; set; }
        public CountryOut BillingCountry { get; set; }
        public CountryOut ShippingCountry { get; set; }

        public TenantBasicProfile()
        {
        }

        /// <summary>
        /// Uses only DataMapper.Map, so this constructor itself sets neither BillingCountry nor
        /// ShippingCountry.
        /// </summary>
        public TenantBasicProfile(TenantBasicProfileIn data)
        {
            DataMapper.Map<TenantBasicProfileIn, TenantBasicProfile>(data, this);
        }

        /// <summary>
        /// Maps the plain fields, then asks the source for its countries; a null country leaves the
        /// matching property null instead of being wrapped.
        /// </summary>
        public TenantBasicProfile(ITenantBasicProfile data)
        {
            DataMapper.Map<ITenantBasicProfile, TenantBasicProfile>(data, this);

            ICountryData billingCountry = data.GetBillingCountry();
            if (billingCountry != null)
            {
                this.BillingCountry = new CountryOut(billingCountry);
            }

            ICountryData shippingCountry = data.GetShippingCountry();
            if (shippingCountry != null)
            {
                this.ShippingCountry = new CountryOut(shippingCountry);
            }
        }

        /// <summary>
        /// Returns the CountryOut set by the constructor or later, typed as ICountryData, or null
        /// when none was given.
        /// </summary>
        public ICountryData GetBillingCountry()
        {
            return this.BillingCountry;
        }

        public ICountryData GetShippingCountry()
        {
            return this.ShippingCountry;
        }
    }
}

/*
 * Full tenant profile: the billing, shipping, referral and audit fields of ITenantBasicProfileIn,
 * redeclared here, plus signup state and date, created and updated times, and billing and shipping
 * country lookups.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ITenantBasicProfile : ITenantBasicProfileIn
    {
        /// <summary>
        /// Id through LastUpdatedBy repeat base members with the same types, which hides them. One
        /// public property in an implementing class satisfies both interfaces, but explicit
        /// implementations need one per interface. BillingFaxNumber is not repeated here and is
        /// still inherited.
        /// </summary>
        Int64 Id { get; set; }

        System.String UserId { get; set; }

        Boolean IsInvoiceManual { get; set; }
        
        System.String BillingFirstName { get; set; }

        System.String BillingLastName { get; set; }

        System.String BillingCompany { get; set; }

        System.String BillingAddress1 { get; set; }

        System.String BillingAddress2 { get; set; }

        System.String BillingCity { get; set; }

        System.String BillingState { get; set; }

        System.String BillingPostalCode { get; set; }

        /// <summary>
        /// BillingCountryId is a non-nullable Int64, while ShippingCountryId is nullable, so a
        /// profile can lack a shipping country.
        /// </summary>
        Int64 BillingCountryId { get; set; }

        System.String BillingPhoneNumber { get; set; }

        System.String BillingEmailAddress { get; set; }

        System.String CurrencyCode { get; set; }

        System.String ShippingFirstName { get; set; }

        System.String ShippingLastName { get; set; }

        System.String ShippingCompany { get; set; }

        System.String ShippingAddress1 { get; set; }

        System.String ShippingAddress2 { get; set; }

        System.String ShippingCity { get; set; }

        System.String ShippingState { get; set; }

        System.String ShippingPostalCode { get; set; }

        System.Nullable<Int64> ShippingCountryId { get; set; }

        System.String ShippingPhoneNumber { get; set; }

        System.String ShippingEmailAddress { get; set; }

        System.String ReferredBy { get; set; }

        /// <summary>
        /// SignupState exists both as an enum and as a string, and nothing declared here ties the
        /// two setters together.
        /// </summary>
        TenantSignupStateEnum SignupState { get; set; }
        
        System.String SignupStateString { get; set; }

        System.Nullable<DateTime> SignupDate { get; set; }

        System.Nullable<DateTime> Created { get; set; }

        System.String CreatedBy { get; set; }

        System.Nullable<DateTime> LastUpdated { get; set; }

        System.String LastUpdatedBy { get; set; }

        /// <summary>
        /// The countries are reached through methods, next to the Int64 country ids, rather than
        /// through settable properties.
        /// </summary>
        ICountryData GetBillingCountry();
        
        ICountryData GetShippingCountry();
    }
}

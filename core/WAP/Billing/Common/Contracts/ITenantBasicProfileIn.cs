/*
 * Input shape of a tenant profile: the owner user id and a manual invoice flag, plus billing and
 * shipping names, companies, addresses, contacts and country ids. It also holds a currency code, a
 * referral, and who created or last updated it.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ITenantBasicProfileIn
    {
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

        Int64 BillingCountryId { get; set; }

        System.String BillingPhoneNumber { get; set; }
        
        /// <summary>
        /// BillingFaxNumber is declared only here; ITenantBasicProfile inherits it without
        /// redeclaring it.
        /// </summary>
        System.String BillingFaxNumber { get; set; }
        
        System.String BillingEmailAddress { get; set; }

        /// <summary>
        /// CurrencyCode is a free string, and no type here ties it to a list of currencies.
        /// </summary>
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
        /// Only the creator and last updater names are part of the input. The matching times appear
        /// on ITenantBasicProfile.
        /// </summary>
        System.String CreatedBy { get; set; }

        System.String LastUpdatedBy { get; set; }
    }
}

/*
 * Outbound portal model for a CSP customer profile, covering partner and commerce ids, contact and
 * address fields, the linked WAP user, the status and the signup state. It can be filled from a
 * CspCustomerProfileOut contract through DataMapper. It also adds read-only display members that
 * are computed from the stored values.
 */
using SelbeLix.Csp.Common.Models;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(CspCustomerProfileOutModel),
    "BillingExtension.DataModels")]
    public class CspCustomerProfileOutModel
    {
        public string SubscriptionId { get; set; }
        public bool? AllowDelegatedAccess { get; set; }
        public string AssociatedPartnerId { get; set; }
        public string CommerceId { get; set; }
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string TenantId { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public string Language { get; set; }
        public string Culture { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// Joins first name and tenant id, e.g. "A" and "T" give "A - T"; a null part counts as
        /// empty text, giving " - T".
        /// </summary>
        public string displayName { get { return FirstName + " - " + TenantId; } }
        public string WapUserId { get; set; }
        public string Status { get; set; }
        public TenantSignupStateEnum SignupState { get; set; }
        /// <summary>
        /// Enum name of SignupState, recomputed on each read; a value with no defined name prints
        /// as its number.
        /// </summary>
        public string SignupStateString { get { return SignupState.ToString(); } }
        public string Type
        {
            get
            {
                // Constant tag that is identical for every instance and depends on no field.
                return "CspCustomerProfile";
            }
        }
        public CspCustomerProfileOutModel() { }
        public CspCustomerProfileOutModel(CspCustomerProfileOut input)
        {
            // Fills this instance from the contract via DataMapper; the computed display members
            // need no copying because they derive from the mapped fields.
            DataMapper.Map(input, this);
        }
    }
}

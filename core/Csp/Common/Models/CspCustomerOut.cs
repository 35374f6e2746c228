/*
 * A CSP customer with its partner link, a delegated-access flag that may be null, and nested
 * billing profile, company profile and user credentials, any of which may be null.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerOut
    {
        public string Id { get; set; }
        public string CommerceId { get; set; }
        public string AssociatedPartnerId { get; set; }
        public bool? AllowedDelegatedAccess { get; set; }
        public string RelationshipToPartner { get; set; }
        public CspBillingProfileOut BillingProfile { get; set; }
        public CspCompanyProfileOut CompanyProfile { get; set; }
        public CspUserCredentials UserCredentials { get; set; }
    }
}

/*
 * One CSP customer as a single flat record. It carries the fields that CspCustomerOut spreads over
 * its nested billing profile, company profile and address, plus the billing subscription and WAP
 * user named below.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerProfileOut
    {
        /// <summary>
        /// This property is named AllowDelegatedAccess, while CspCustomerOut names it
        /// AllowedDelegatedAccess. Any code that copies between the two types has to map these
        /// names explicitly.
        /// </summary>
        public bool? AllowDelegatedAccess { get; set; }
        public string AssociatedPartnerId { get; set; }
        public string CommerceId { get; set; }
        public string Id { get; set; }
        public string CompanyName { get; set; }
        public string Domain { get; set; }
        public string TenantId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Language { get; set; }
        public string Culture { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        // The billing subscription and WAP user the customer belongs to (GeneralTasksProcessor).
        public string SubscriptionId { get; set; }
        public string WapUserId { get; set; }
    }
}

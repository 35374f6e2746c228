/*
 * Carries one customer's company, contact, address, identifier and credential fields as settable
 * properties in a single flat object with no logic, so it can be filled field by field and passed
 * on whole.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    /// <summary>
    /// A new or existing CSP customer as the client sends it: company, billing contact and address in one flat model.
    /// </summary>
    public class CspCustomerIn
    {
        /// <summary>
        /// Each string property stays null until set; nothing here checks or defaults its value.
        /// </summary>
        public string SubscriptionId { get; set; }
        public string WapUserId { get; set; }
        public string ExistingCustomerId { get; set; }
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
        /// <summary>
        /// The one non-string member, a separate credentials object, also null unless assigned.
        /// </summary>
        public CspUserCredentials UserCredentials { get; set; }
    }
}

/*
 * Input for a user in a CSP customer tenant. It gives the subscription, customer profile and
 * tenant the user belongs to, plus the name, alias, password and usage location.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerUserIn
    {
        public string SubscriptionId { get; set; }
        public string CustomerProfileId { get; set; }
        public string CustomerTenantId { get; set; }
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAlias { get; set; }
        public string Password { get; set; }
        public string UsageLocation { get; set; }
    }
}

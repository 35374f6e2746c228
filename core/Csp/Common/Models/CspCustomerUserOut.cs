/*
 * Carries one customer tenant user, either built empty or copied from a Partner Center
 * CustomerUser, together with the subscription and customer profile it belongs to.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    /// <summary>
    /// A user of a CSP customer tenant.
    /// </summary>
    public class CspCustomerUserOut
    {
        public CspCustomerUserOut()
        {
        }

        /// <summary>
        /// Copies only the fields that CustomerUser provides, so SubscriptionId and
        /// CustomerProfileId stay null until the caller sets them. A null user throws on the first
        /// field access.
        /// </summary>
        public CspCustomerUserOut(Microsoft.Store.PartnerCenter.Models.Users.CustomerUser user)
        {
            Id = user.Id;
            UserPrincipalName = user.UserPrincipalName;
            DisplayName = user.DisplayName;
            FirstName = user.FirstName;
            LastName = user.LastName;
            UsageLocation = user.UsageLocation;
            LastDirectorySyncTime = user.LastDirectorySyncTime;
        }

        public string SubscriptionId { get; set; }
        public string CustomerProfileId { get; set; }
        public string Id { get; set; }
        public string UserPrincipalName { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UsageLocation { get; set; }
        public DateTime? LastDirectorySyncTime { get; set; }
    }
}

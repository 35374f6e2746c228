/*
 * Base class for services that gate calls by subscription. Admins, fixed at construction, pass
 * every check; any other caller must supply a subscription id or get UnauthorizedAccessException.
 */
using System;
using System.Security;

namespace SelbeLix.Billing.WAP.Services
{
    public class CommonService
    {
        protected bool IsAdmin { get; set; }

        protected CommonService(bool isAdmin)
        {
            this.IsAdmin = isAdmin;
        }

        public void AssertSubscriptionId(string subscriptionId)
        {
            if (!IsAdmin && String.IsNullOrEmpty(subscriptionId))
            {
                throw new UnauthorizedAccessException("SubscriptionId missing");
            }
        }

        /// <summary>
        /// For non-admins the id must also equal the input id exactly (case-sensitive), and a
        /// mismatch reports the same "missing" message.
        /// </summary>
        public void AssertSubscriptionId(string subscriptionId, string inputSubscripionId)
        {
            if (!IsAdmin && (String.IsNullOrEmpty(subscriptionId) || (subscriptionId != inputSubscripionId)))
            {
                throw new UnauthorizedAccessException("SubscriptionId missing");
            }
        }
    }
}

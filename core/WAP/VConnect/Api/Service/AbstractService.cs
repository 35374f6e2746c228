/*
 * Base for services that hold an admin flag; it refuses calls from non-admins that come without a
 * subscription id.
 */
using System;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class AbstractService
    {

        protected AbstractService(bool isAdmin)
        {
            IsAdmin = isAdmin;
        }

        public void AssertSubscriptionId(string subscriptionId)
        {
            // Admins may pass null or empty; for anyone else an empty id fails the same way as
            // null.
            if (IsAdmin == false && string.IsNullOrEmpty(subscriptionId))
            {
                throw new System.UnauthorizedAccessException("Authentication exception");
            }
        }

        protected bool IsAdmin
        {
            get;
            set;
        }
    }

}

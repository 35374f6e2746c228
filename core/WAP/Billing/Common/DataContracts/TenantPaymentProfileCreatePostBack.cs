/*
 * Payment profile values posted for a user, with a flag marking an update rather than a creation.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System.Collections.Generic;

    public class TenantPaymentProfileCreatePostBack
    {
        public bool IsUpdate { get; set; }
        public string UserId { get; set; }

        public Dictionary<string, string> Params { get; set; }
    }
}

/*
 * Values posted back for a user, held as a string-to-string parameter map.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System.Collections.Generic;

    public class TenantPaymentCreatePostBack
    {
        public string UserId { get; set; }

        public Dictionary<string, string> Params { get; set; }
    }
}

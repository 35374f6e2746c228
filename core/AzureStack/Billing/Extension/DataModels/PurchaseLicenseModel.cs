/*
 * Request body for a license purchase, pairing a CSP order and a subscription input with the list
 * of CSP-enabled subscription ids.
 */
using SelbeLix.Csp.Common.Models;
using System.Collections.Generic;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    public sealed class PurchaseLicenseModel
    {
        public List<string> CspEnabledSubscriptions { get; set; }
        public CspOrderIn CspOrderIn { get; set; }
        public CspSubscriptionIn CspSubscriptionIn { get; set; }
    }
}

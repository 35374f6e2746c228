/*
 * Extends CspSubscriptionOut with an add-on's purchase status, which starts null.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspAddonSubscriptionOut : CspSubscriptionOut
    {
        public CspAddOnPurchaseStatus AddOnPurchaseStatus { get; set; }
    }
}

/*
 * Request for a VM summary by month, with an admin flag and a list of subscription ids.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class VMSummaryIn
    {
       
        public DateTime Month { get; set; }
        public bool IsAdmin { get; set; }
        public List<string> SubscriptionIds { get; set; }
    }
}

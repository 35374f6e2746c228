/*
 * Gives reports a static entry point for the VM count: it wraps the supplied billing context in a
 * SqlUsageHelper and returns the distinct VM count from GetUsage.
 */
using System.Collections.Generic;
using System.Data.Entity;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.Billing.WAP.Reports.Helpers
{
    internal class VirtualMachinesReportingHelper
    {
        /// <summary>
        /// subIds is used only when isUser is true; otherwise VMs of all subscriptions are counted.
        /// </summary>
        public static int GetVmsCount(bool isUser, System.DateTime start, System.DateTime end, BillingDbContext db, List<string> subIds = null)
        {
            var helper = new SqlUsageHelper(db);
            var vmCount = helper.GetUsage(start,end,isUser, subIds);
            return vmCount;
        }
    }
}

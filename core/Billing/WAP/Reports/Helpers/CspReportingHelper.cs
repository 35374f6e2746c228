/*
 * Counts CSP license quantities for a period by walking customer profiles, then each customer's
 * license purchase logs grouped by offer, and adding one quantity per offer to a running total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql.Data;

namespace SelbeLix.Billing.WAP.Reports.Helpers
{
    internal class CspReportingHelper
    {
        public static int GetCspCount(DateTime start, DateTime end, string userId, BillingDbContext db)
        {
            List<string> customerTenantIdList = new List<string>();
            int quantityCost = 0;
            // When IsNullOrEmpty holds for userId, every customer profile is taken; otherwise only
            // the profiles whose WapUserId equals userId.
            if (!userId.IsNullOrEmpty())
            {
                customerTenantIdList = db.CustomerProfile.Where(s => s.WapUserId == userId).Select(s => s.CustomerId)
                    .ToList();
            }
            else
            {
                customerTenantIdList = db.CustomerProfile.Select(s => s.CustomerId).ToList();
            }

            foreach (string customerTenantId in customerTenantIdList)
            {

                List<LicensePurchaseLogData> licenseLogs =
                    db.LicensePurchaseLog.Where(s => s.CustomerTenantId == customerTenantId).ToList();

                List<string> skuIdList =
                licenseLogs.Select(cl => cl.OfferId).Distinct().ToList();

                foreach (string offerId in skuIdList)
                {
                    // The first log with no LicenseEndTime that started by end is preferred. A
                    // found log with Quantity 0 is treated the same as no log.
                    int currentMonthSum = licenseLogs.FirstOrDefault(li =>
                    li.OfferId == offerId && li.LicenseEndTime == null && li.LicenseStartTime <= end)?.Quantity ?? 0 ;

                    if (currentMonthSum == 0)
                    {
                        // Fallback: among the logs overlapping start..end, the one with the latest
                        // LicenseEndTime wins. For example, logs ending on the 10th with 3 and on
                        // the 20th with 4 add 4.
                        currentMonthSum = licenseLogs.Where(li =>
                        li.OfferId == offerId && (li.LicenseStartTime <= end && li.LicenseEndTime >= start))
                        .OrderByDescending(li => li.LicenseEndTime)
                        .FirstOrDefault()?.Quantity ?? 0;
                    }

                    quantityCost += currentMonthSum;
                }
            }

            return quantityCost;
        }
    }
}

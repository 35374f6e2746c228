/*
 * Counts the SQL database entries that SqlUsageHelper reports for end whose subscription id, as a
 * string, is in subIds, giving 0 when the detail list is null.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Persistence.Sql;
using System;

namespace SelbeLix.Billing.WAP.Reports.Helpers
{
    internal class DatabasesReportingHelper
    {
        public static int GetDbsCount(List<string> subIds, DateTime end, BillingDbContext db)
        {
            SqlUsageHelper helper = new SqlUsageHelper(db);
            List<SqlUsageHelper.ResultData> sqlDbDetails = helper.GetSqlDbDetails(end);
            if (sqlDbDetails == null)
            {
                return 0;
            }
            return sqlDbDetails.Count(d => subIds.Contains(d.SubscriptionId.ToString()));
        }
    }
}

/*
 * Copies a Partner Center license usage insight for one customer and workload into a plain type.
 * The parameterless constructor creates an empty instance instead.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerLicensesUsageInsightsOut
    {
        public CspCustomerLicensesUsageInsightsOut()
        {
        }

        /// <summary>
        /// Copies the six values as given, without working out any ratio between LicensesActive and
        /// LicensesQualified. A null insights argument throws before any field is set.
        /// </summary>
        public CspCustomerLicensesUsageInsightsOut(Microsoft.Store.PartnerCenter.Models.Analytics.CustomerLicensesUsageInsights insights)
        {
            CustomerId = insights.CustomerId;
            CustomerName = insights.CustomerName;
            WorkloadCode = insights.WorkloadCode;
            WorkloadName = insights.WorkloadName;
            LicensesActive = insights.LicensesActive;
            LicensesQualified = insights.LicensesQualified;
        }

        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string WorkloadCode { get; set; }
        public string WorkloadName { get; set; }
        public long LicensesActive { get; set; }
        public long LicensesQualified { get; set; }
    }
}

/*
 * Bundles customer profiles, license usage insights and license deployment insights as three
 * separate lists. Each list starts empty, and nothing here links rows across the lists.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerProfileAndInsightsOut
    {
        public List<CspCustomerProfileOut> CustomerProfileOutList { get; set; } = new List<CspCustomerProfileOut>();
        public List<CspCustomerLicensesUsageInsightsOut> CustomerLicenseUsageInsightList { get; set; } = new List<CspCustomerLicensesUsageInsightsOut>();
        public List<CspCustomerLicensesDeploymentsInsightsOut> CustomerLicenseDeploymentsInsightList { get; set; } = new List<CspCustomerLicensesDeploymentsInsightsOut>();
    }
}

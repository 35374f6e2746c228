/*
 * Copies a Partner Center license deployment insight for one customer into a plain type. The
 * parameterless constructor creates an empty instance instead.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerLicensesDeploymentsInsightsOut
    {
        public CspCustomerLicensesDeploymentsInsightsOut()
        {
        }

        /// <summary>
        /// Copies the five values as given. DeploymentPercent is taken over directly, not
        /// recomputed from LicensesDeployed and LicensesSold, and a null insights argument throws
        /// before any field is set.
        /// </summary>
        public CspCustomerLicensesDeploymentsInsightsOut(Microsoft.Store.PartnerCenter.Models.Analytics.CustomerLicensesDeploymentInsights insights)
        {
            CustomerId = insights.CustomerId;
            CustomerName = insights.CustomerName;
            LicensesDeployed = insights.LicensesDeployed;
            LicensesSold = insights.LicensesSold;
            DeploymentPercent = insights.DeploymentPercent;
        }

        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public long LicensesDeployed { get; set; }
        public long LicensesSold { get; set; }
        public double DeploymentPercent { get; set; }
    }
}

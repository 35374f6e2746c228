/*
 * Carries license details: expiry, cost unit, edition key, whether a valid key is set, Total and
 * Used counts, and product name and versions. VSphereConnectionInfoOut passes on the same instance
 * it receives from VSphereConnectionInfo.
 */
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class LicenseInfoOut
    {
        //For an independent host
        public string HostServerUrl { get; set; }

        //For installed host
        public string Name { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string CostUnit { get; set; }

        public string EditionKey { get; set; }

        public bool IsValidLicenseKeySet { get; set; }

        public int Total { get; set; }

        public int Used { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string FileVersion { get; set; }

        public string Evaluation { get; set; }
    }
}

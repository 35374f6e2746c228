/*
 * Holds one licensed feature's name, license type and expiration, built per feature when a license
 * summary is filled from activation data.
 */
namespace SelbeLix.WAP.VConnect.Common.UsageTracker
{
    using System;
    using SelbeLix.License;

    public class UsageTrackerFeatureLicense
    {
        public UsageTrackerFeatureLicense()
        {

        }

        public string Name { get; set; }

        public LicenseType Type { get; set; }

        public DateTime Expiration { get; set; }
    }
}

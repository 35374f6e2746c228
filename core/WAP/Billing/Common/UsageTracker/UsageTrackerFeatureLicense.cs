/*
 * Holds a licensed feature's name, license type and expiration time.
 */
using System;
using SelbeLix.License;

namespace SelbeLix.WAP.Billing.Common.UsageTracker
{
    public class UsageTrackerFeatureLicense
    {
        public string Name { get; set; }

        public LicenseType Type { get; set; }

        public DateTime Expiration { get; set; }
    }
}

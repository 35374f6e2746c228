using System;
using System.Configuration;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// Which build of the billing suite runs: the product's flavour (WAP, Azure Stack "MAS" or
    /// Hybr) and debug or release. This build is a release build (so licence checks and master
    /// election apply); the flavour is the "BillingBuildFlavor" app setting (Wap, Mas or Hybr),
    /// Wap when it is absent.
    /// </summary>
    public static class BillingBuildConfigurationHelper
    {
        private static string Flavor
        {
            get { return ConfigurationManager.AppSettings["BillingBuildFlavor"] ?? "Wap"; }
        }

        public static bool IsDebug()
        {
            return false;
        }

        public static bool IsRelease()
        {
            return !IsDebug();
        }

        public static bool IsWap()
        {
            return string.Equals(Flavor, "Wap", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsMas()
        {
            return string.Equals(Flavor, "Mas", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsHybr()
        {
            return string.Equals(Flavor, "Hybr", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsWapDebug() { return IsWap() && IsDebug(); }
        public static bool IsWapRelease() { return IsWap() && IsRelease(); }
        public static bool IsMasDebug() { return IsMas() && IsDebug(); }
        public static bool IsMasRelease() { return IsMas() && IsRelease(); }
        public static bool IsHybrRelease() { return IsHybr() && IsRelease(); }
    }
}

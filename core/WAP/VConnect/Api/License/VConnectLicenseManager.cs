namespace SelbeLix.WAP.VConnect.Api.License
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using SelbeLix.License;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.DataContracts;

    /// <summary>
    /// Licence checks of the vConnect API: the activation with its licensed features and quotas,
    /// and the violations recorded by the licence validation task.
    /// </summary>
    public static partial class VConnectLicenseManager
    {
        /// <summary>
        /// Violation message per feature (connection type), set by the licence validation task.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> violations = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Hosts and CPUs in use per platform, kept up to date by the licence validation task.
        /// </summary>
        public static LicenseHostInfo usedHostInfo = new LicenseHostInfo();

        /// <summary>
        /// The current activation. Activations are signed by the licensing server and no key to
        /// verify them is held here, so a stored activation file is never accepted: it stays null
        /// and every licensed check fails.
        /// </summary>
        public static ActivationInfo Activation { get; private set; }

        /// <summary>
        /// Set when a replaced activation brought features the previous one did not have.
        /// </summary>
        public static bool IsNewLicensedFeaturesAdded { get; private set; }

        /// <summary>
        /// Set when a licence violation was recorded and not yet cleared.
        /// </summary>
        public static bool IsLicenseInvalidationOccured { get; private set; }

        public static class Features
        {
            public static class Names
            {
                public const string Screenshots = "Screenshots";
                public const string UserGroup = "UserGroup";
                public const string Snapshots = "Snapshots";
            }

            // Governance v2: deployment requests are built with their prompts.
            public const string IaasWhitelisting = "IaasWhitelisting";
        }

        private static string ActivationFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "vConnect.activation"); }
        }

        /// <summary>
        /// Stores the activation text received from the licensing server and reloads it.
        /// </summary>
        public static void ReplaceActivationFile(string content)
        {
            var previous = Activation;
            Directory.CreateDirectory(Path.GetDirectoryName(ActivationFilePath));
            File.WriteAllText(ActivationFilePath, content ?? string.Empty);
            Activation = LoadActivation(content);
            IsNewLicensedFeaturesAdded = Activation != null && GetFeatureNames(Activation).Except(GetFeatureNames(previous)).Any();
        }

        private static ActivationInfo LoadActivation(string content)
        {
            // No verification key: an unverified activation is not trusted.
            return null;
        }

        private static string[] GetFeatureNames(ActivationInfo activation)
        {
            return activation?.ProductInfo?.Features?.Select(f => f.Name).ToArray() ?? new string[0];
        }

        private static Feature GetFeature(string featureName)
        {
            return Activation?.ProductInfo?.Features?.FirstOrDefault(f => string.Equals(f.Name, featureName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A feature is enabled when the activation licenses it and its licence has not expired.
        /// </summary>
        public static bool IsFeatureEnabled(string featureName)
        {
            var feature = GetFeature(featureName);
            return feature?.License != null && feature.License.Expiration > DateTime.UtcNow;
        }

        public static bool IsLicenseExpired()
        {
            var licenses = Activation?.ProductInfo?.Features?.Where(f => f.License != null).ToList();
            return licenses == null || licenses.Count == 0 || licenses.All(f => f.License.Expiration <= DateTime.UtcNow);
        }

        public static bool IsTrialLicense()
        {
            return Activation?.ProductInfo?.Features?.Any(f => f.License != null && f.License.Type == LicenseType.Trial) ?? false;
        }

        /// <summary>
        /// Time bound: every licensed feature has an expiry date.
        /// </summary>
        public static bool IsTimeBoundLicense()
        {
            var licenses = Activation?.ProductInfo?.Features?.Where(f => f.License != null).ToList();
            return licenses != null && licenses.Count > 0 && licenses.All(f => f.License.Expiration < DateTime.MaxValue);
        }

        /// <summary>
        /// Drops the trial licences of the activation once a full licence is present.
        /// </summary>
        /// <summary>
        /// The trial licences of the activation (none without one), sent along with a trial request.
        /// </summary>
        public static System.Collections.Generic.List<SelbeLix.License.Feature> GetTrial()
        {
            return Activation?.ProductInfo?.Features?.Where(f => f.License != null && f.License.Type == LicenseType.Trial).ToList() ?? new System.Collections.Generic.List<SelbeLix.License.Feature>();
        }

        public static void UpdateTrialLicense()
        {
            var features = Activation?.ProductInfo?.Features;
            if (features != null && features.Any(f => f.License != null && f.License.Type != LicenseType.Trial))
            {
                features.Where(f => f.License != null && f.License.Type == LicenseType.Trial).ToList().ForEach(f => f.License = null);
            }
            IsNewLicensedFeaturesAdded = false;
        }

        public static void SetLicenseViolation(string featureName, string message)
        {
            violations[featureName] = message;
            IsLicenseInvalidationOccured = true;
        }

        public static void ClearLicenseInvalidation()
        {
            violations.Clear();
            IsLicenseInvalidationOccured = false;
        }

        public static void ClearLicenseViolation(string featureName)
        {
            violations.TryRemove(featureName, out _);
        }

        /// <summary>
        /// Throws when there is no valid licence, or when a violation is recorded: for the given
        /// feature, or for any feature when none is given.
        /// </summary>
        public static void CheckLicenseViolations(string featureName = null)
        {
            if (Activation == null)
            {
                throw new SelbeLixOpError("No valid product licence is activated.");
            }
            if (IsLicenseExpired())
            {
                throw new SelbeLixOpError("The product licence has expired.");
            }
            var violation = violations.FirstOrDefault(v => featureName == null || v.Key == featureName);
            if (violation.Key != null)
            {
                throw new SelbeLixOpError(string.Format("Licence violation for '{0}': {1}", violation.Key, violation.Value));
            }
        }

        public static void CheckFeatureValidity(string featureName)
        {
            if (!IsFeatureEnabled(featureName))
            {
                throw new SelbeLixOpError(string.Format("The feature '{0}' is not licensed or its licence has expired.", featureName));
            }
        }

        public static void CheckFeatureLicenseViolations(string featureName)
        {
            CheckLicenseViolations(featureName);
            CheckFeatureValidity(featureName);
        }

        /// <summary>
        /// True when the feature is licensed and count does not exceed its quota (a missing quota
        /// means no limit).
        /// </summary>
        public static bool IsFeatureWithInQuota(string featureName, string quotaName, int count)
        {
            if (!IsFeatureEnabled(featureName))
            {
                return false;
            }
            var quota = GetFeature(featureName).Quotas?.FirstOrDefault(q => string.Equals(q.Name, quotaName, StringComparison.OrdinalIgnoreCase));
            return quota == null || count <= quota.Value;
        }

        private static void CheckQuota(string featureName, string quotaName, int count, string source = null)
        {
            CheckFeatureValidity(featureName);
            if (!IsFeatureWithInQuota(featureName, quotaName, count))
            {
                throw new SelbeLixOpError(string.Format("The licence quota '{0}' of '{1}' is exceeded ({2}){3}.", quotaName, featureName, count,
                    string.IsNullOrEmpty(source) ? string.Empty : " in " + source));
            }
        }

        public static void CheckHostCountQuota(int hostCount, string source)
        {
            CheckQuota("Core", "MaxHosts", hostCount, source);
        }

        public static void CheckCpuPackagesQuota(int cpuCount, string source)
        {
            CheckQuota("Core", "MaxCpuPackages", cpuCount, source);
        }

        public static void CheckVMCountQuota(int vmCount, string source = "Core")
        {
            CheckQuota(string.IsNullOrEmpty(source) ? "Core" : source, "MaxVMs", vmCount);
        }

        public static void CheckMaxActiveSubscriptionCountQuota(int count)
        {
            CheckQuota("Core", "MaxActiveSubscriptions", count);
        }

        public static void CheckMaxActiveUserCountQuota(int count)
        {
            CheckQuota("Core", "MaxActiveUsers", count);
        }

        public static void CheckVeeamBackupJobsQuota(int count)
        {
            CheckQuota("Backup", "MaxBackupJobs", count);
        }

        public static void CheckCommvaultBackupJobsQuota(int count)
        {
            CheckQuota("CommvaultConnect", "MaxBackupJobs", count);
        }

        public static void CheckXaaSConnectionCountQuota(int count)
        {
            CheckQuota("XaaSConnect", "MaxConnections", count);
        }

        public static void CheckXaaSConnectionCommandCountQuota(int count)
        {
            CheckQuota("XaaSConnect", "MaxCommands", count);
        }

        public static void CheckWindowsServerConnectionCountQuota(int count)
        {
            CheckQuota("WindowsServerConnect", "MaxConnections", count);
        }
    }
}

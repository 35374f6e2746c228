/*
 * Loads, verifies and caches the licence activation, then answers feature, expiry and quota
 * questions from that cache. Initialize reads the file through ReadActivation and logs any
 * failure, which leaves the cache empty. GetProductFeatures loads lazily on first use, and every
 * query goes through it, so a refused or absent file makes all of them report no licence.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.License
{
    /// <summary>
    /// Holds the installed activation (the licensed product features and quotas). An activation is
    /// accepted only when it is signed by the licensing server (public key in the "LicensePublicKey"
    /// app setting, RSA XML) and bound to this machine; without one no feature is licensed and every
    /// quota check refuses.
    /// </summary>
    public static partial class BillingLicenseManager
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Null whenever no activation was accepted, and every reader treats null as unlicensed.
        /// </summary>
        private static ProductFeatures _features;
        /// <summary>
        /// Set even when loading fails, so a refused file is not read again until Initialize or
        /// ReplaceActivationFile runs.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Defines the JSON shape of the activation file. Signature is Base64 and covers MachineId
        /// and Features joined by a newline. Features holds the ProductFeatures JSON as a string.
        /// </summary>
        private class ActivationFile
        {
            public string MachineId { get; set; }
            public string Features { get; set; }
            public string Signature { get; set; }
        }

        public static string ActivationFilePath
        {
            // Falls back to SelbeLixBilling.lic in the application base directory when the
            // LicenseActivationFile setting is absent.
            get { return SelbeLix.WAP.Common.Utils.TryGetAppSetting("LicenseActivationFile", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelbeLixBilling.lic")); }
        }

        public static void Initialize()
        {
            lock (_lock)
            {
                // Cleared before reading, so an unreadable or refused file leaves nothing licensed
                // instead of keeping the previous activation.
                _features = null;
                try
                {
                    if (File.Exists(ActivationFilePath))
                    {
                        _features = ReadActivation(File.ReadAllText(ActivationFilePath));
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed, so startup continues without a licence.
                    Log.WriteError(LogSourceConstants.BillingLicenseManager, "License activation refused: {0}", ex.Message);
                }

                _initialized = true;
            }
        }

        public static void ReplaceActivationFile(byte[] content)
        {
            ReplaceActivationFile(Encoding.UTF8.GetString(content));
        }

        public static void ReplaceActivationFile(string content)
        {
            // Validates the content and discards the result: an invalid activation throws here,
            // before the existing file is overwritten.
            ReadActivation(content);
            File.WriteAllText(ActivationFilePath, content);
            Initialize();
        }

        public static ProductFeatures GetProductFeatures()
        {
            if (!_initialized)
            {
                Initialize();
            }

            return _features;
        }

        public static bool IsLicenseExpired()
        {
            var features = GetProductFeatures();
            // Only the first enabled feature's expiration is checked, and having no features
            // counts as expired.
            return features == null || features.EnabledFeatures.Count == 0 || features.EnabledFeatures[0].License.Expiration <= DateTime.UtcNow;
        }

        public static DateTime GetBufferPeriodExpiration()
        {
            var features = GetProductFeatures();
            if (features == null || features.EnabledFeatures.Count == 0)
            {
                // MinValue means no licence exists, and it is earlier than any real time.
                return DateTime.MinValue;
            }

            return features.EnabledFeatures[0].License.Expiration.AddDays(GetBufferPeriodDays());
        }

        public static bool IsTrialLicense()
        {
            var features = GetProductFeatures();
            return features != null && features.EnabledFeatures.Any(f => f.License != null && f.License.LicenseType == SelbeLix.License.LicenseType.Trial.ToString());
        }

        public static bool IsFeatureEnabled(string featureName)
        {
            var feature = GetProductFeatures()?.GetEnabledFeatureIfExists(featureName);
            if (feature?.License == null)
            {
                return false;
            }

            if (feature.License.Expiration > DateTime.UtcNow)
            {
                return true;
            }

            // A paid licence keeps working through the buffer period after it expires; a trial does not.
            return feature.License.LicenseType != SelbeLix.License.LicenseType.Trial.ToString()
                && feature.License.Expiration.AddDays(GetBufferPeriodDays()) > DateTime.UtcNow;
        }

        public static void CheckAllSubscriptionsQuota(int subscriptionsCount)
        {
            CheckQuota("Core", "MaxSubscriptions", subscriptionsCount);
        }

        public static void CheckVacSubscriptionsQuota(int vacSubscriptionsCount)
        {
            CheckQuota("VACIntegration", "MaxVACSubscriptions", vacSubscriptionsCount);
        }

        public static void CheckPricingProfilesQuota(int pricingProfilesCount)
        {
            CheckQuota("Core", "MaxPricingProfiles", pricingProfilesCount);
        }

        public static void CheckNotificationRulesQuota(int notificationRulesCount)
        {
            CheckQuota("Core", "MaxNotificationRules", notificationRulesCount);
        }

        private static void CheckQuota(string featureName, string quotaName, int toBeValue)
        {
            // Throws when the feature is unlicensed or past its buffer period, before any quota
            // lookup, so GetProductFeatures below is not null.
            if (!IsFeatureEnabled(featureName))
            {
                throw new SelbeLixOpError(string.Format("No valid license for {0}: {1} is not allowed.", featureName, quotaName));
            }

            var quota = GetProductFeatures().GetEnabledFeatureIfExists(featureName).Quotas.FirstOrDefault(q => q.Name == quotaName);
            // toBeValue is the count after the change and may equal the quota. With
            // MaxSubscriptions at 100, a value of 100 passes and 101 throws "101 requested, 100
            // allowed". A quota the feature does not define refuses every value and is reported as
            // 0 allowed.
            if (quota == null || toBeValue > quota.Value)
            {
                throw new SelbeLixOpError(string.Format("License quota {0} exceeded: {1} requested, {2} allowed.", quotaName, toBeValue, quota == null ? 0 : quota.Value));
            }
        }

        private static int GetBufferPeriodDays()
        {
            int days;
            // The setting is read as text, and a missing or non-integer value falls back to 15
            // days.
            return int.TryParse(SelbeLix.WAP.Common.Utils.TryGetAppSetting("LicenseBufferPeriodDays", "15"), out days) ? days : 15;
        }

        private static ProductFeatures ReadActivation(string content)
        {
            var activation = JsonConvert.DeserializeObject<ActivationFile>(content);
            // Content that deserializes to null, or lacks Features or Signature, is rejected
            // before any cryptography runs.
            if (activation == null || string.IsNullOrEmpty(activation.Features) || string.IsNullOrEmpty(activation.Signature))
            {
                throw new SelbeLixOpError("The activation file is not valid.");
            }

            string publicKey = SelbeLix.WAP.Common.Utils.TryGetAppSetting("LicensePublicKey");
            if (string.IsNullOrEmpty(publicKey))
            {
                throw new SelbeLixOpError("The activation file cannot be verified: no licensing server key is configured.");
            }

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);
                // The signed bytes are the UTF-8 form of MachineId, a newline and Features.
                // VerifyData checks a PKCS#1 v1.5 signature over their SHA-256 hash, and malformed
                // Base64 throws FormatException.
                byte[] data = Encoding.UTF8.GetBytes(activation.MachineId + "\n" + activation.Features);
                if (!rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(activation.Signature)))
                {
                    throw new SelbeLixOpError("The activation file signature is not valid.");
                }
            }

            // Compared after the signature check, so this machine id is one the licensing server
            // signed.
            if (activation.MachineId != SelbeLix.License.Lutil.GetHwId())
            {
                throw new SelbeLixOpError("The activation file belongs to another machine.");
            }

            return JsonConvert.DeserializeObject<ProductFeatures>(activation.Features);
        }
    }
}

/*
 * Reads the licensed product features from the billing admin API and answers feature and quota
 * checks from that result. GetFeatures stores the first successful result in a static cache, and
 * later calls return that cached object whatever settings are passed. The feature checks go
 * through IsFeatureEnabled, and the quota checks go through GetQuota, so whichever runs first
 * makes the API call. Outside release builds, IsFeatureEnabled reports every feature as enabled.
 */
using System;
using System.Linq;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public class LicenseHelper
	{
		/// <summary>
		/// Shared by all callers in the process. It is assigned only when it is null, so once
		/// loaded it is not refreshed.
		/// </summary>
		private static ProductFeatures _features;

		public static ProductFeatures GetFeatures(CoreSettings settings)
		{
			try
			{
				if (_features == null)
				{
					var url = settings.BillingApiUrl;
					var userName = settings.BillingApiUserName;
					var password = settings.BillingApiPassword;

					_features = GetActiveFeatures(url, userName, password);
				}
				return _features;
			}
			catch (System.Exception ex)
			{
				// On failure the error is logged and null is returned. _features stays null, so
				// the next call tries the API again.
				Log.WriteError(typeof(LicenseHelper).Name, "License Error: {0}", ex.ToString());
			}

			return null;
			}

		public static bool IsWHMCSLicenseEnabled(CoreSettings settings)
		{
			return IsFeatureEnabled(settings, "WHMCSIntegration");
		}

		public static bool IsPaymentGatewayLicenseEnabled(CoreSettings settings)
		{
			return IsFeatureEnabled(settings, "PaymentGateway");
		}

		public static bool IsUsageExtensibilityLicenseEnabled(CoreSettings settings)
		{
			return IsFeatureEnabled(settings, "UsageExtensibility");
		}

		public static bool IsCSPLicenseEnabled(CoreSettings settings)
		{
			return IsFeatureEnabled(settings, "CSPIntegration");
		}

        public static bool IsVACLicenseEnabled(CoreSettings settings)
        {
            return IsFeatureEnabled(settings, "VACIntegration");
        }

        public static bool IsAzureStackQuotaCollectorFeatureEnabled(CoreSettings settings)
        {
            return IsFeatureEnabled(settings, "AzureStackQuotaCollector");
        }

        public static bool IsFeatureWithInQuota(CoreSettings settings, string featureName, string quotaName, double toBeValue)
		{
			var quota = GetQuota(settings, featureName, quotaName);
			if (quota == null)
			{
				return false;
			}

			// The limit is inclusive: with a quota of 10, a value of 10 passes and 10.5 fails.
			return toBeValue <= quota.Value;
		}

		public static FeatureQuota GetQuota(CoreSettings settings, string featureName, string quotaName)
		{
			if (GetFeatures(settings) == null)
			{
				return null;
			}

			var feature = GetFeatures(settings).EnabledFeatures.FirstOrDefault(f => f.Name == featureName);
			if (feature == null)
			{
				return null;
			}

			// First throws when the feature has no quota with this name, instead of returning null
			// as the checks above do.
			return feature.Quotas.First(q => q.Name == quotaName);
		}

		public static bool IsFeatureEnabled(CoreSettings settings, string featureName)
		{
			// Only release builds consult the license; any other build returns true without
			// calling the API.
			if (Common.BillingBuildConfigurationHelper.IsRelease())
			{
				var feature = GetFeatures(settings).EnabledFeatures.FirstOrDefault(f => f.Name == featureName);
		        if (feature == null)
		        {
		            return false;
		        }

		        // Only Trial and Internal licenses expire here; other license types stay enabled
		        // whatever their Expiration. An Expiration equal to the current UTC time already
		        // counts as expired.
		        if (feature.License.LicenseType == SelbeLix.License.LicenseType.Trial.ToString() ||
		            feature.License.LicenseType == SelbeLix.License.LicenseType.Internal.ToString())
		        {
		            if (feature.License.Expiration <= DateTime.UtcNow)
		            {
		                return false;
		            }
		        }
			}

			return true;
		}

		public static ProductFeatures GetActiveFeatures(string url, string userName, string password)
		{
		    var task = new ApiClient.SelbeLixBillingAdminClient(new Uri(url), userName, password).GetEnabledFeatures();
			// Blocks until the API answers. A failed request surfaces from Wait and is caught and
			// logged by GetFeatures.
			task.Wait();

			return task.Result;
		}
	}
}

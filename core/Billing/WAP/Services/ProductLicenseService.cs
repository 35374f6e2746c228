/*
 * Builds the licensed product feature set the billing portal reads. GetEnabledFeatures loads
 * features from BillingLicenseManager, or returns only a trial-request flag when none exist.
 * Otherwise it validates the license against the repository, then fills in quota consumption,
 * expiry state and a string-keyed Settings map, in that order. AddLicenseExpirySettings must run
 * before AddFeaturesSettings because the extend-trial check reads the LicenseRemainingDays it
 * sets. All results are written into the one ProductFeatures object, with booleans stored as their
 * ToString text ("True" or "False").
 */
namespace SelbeLix.Billing.WAP.Services
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.License;
    using SelbeLix.WAP.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ProductLicenseService : CommonService
    {
        /// <summary>
        /// isAdmin is handed straight to CommonService; nothing in this class reads it.
        /// </summary>
        public ProductLicenseService(bool isAdmin)
            : base(isAdmin)
        {
        }

        /// <summary>
        /// Only failures while loading the features are rewrapped as SelbeLixOpError; exceptions
        /// from validation or the helper methods further down propagate unchanged.
        /// </summary>
        public ProductFeatures GetEnabledFeatures(ISelbeLixBillingRepository db)
        {
            ProductFeatures licensedFeatures;

            try
            {
                licensedFeatures = BillingLicenseManager.GetProductFeatures();
            }
            catch (TypeInitializationException ex)
            {
                // exception is thrown from BillingLicenseManager which has static constructor
                // error message can be empty or whitespace for TypeInitializationException so set inner exception message
                throw new SelbeLixOpError(ex.InnerException.Message != null ? ex.InnerException.Message : ex.Message);
            }
            catch (Exception ex)
            {
                // Only the message is passed on, so the original exception object and its stack
                // trace are not carried into SelbeLixOpError.
                throw new SelbeLixOpError(ex.Message);
            }

            // return Trial Request Settings in case product features not found
            if (licensedFeatures == null)
            {
                // With no features, nothing else is computed: no license validation, quota counts
                // or expiry data, and the only setting is IsShowRequestTrialLicense with the value
                // "True".
                return new ProductFeatures() 
                {
                    Settings = new Dictionary<string, string>()
                    {
                        { "IsShowRequestTrialLicense", true.ToString() }
                    }
                };
            }

            // The result is taken before the helpers run so AddFeaturesSettings can record it as
            // IsValidLicense and decide whether to add the invalidation buffer expiry.
            bool isValidLicense = BillingLicenseManager.ValidateLicense(db);

            GetQuotaConsumption(db, licensedFeatures);
            AddLicenseExpirySettings(licensedFeatures);
            AddFeaturesSettings(db, licensedFeatures, isValidLicense);

            return licensedFeatures;
        }

        /// <summary>
        /// Sets IsLicenseExpired, then adds either the remaining day count or the buffer-period
        /// settings, never both.
        /// </summary>
        private static void AddLicenseExpirySettings(ProductFeatures licensedFeatures)
        {
            licensedFeatures.IsLicenseExpired = BillingLicenseManager.IsLicenseExpired();

            if (!licensedFeatures.IsLicenseExpired)
            {
                // Counts whole calendar days between the UTC dates with the time of day dropped;
                // for example, an expiration on the 20th seen on the 13th gives 7. The date is
                // taken from the first enabled feature's license only.
                licensedFeatures.LicenseRemainingDays = (licensedFeatures.EnabledFeatures[0].License.Expiration.Date - DateTime.UtcNow.Date).Days;
            }
            else
            {
                DateTime bufferPeriodExpiration = BillingLicenseManager.GetBufferPeriodExpiration();

                // A buffer expiry still in the future means the license has lapsed but the grace
                // window is open, so its date is added as well; otherwise only the expired flag is
                // written.
                if (bufferPeriodExpiration > DateTime.UtcNow)
                {
                    licensedFeatures.Settings.Add("IsLicenseBufferPeriodExpired", false.ToString());
                    // The date text follows the current culture's short date pattern.
                    licensedFeatures.Settings.Add("LicenseBufferPeriodExpiration", bufferPeriodExpiration.ToShortDateString());
                }
                else
                {
                    licensedFeatures.Settings.Add("IsLicenseBufferPeriodExpired", true.ToString());
                }
            }
        }

        /// <summary>
        /// Copies app settings into Settings under the same key names, mostly as raw strings. The
        /// payment and quota-blade flags are parsed to bool first, so a missing or unparsable value
        /// becomes "False".
        /// </summary>
        private static void AddFeaturesSettings(ISelbeLixBillingRepository db, ProductFeatures licensedFeatures, bool isValidLicense)
        {
            // Relies on LicenseRemainingDays having already been set by AddLicenseExpirySettings.
            licensedFeatures.Settings.Add("IsShowExtendTrialLicense", (IsShowExtendTrialLicense(licensedFeatures).ToString()));

            var previousBalanceAndLatePaymentFeeSetting = db.GetAppSetting("InvoiceMonthlyDataGenerator", "IsPreviousBalanceAndLatePaymentFeeApplicable");
            licensedFeatures.Settings.Add("IsPreviousBalanceAndLatePaymentFeeApplicable", previousBalanceAndLatePaymentFeeSetting.Value);
            
            var expirySetting = db.GetAppSetting("MiscSettings", "IsSubscriptionExpiryFeatureEnabled");
            licensedFeatures.Settings.Add("IsSubscriptionExpiryFeatureEnabled", expirySetting.Value);

            var promotionSetting = db.GetAppSetting("Features", "IsPromotionsFeatureEnabled");
            licensedFeatures.Settings.Add("IsPromotionsFeatureEnabled", promotionSetting.Value);

            var granularitySetting = db.GetAppSetting("CsvCustomSettings", "DownloadUsageCsvGranularity");
            licensedFeatures.Settings.Add("DownloadUsageCsvGranularity", granularitySetting.Value);

            var invoiceGenerationSetting = db.GetAppSetting("InvoiceMonthlyDataGenerator", "InvoiceGeneration");
            licensedFeatures.Settings.Add("InvoiceGeneration", invoiceGenerationSetting.Value);

            var isLineItemPerRP = db.GetAppSetting("InvoiceMonthlyDataGenerator", "IsInvoiceLineItemsGroupedPerRP");
            licensedFeatures.Settings.Add("IsInvoiceLineItemsGroupedPerRP", isLineItemPerRP.Value);

            var isUsageApiResetAllowedInPreviousMonths = db.GetAppSetting("MiscSettings", "IsRunResetUsageAllowedForPreviousBillingMonths");
            licensedFeatures.Settings.Add("IsRunResetUsageAllowedForPreviousBillingMonths", isUsageApiResetAllowedInPreviousMonths.Value);

            var tierDiscountMrpSetting = db.GetAppSetting("TierDiscount", "IsTierDiscountShownInMRP");
            licensedFeatures.Settings.Add("IsTierDiscountShownInMRP", tierDiscountMrpSetting.Value);

            var vacServiceSetting = db.GetAppSetting("Features", "IsVacServiceEnabled");
            licensedFeatures.Settings.Add("IsVacServiceEnabled", vacServiceSetting.Value);

            var vmSummaryCsvSetting = db.GetAppSetting("MiscSettings", "IsVmSummaryCsvDownloadable");
            // Unlike the raw copies above, a missing setting here yields "False" instead of
            // reading Value from a null result.
            licensedFeatures.Settings.Add("IsVmSummaryCsvDownloadable", vmSummaryCsvSetting?.Value ?? false.ToString());

            var isAllowTenantsToStripeEnabled = db.GetAppSetting("Features", "AllowTenantsToPayViaStripe");
            BillingLicenseManager.IsFeatureEnabled("StripeIntegration");
            // A missing setting gives false; otherwise the stored text is parsed, with false as
            // the fallback.
            bool allowTenantsToPayViaStripe = (isAllowTenantsToStripeEnabled == null) ? false : StringExtenstions.TryParseBool(isAllowTenantsToStripeEnabled.Value, false);
            licensedFeatures.Settings.Add("AllowTenantsToPayViaStripe", allowTenantsToPayViaStripe.ToString());

            var isAllowTenantsToPayUMoneyEnabled = db.GetAppSetting("Features", "AllowTenantsToPayViaPayUMoney");
            BillingLicenseManager.IsFeatureEnabled("PayUMoneyIntegration");
            bool allowTenantsToPayViaPayUMoney = (isAllowTenantsToPayUMoneyEnabled == null) ? false : StringExtenstions.TryParseBool(isAllowTenantsToPayUMoneyEnabled.Value, false);
            licensedFeatures.Settings.Add("AllowTenantsToPayViaPayUMoney", allowTenantsToPayViaPayUMoney.ToString());

            // This flag comes from the license itself, not from an app setting.
            bool applyAzureStackQuotaCollector = BillingLicenseManager.IsFeatureEnabled("AzureStackQuotaCollector");
            licensedFeatures.Settings.Add("IsAzureStackQuotaCollectorAvailable", applyAzureStackQuotaCollector.ToString());

            var showOnlyAzureStackQuotaBlades = db.GetAppSetting("Features", "ShowOnlyAzureStackQuotaBlades");
            bool showOnlyAzureStackQuotaBladesEnabled = (showOnlyAzureStackQuotaBlades == null) ? false : StringExtenstions.TryParseBool(showOnlyAzureStackQuotaBlades.Value, false);
            licensedFeatures.Settings.Add("ShowOnlyAzureStackQuotaBlades", showOnlyAzureStackQuotaBladesEnabled.ToString());

            licensedFeatures.Settings.Add("IsValidLicense", isValidLicense.ToString());

            // InvalidationBufferPeriodExpiry is present only for an invalid license, so readers of
            // Settings must treat the key as optional.
            if (!isValidLicense)
            {
                licensedFeatures.Settings.Add("InvalidationBufferPeriodExpiry", BillingLicenseManager.GetInvalidationBufferPeriodExpiry(db));
            }
        }

        /// <summary>
        /// Gathers current usage counts keyed by quota name, then writes each count onto the
        /// matching quota of every enabled feature.
        /// </summary>
        private static void GetQuotaConsumption(ISelbeLixBillingRepository db, ProductFeatures licensedFeatures)
        {
            var subscriptionCount = db.GetActiveSubscriptionsCount();
            var pricingProfileCount = db.GetPricingProfilesCount();
            var alertRulesCount = db.GetAlertRulesCount();
            var extensionSettings = db.GetAppSettings("UsageExtensions");
            // Both extension counts default to 2 when the stored text cannot be parsed as an int.
            int usageExtensionsConfigured = StringExtenstions.TryParseInt(extensionSettings.FirstOrDefault(x => x.Key == "UsageExtensionsCount").Value, 2);
            int recordTypesPerExtensionConfigured = StringExtenstions.TryParseInt(extensionSettings.FirstOrDefault(x => x.Key == "RecordTypesPerExtensionCount").Value, 2);

            var type = new LicenseQuotaDetails() { ConsumedQuotas = new Dictionary<string, int>()
            {
                { "MaxPricingProfiles", pricingProfileCount }, { "MaxSubscriptions", subscriptionCount }, { "MaxNotificationRules", alertRulesCount },
                { "MaxUsageExtensions", usageExtensionsConfigured}, { "MaxRecordTypesPerExtension", recordTypesPerExtensionConfigured }
                } 
            };

            // The VAC subscription count is queried only when VACIntegration is among the enabled
            // features, so in any other case a MaxVACSubscriptions quota ends up with 0.
            if (licensedFeatures.EnabledFeatures.FirstOrDefault(l => l.Name.Equals("VACIntegration")) != null)
            {
                var vacSubscriptionCount = db.GetVacSubscriptionsCount();
                type.ConsumedQuotas.Add("MaxVACSubscriptions", vacSubscriptionCount);
            }

            foreach (var feature in licensedFeatures.EnabledFeatures)
            {
                foreach (var quota in feature.Quotas)
                {
                    // Quotas whose names have no collected count get 0. A name shared by several
                    // features, such as MaxSubscriptions, receives the same count on each of them.
                    quota.Consumed = type.ConsumedQuotas.ContainsKey(quota.Name) ? type.ConsumedQuotas[quota.Name] : 0;
                }
            }
        }

        /// <summary>
        /// Shows the extend-trial option only for a trial license that has already expired or has 0
        /// to 7 days left, inclusive. For example, 7 remaining days shows it and 8 does not.
        /// </summary>
        private static bool IsShowExtendTrialLicense(ProductFeatures licensedFeatures)
        {
            if (!BillingLicenseManager.IsTrialLicense())
            {
                return false;
            }

            if (BillingLicenseManager.IsLicenseExpired())
            {
                return true;
            }

            return (licensedFeatures.LicenseRemainingDays >= 0 && licensedFeatures.LicenseRemainingDays <= 7) ? true : false;
        }
    }
}

/*
 * Reads and writes application settings kept as group-and-key rows in the AppSettings table, and
 * adds a few monthly subscription queries and clock helpers on the same context. Nearly every
 * getter goes through GetAppSetting, which returns a tracked entity, so the add and update methods
 * can change that entity and then call SaveChanges. Some readers fall back to a default when a row
 * is missing or does not parse, and a few also insert that default. Others expect the row to
 * exist. Encrypted values are decrypted either with the context's passphrase field or with the
 * SettingsPassphrase entry from the configuration file, depending on the method.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Security.Cryptography;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Microsoft.WindowsAzure.Server.Common;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Collections;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Core;
using System.Collections.Concurrent;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Common;
using SelbeLix.Payment.Contracts;
using Log = SelbeLix.WAP.Billing.Common.Log;
using SelbeLix.Billing.AppSettings.Utilities;
using System.Data.SqlClient;
using System.Text.RegularExpressions;



namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {
        /// <summary>
        /// Returns the subscriptions created in the cycle's month and not deleted, plus those
        /// deleted in that month. The two queries split on IsDeleted, so no row can be in both
        /// lists, and the Union keeps every row from each. Month and year are compared separately,
        /// so a subscription created on any day of the cycle month matches.
        /// </summary>
        public List<SubscriptionInfo> GetSubscriptionSummaryForMonth(BillingCyclePeriodInput billingCycle)
        {
            List<SubscriptionInfo> summaryList = new List<SubscriptionInfo>();
            DateTime currentDateTime = billingCycle.GetDateTime();
            int cycleMonth = currentDateTime.Month;
            int cycleYear = currentDateTime.Year;

            var addedSubscriptionIds = Subscriptions.Where(s => (!s.IsDeleted) &&
                                                                (s.CreatedTime.Month == cycleMonth && s.CreatedTime.Year == cycleYear))
                                                    .ToList();

            var deletedSubscriptionIds = Subscriptions.Where(s => (s.IsDeleted) &&
                                                                  (s.DeletedTime.Month == cycleMonth && s.DeletedTime.Year == cycleYear))
                                                      .ToList();

            foreach (var subscription in addedSubscriptionIds.Union(deletedSubscriptionIds).ToList())
            {
                SubscriptionInfo subscriptionInfo = new SubscriptionInfo();
                DataMapper.Map<SubscriptionData, SubscriptionInfo>(subscription, subscriptionInfo);
                summaryList.Add(subscriptionInfo);
            }

            return summaryList;
        }

        /// <summary>
        /// Eager-loads PricingProfile only when asked, so callers that only need IDs avoid the
        /// join. The user filter runs in the database; FilterSubscriptionsForMonth then narrows the
        /// loaded list to the month.
        /// </summary>
        public IEnumerable<ISubscriptionData> GetManagedSubscriptionsOfUserForMonth(DateTime month, string userId, bool includePricingProfile)
        {
            var queryEx = Subscriptions.AsQueryable();
            if (includePricingProfile)
            {
                queryEx = queryEx.Include("PricingProfile");
            }

            var subscriptions = queryEx.Where(s => s.CoAdminIds.Contains(userId)).ToList();
            return FilterSubscriptionsForMonth(month, subscriptions);
        }

        public List<string> GetManagedSubscriptionIdsOfUserForMonth(DateTime month, string userId)
        {
            return GetManagedSubscriptionsOfUserForMonth(month, userId,false)
                .Select(s => s.SubscriptionId)
                .ToList();
        }

        public virtual DbSet<AppSettingData> AppSettings { get; set; }

        public IEnumerable<IAppSettingData> GetAppSettings()
        {
            return AppSettings.ToList();
        }

        public IEnumerable<string> GetAppSettingsGroups()
        {
            return AppSettings.Select(x => x.Group).Distinct().ToList();
        }

        /// <summary>
        /// Lookups match Group and Key exactly, so the comparison follows the database collation.
        /// </summary>
        public virtual IEnumerable<IAppSettingData> GetAppSettings(string settingsGroup)
        {
            return AppSettings.Where(s => s.Group == settingsGroup).ToList();
        }

        /// <summary>
        /// SingleOrDefault returns null when no row matches and throws when two rows share the same
        /// group and key. Callers rely on the pair being unique. The entity it returns is tracked,
        /// so changes to it are saved by the next SaveChanges.
        /// </summary>
        public virtual IAppSettingData GetAppSetting(string settingsGroup, string key)
        {
            return AppSettings.SingleOrDefault(s => s.Group == settingsGroup && s.Key == key);
        }

        /// <summary>
        /// On an existing row only Value and LastUpdatedTime change. IsEncrypted and Version keep
        /// their stored values, which is what sets this apart from AddOrUpdateAppSetting.
        /// </summary>
        public void AddAppSetting(IAppSettingData setting)
        {
            var foundSetting = GetAppSetting(setting.Group, setting.Key);
            if (foundSetting != null)
            {
                foundSetting.LastUpdatedTime = DateTime.UtcNow;
                foundSetting.Value = setting.Value;
            }
            else
            {
                AppSettings.Add(new AppSettingData(setting));
            }

            this.SaveChanges();
        }

        /// <summary>
        /// Unlike AddAppSetting, an existing row also takes the incoming IsEncrypted and Version.
        /// That keeps the flags consistent when a value switches between plain and encrypted form.
        /// </summary>
        public void AddOrUpdateAppSetting(IAppSettingData setting)
        {
            var foundSetting = GetAppSetting(setting.Group, setting.Key);
            if (foundSetting != null)
            {
                foundSetting.IsEncrypted = setting.IsEncrypted;
                foundSetting.Version = setting.Version;
                foundSetting.LastUpdatedTime = DateTime.UtcNow;
                foundSetting.Value = setting.Value;
            }
            else
            {
                AppSettings.Add(new AppSettingData(setting));
            }

            this.SaveChanges();
        }

        /// <summary>
        /// Never overwrites an existing row, so a value changed by an administrator survives
        /// repeated calls. Any failure is logged and swallowed, so callers continue without knowing
        /// whether the row was written.
        /// </summary>
        public void CreateAppSettingIfNotExists(string group, string key, string value, bool isEncrypted = false)
        {
            try
            {
                var foundSetting = GetAppSetting(group, key);
                if (foundSetting != null)
                {
                    return;
                }

                string encryptionVersion = null;

                if (isEncrypted)
                {
                    // Encrypted values are written with the context's passphrase field and tagged
                    // with version "1.0". Plain values keep a null Version.
                    value = SecurityHelper.SymmetricEncrypt(value, passphrase);
                    encryptionVersion = "1.0";
                }

                this.AddAppSetting(new AppSettingData()
                {
                    Group = group,
                    Key = key,
                    LastUpdatedTime = DateTime.UtcNow,
                    UpdatedByUser = "System",
                    Value = value,
                    IsEncrypted = isEncrypted,
                    Version = encryptionVersion
                });
            }
            catch(Exception ex)
            {
                var message = string.Format("CreateAppSettingIfNotExists: Error occured while adding {0}.{1} setting to the AppSettings table.\nException:\n{2}",group,key,ex);
                SelbeLix.WAP.Billing.Common.Log.WriteError(LogSourceName, message);
            }
        }

        /// <summary>
        /// The result is cached in a field once it is positive, so later calls skip the database. A
        /// stored zero or negative value is not cached and is read again on every call.
        /// </summary>
        public decimal GetMaxMonthlyUnitPriceAllowedSetting()
        {
            if (_MaxMonthlyUnitPriceAllowed > (new decimal(0))) return _MaxMonthlyUnitPriceAllowed;

            var materialSetting = this.GetAppSetting("MiscSettings", "MaxMonthlyUnitPriceAllowed");
            // The default is derived from the hourly limit times 24 hours times 31 days. With the
            // hourly default of 100, this gives 100 × 24 × 31 = 74400.
            decimal valueAttempt = GetMaxHourlyUnitPriceAllowedSetting() * new decimal(24) * new decimal(31);
            if (materialSetting != null)
            {
                 // An unparsable stored value falls back to the derived default rather than
                 // failing.
                 valueAttempt = materialSetting.Value.TryParseDecimal(valueAttempt);
            }
            else
            {
                // A missing row is created with the derived default, so the next read finds a real
                // row.
                this.CreateAppSettingIfNotExists("MiscSettings", "MaxMonthlyUnitPriceAllowed", valueAttempt.ToString(),false);
            }

            _MaxMonthlyUnitPriceAllowed = valueAttempt;
            return _MaxMonthlyUnitPriceAllowed;
        }

        public decimal GetMaxHourlyUnitPriceAllowedSetting()
        {
            // Same caching rule as the monthly limit: only a positive value is kept in the field.
            if (_MaxHourlyUnitPriceAllowed > decimal.Zero) return _MaxHourlyUnitPriceAllowed;
          
                var materialSetting = this.GetAppSetting("MiscSettings", "MaxHourlyUnitPriceAllowed");
                // The default is 100. It is used when the row is missing, when the value does not
                // parse, and as the value written on first use.
                decimal valueAttempt = new decimal(100);
                if (materialSetting != null)
                {
                    valueAttempt = materialSetting.Value.TryParseDecimal(valueAttempt);
                }
                else
                {
                    this.CreateAppSettingIfNotExists("MiscSettings","MaxHourlyUnitPriceAllowed", valueAttempt.ToString(),false);
                }

                _MaxHourlyUnitPriceAllowed = valueAttempt;
                return _MaxHourlyUnitPriceAllowed;
         }

        /// <summary>
        /// Returns -1 when the DatabaseVersion row is missing or does not parse, so any real
        /// version compares as newer.
        /// </summary>
        public int GetCurrentConfiguredDBVersion()
        {
            var materialSetting = this.GetAppSetting("MiscSettings", "DatabaseVersion");
            var dbVersion = -1;
            if (materialSetting != null)
            {
                dbVersion = materialSetting.Value.TryParseInt(dbVersion);
            }

            return dbVersion;
        }

        /// <summary>
        /// Only moves the version forward. For example, with 5 stored, a request for 7 writes "7",
        /// a request for 3 logs an error and a request for 5 logs a debug note; neither of the last
        /// two changes anything.
        /// </summary>
        public void UpdateCurrentConfiguredDBVersion(int newDBVersion)
        {
            var oldVersion = GetCurrentConfiguredDBVersion();
            if (newDBVersion < oldVersion)
            {
                var wrongVersionMessage = string.Format(
                    "Cannot update DB Version. Expected DB Version: {0} is lesser than the current DB Version: {1}",
                    newDBVersion, oldVersion);
                Log.WriteError(LogSourceName, wrongVersionMessage);
                return;
            }
            else if (newDBVersion == oldVersion)
            {
                var sameVersionMessage = string.Format(
                "DB is already at version {0}. Not updating.",
                newDBVersion);
                Log.WriteDebug(LogSourceName, sameVersionMessage);
                return;
            }

            // The row is read again because GetCurrentConfiguredDBVersion returns only the number.
            // If it does not exist yet, a new entity is added and then gets its value set like an
            // existing one.
            var materialSetting = this.GetAppSetting("MiscSettings", "DatabaseVersion");
            if(materialSetting == null)
            {
                var databaseVersionSetting = new AppSettingData()
                {
                    Group = "MiscSettings",
                    Key = "DatabaseVersion",
                    UpdatedByUser = "System",
                    LastUpdatedTime = DateTime.UtcNow,
                };
                AppSettings.Add(databaseVersionSetting);
                materialSetting = databaseVersionSetting;
            }

            materialSetting.Value = newDBVersion.ToString();
            this.SaveChanges();
        }

        public MFAParams GetMFASettings()
        {
            // The settings are read without tracking, so decrypting them in place does not change
            // what a later SaveChanges on this context stores.
            var MFAAppSettings = AppSettings.AsNoTracking().Where(s => s.Group == "Csp").ToList();
            foreach (var setting in MFAAppSettings)
            {
                if (setting.IsEncrypted)
                {
                    setting.Value = AppSettingsPersistor.GetDecryptedValue(setting);
                }
            }

            // Every listed key is expected in the Csp group; a missing one makes FirstOrDefault
            // return null, and reading Value then throws.
            return new SelbeLix.WAP.Billing.Common.Contracts.MFAParams()
            {
                ApplicationSecret = MFAAppSettings.FirstOrDefault(x => x.Key == "ApplicationSecret").Value,
                AuthenticationAuthorityEndpoint =
                    MFAAppSettings.FirstOrDefault(x => x.Key == "AuthenticationAuthorityEndpoint")
                        .Value,
                AuthenticationApplicationId =
                    MFAAppSettings.FirstOrDefault(x => x.Key == "AuthenticationApplicationId")
                        .Value,
                ResourceUrl = MFAAppSettings.FirstOrDefault(x => x.Key == "ResourceUrl").Value,
                Domain = MFAAppSettings.FirstOrDefault(x => x.Key == "Domain").Value,
                RedirectUrl = MFAAppSettings.FirstOrDefault(x => x.Key == "RedirectUrl").Value
            };
        }



        public virtual bool GetGlobalTaxSetting()
        {
            // A missing setting row or an unparsable value counts as false.
            return (this.GetAppSetting("TaxRate", "ApplyTax")?.Value).TryParseBool(false);
        }

        /// <summary>
        /// Unlike GetGlobalTaxSetting, this dereferences the row directly, so the row must exist.
        /// Only an unparsable value falls back to false.
        /// </summary>
        public bool GetInvoiceLineItemSettingForTaxNotApplicable()
        {
            return this.GetAppSetting("TaxRate", "AddInvoiceLineItemForPricesDoNotIncludeTax").Value.TryParseBool(false);
        }

        /// <summary>
        /// The stored value is a comma-separated header list. Each name is trimmed, and because
        /// Select is deferred, the trimming runs only when the caller enumerates the result. The
        /// row for the chosen key must exist.
        /// </summary>
        public IEnumerable<string> GetCsvColumnOrder(bool isOverallUsage)
        {
            var key = isOverallUsage ? "CsvColumnOrderForAllUsers" : "CsvColumnOrderForSubscription";
            var csvColumnOrder = this.GetAppSetting("CsvCustomSettings", key).Value;
            var headers = csvColumnOrder.SplitX(',').Select(s => s.Trim());
            return headers;
        }

        /// <summary>
        /// Same parsing as GetCsvColumnOrder, for the invoice export key.
        /// </summary>
        public IEnumerable<string> GetCsvColumnOrderForInvoice()
        {
            var key = "CsvColumnOrderForAllInvoices";
            var csvColumnOrder = this.GetAppSetting("CsvCustomSettings", key).Value;
            var headers = csvColumnOrder.SplitX(',').Select(s => s.Trim());
            return headers;
        }

        /// <summary>
        /// Parses "name:friendly" pairs separated by commas. For example, "A: Alpha, B :Beta" gives
        /// A→Alpha and B→Beta. Pairs without exactly one colon are dropped, and a repeated name
        /// makes ToDictionary throw. A missing row returns null rather than an empty dictionary.
        /// </summary>
        public IDictionary<string, string> GetFriendlyProviderNames()
        {
            var key = "ProviderFriendlyName";
            var friendlyProviderNames = this.GetAppSetting("InvoicePdf", key)?.Value;
            return friendlyProviderNames?.Split(',').Select(s => s.Split(':')).Where(part => part.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
        }

        /// <summary>
        /// Same parsing as the other CSV column orders, for the VM summary export.
        /// </summary>
        public IEnumerable<string> GetCsvColumnOrderForVMSummary()
        {
            var key = "CsvColumnOrderForVMSummary";
            var csvColumnOrder = this.GetAppSetting("CsvCustomSettings", key).Value;
            var headers = csvColumnOrder.SplitX(',').Select(s => s.Trim());
            return headers;
        }

        /// <summary>
        /// Loads the whole CsvCustomSettings group once and picks each key from memory. An
        /// unparsable round-off gives 0 and an unparsable quote flag gives false, but each key's
        /// row must be present.
        /// </summary>
        public DefaultCsvSettingsOut GetDefaultCsvSettings()
        {
            var csvSettings = this.GetAppSettings("CsvCustomSettings").ToList();
            return new DefaultCsvSettingsOut()
            {
                DateFormatInCsv = csvSettings.FirstOrDefault(x => x.Key == "DefaultDateFormatInCsv").Value,
                DecimalRoundOffInCsv = csvSettings.FirstOrDefault(x => x.Key == "DefaultDecimalRoundOffInCsv").Value.TryParseInt(0),
                DateFormatForCsvFileName = csvSettings.FirstOrDefault(x => x.Key == "DefaultDateFormatForCsvFileName").Value,
                RemoveQuotesForDecimalsInCsv = csvSettings.FirstOrDefault(x => x.Key == "RemoveQuotesForDecimalsInCsv").Value.TryParseBool(false)
            };
        }

        /// <summary>
        /// The row must exist; a missing row throws on Value.
        /// </summary>
        public string GetDefaultCspCustomerDomainSuffix()
        {
            var domainSuffix = this.GetAppSetting("Csp", "DefaultCustomerDomainSuffix");
            return  domainSuffix.Value;
        }

        /// <summary>
        /// These lookups match on Key alone across all groups and take the first row found. Only
        /// WapServer is optional: when it is absent the method returns null, and otherwise the
        /// other three keys are expected to exist.
        /// </summary>
        public IWapServerInfoOut GetWapServerInfo()
        {
            var wapServer = AppSettings.FirstOrDefault(x => x.Key == "WapServer");
            if (wapServer == null) return null;
            var server = wapServer.Value;
            var isIntegratedSecurity = AppSettings.FirstOrDefault(x => x.Key == "IsIntegratedSecurity").Value;
            var wapServerUserName = AppSettings.FirstOrDefault(x => x.Key == "WapServerUserName").Value;
            var wapServerPassword = AppSettings.FirstOrDefault(x => x.Key == "WapServerPassword").Value;

            return new WapServerInfoOut()
            {
                WapServer = server,
                IsIntegratedSecurity = isIntegratedSecurity,
                WapServerUserName = wapServerUserName,
                WapServerPassword = SecurityHelper.SymmetricDecrypt(wapServerPassword, passphrase)
            };
        }

        /// <summary>
        /// Returns every VacService setting by key, with VeeamPassword replaced by its decrypted
        /// form when present. Other values come back exactly as stored.
        /// </summary>
        public Dictionary<string, string> GetVacSettings()
        {
            var vacSettings = GetAppSettings("VacService").ToDictionary(k => k.Key, k => k.Value);

            if (vacSettings.ContainsKey("VeeamPassword"))
            {
                vacSettings["VeeamPassword"] = GetDecryptedValue(vacSettings["VeeamPassword"]);
            }

            return vacSettings;
        }

        /// <summary>
        /// Same pattern as GetVacSettings: the PaymentGateway group is returned as stored, except
        /// StripeSecretKey, which is decrypted when present.
        /// </summary>
        public Dictionary<string, string> GetStripeSettings()
        {
            var stripeSettings = GetAppSettings("PaymentGateway").ToDictionary(k => k.Key, k => k.Value);

            if (stripeSettings.ContainsKey("StripeSecretKey"))
            {
                stripeSettings["StripeSecretKey"] = GetDecryptedValue(stripeSettings["StripeSecretKey"]);
            }

            return stripeSettings;
        }

        /// <summary>
        /// Reads the SettingsPassphrase entry from the configuration file on every call. That is a
        /// different source from the passphrase field used by the other decrypting methods.
        /// </summary>
        private static string GetDecryptedValue(string toBeDecrypted)
        {
            string settingsPassphrase = System.Configuration.ConfigurationManager.AppSettings["SettingsPassphrase"];
            var decryptedValue = SecurityHelper.SymmetricDecrypt(toBeDecrypted, settingsPassphrase);

            return decryptedValue;
        }

        /// <summary>
        /// Truncates the current UTC time to midnight on day 1 of its month. For example, any time
        /// on day 15 gives day 1 of the same month.
        /// </summary>
        public DateTime GetCurrentMonth()
        {
            var currentDate = DateTime.UtcNow;
            var currentMonth = new DateTime(currentDate.Year, currentDate.Month, 1);
            return currentMonth;
        }

        /// <summary>
        /// Adds one month to the start of the current month, so December rolls over to January 1 of
        /// the next year.
        /// </summary>
        public DateTime GetNextBillingCycle()
        {
            return GetCurrentMonth().AddMonths(1);
        }

        public DateTime GetNextHour()
        {
            return DateTime.UtcNow.AddHours(1);
        }

        public virtual DbSet<ResourceUtilizationData> ResourceUtilization { get; set; }
        public virtual DbSet<BillingUserInvoiceData> BillingUserInvoices { get; set; }
        public virtual DbSet<BillingUserInvoiceLineItemData> UserInvoiceLineItems { get; set; }
        /// <summary>
        /// Defaults to enabled both when the row is missing and when its value does not parse.
        /// </summary>
        public bool IsUsageTrackerEnabled()
        {
            var usageTrackerEnabled = this.GetAppSetting("UsageTracker", "UsageTrackerEnabled");
            if(usageTrackerEnabled != null)
            {
				return usageTrackerEnabled.Value.TryParseBool(true);
			}
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The built-in URL is used when the row is missing or its value is null or empty. A value
        /// of only spaces is still used as the URL.
        /// </summary>
        public string UsageTrackerUrl()
        {
            var trackerUrlSetting = this.GetAppSetting("UsageTracker", "UsageTrackerUrl");
            var usageTrackerUrl = "https://usage-tracker.example/api/Usage";
            if(trackerUrlSetting != null && !string.IsNullOrEmpty(trackerUrlSetting.Value))
            {
                usageTrackerUrl = trackerUrlSetting.Value;
			}

            return usageTrackerUrl;
        }

        /// <summary>
        /// The stored value is in minutes. The default is 12 hours, which is 720 minutes, and it
        /// applies when the row is missing or does not parse; for example, a stored "30" gives 30
        /// minutes.
        /// </summary>
        public TimeSpan UsageTrackerUploadInterval()
        {
            var usageTrackerInterval = this.GetAppSetting("UsageTracker", "UsageTrackerUploadIntervalMinutes");
            var USAGETRACKER_UPLOAD_INTERVAL_DEFAULT = TimeSpan.FromHours(12);
            var uploadIntervalTimespan = USAGETRACKER_UPLOAD_INTERVAL_DEFAULT;
            if(usageTrackerInterval != null)
            {
                var usageTrackerDefaultIntervalInMinutes = (int)USAGETRACKER_UPLOAD_INTERVAL_DEFAULT.TotalMinutes;
                uploadIntervalTimespan = TimeSpan.FromMinutes(usageTrackerInterval.Value.TryParseInt(usageTrackerDefaultIntervalInMinutes));
			};

            return uploadIntervalTimespan;
        }
    }
}

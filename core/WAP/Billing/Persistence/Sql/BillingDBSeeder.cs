/*
 * Brings a billing database up to date: it seeds a default pricing profile and default app
 * settings, then rewrites stored pricing profiles, subscriptions, invoices, line items, credits,
 * tenant profiles, quotas and usage-processing state to fit newer columns and rules.
 * SeedAndMigrateData runs the steps in a fixed order over one shared BillingDbContext, and several
 * steps read values that an earlier step wrote. Many one-time steps check a "DbMigration" app
 * setting: they return when it reads as true, and otherwise do their work, set the flag to
 * true.ToString() and save both together. The other steps run on every call over rows picked by a
 * filter, or pass defaults through AddOrUpdateIfNotExists to the context. Many steps log a failure
 * under LogSourceName and rethrow it; whether logged or not, an exception ends the remaining
 * steps.
 */
using SelbeLix.Billing.AppSettings.Utilities;
using SelbeLix.Payment.Contracts.DataContracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    /// <summary>
    /// The class keeps no state besides the context it is given. Running SeedAndMigrateData again
    /// makes the flag-guarded steps return early, while the unguarded steps apply their filters
    /// again.
    /// </summary>
    class BillingDBSeeder
    {
        /// <summary>
        /// Every step reads and writes through this one context. A change that one step tracks but
        /// does not save is written by the next SaveChanges call, whichever step makes it.
        /// </summary>
        readonly BillingDbContext context;

        /// <summary>
        /// The caller owns the context and its lifetime; the seeder only keeps the reference and
        /// never disposes it.
        /// </summary>
        public BillingDBSeeder(BillingDbContext context)
        {
            this.context = context;
        }        

        /// <summary>
        /// The order passes data from step to step. MigratePlanType assigns MinimumMonthlyFee
        /// before MigratePricingProfileFPPPlans selects on it. MigratePricingProfilePromotions
        /// fills PromotionType before MigrateSubscriptionPromotions rebuilds entries from it.
        /// MigrateQuotas creates the quota rows whose JSON MigrateCspSettingInQuotaTable rewrites.
        /// MigrateBillingInvoiceLineItem adds items without ServiceType or Provider just before the
        /// next step fills rows that lack both. An exception from any step ends the call; steps
        /// that already saved stay saved, and finished flag-guarded steps are skipped on the next
        /// call.
        /// </summary>
        public void SeedAndMigrateData()
        {
            // The default pricing profile is seeded first, before any step that reads or rewrites
            // pricing profiles.
            new DefaultPricingProfileSeeder().Seed(context);
            MigrateUnitMultiplerToFormula();
            // App setting defaults are passed to the context early, before the migrations below
            // that look up settings in the same tables.
            AddDefaultSettingsToAppSettings();
            MigratePlanType();
            MigratePricingProfileType();
            MigratePricingProfileMarkupSettings();
            MigrateCatalogInfo();
            MigratePricingProfilePromotions();
            MigrateSubscriptionPromotions();
            FixSubscriptionDeletedTime();
            MigrateSignupDateInTenantBasicProfile();
            MigratePricingProfileFPPPlans();
            MigrateCurrencyCodeInTenantBasicProfile();
            MigrateAddOnRequests();
            MigrateBillingInvoiceLineItem();
            MigrateServiceTypeAndProviderInLineItemsTables();
            MigrateCurrencySymbolInUserCreditsTables();
            CreateResetUsageStoredProcedure();
            UpdateSubscriptionNameForInvoices();
            AddDefaultCspSettingsToAppSettings();
            // The aggregator positions are set only after the earlier data fixes have run.
            UpdateLastProcessedIdForAggregators();
            MigrateQuotas();
            MigrateCspSettingInQuotaTable();
            // The settings migration runs only in a WAP build, and last, after every default above
            // has gone to the context.
            if (BillingBuildConfigurationHelper.IsWap())
            {
                AppSettingsMigrator.MigrateAllSettings(context, LogSourceName);
            }
        }


        /// <summary>
        /// Sets the LastUsageId of three aggregator states once, so each one resumes at the first
        /// record of its source table that is still unprocessed. The state rows and the flag are
        /// saved together at the end.
        /// </summary>
        private void UpdateLastProcessedIdForAggregators()
        {
            const string group = "DbMigration";
            const string key = "IsLastProcessedIdUpdatedForAggregators";
            var setting = context.GetAppSetting(group, key);
            // One-time guard. A flag that exists and parses as true means the work is done, so
            // nothing runs. A missing flag, or one holding any other value, lets the body run, and
            // the existing flag row is then reused rather than added a second time.
            if (setting != null && StringExtenstions.TryParseBool(setting.Value))
            {
                return;
            }

            // Each id is one less than the Id of the first unprocessed record returned for that
            // table, so the aggregator's last used id sits just before it. Example: if the first
            // unprocessed hourly record has Id 501, usageRecordId is 500. When no record is
            // unprocessed, ?. yields null, the subtraction stays null and ?? turns it into 0.
            var usageRecordId = context.BillingHourlyRecords.FirstOrDefault(i => !i.IsProcessed)?.Id - 1 ?? 0;
            var dailyRecordId = context.BillingDailyRecords.FirstOrDefault(i => !i.IsProcessed)?.Id - 1 ?? 0;
            var monthlyRecordId = context.BillingMonthlyRecords.FirstOrDefault(i => !i.IsProcessed)?.Id - 1 ?? 0;
            var stateList = context.State.ToList();
            if (stateList != null)
            {
                foreach (var state in stateList)
                {
                    // Each aggregator state gets its id from a different table: the daily
                    // aggregator from hourly records, the monthly aggregator from daily records
                    // and the monthly summary aggregator from monthly records. A state with any
                    // other name keeps its LastUsageId.
                    switch (state.StateName)
                    {
                        case "BillingDailyAggregator":
                            // A negative id, which a first unprocessed record with Id 0 would
                            // produce, is stored as 0.
                            state.LastUsageId = usageRecordId < 0 ? 0 : usageRecordId;
                            break;
                        case "BillingMonthlyAggregator":
                            state.LastUsageId = dailyRecordId < 0 ? 0 : dailyRecordId;
                            break;
                        case "BillingMonthlySummaryAggregator":
                            state.LastUsageId = monthlyRecordId < 0 ? 0 : monthlyRecordId;
                            break;
                    }
                }
            }
            // The flag is written in the same SaveChanges as the state changes. A failure before
            // that save writes neither, and the next run repeats the whole step.
            if (setting == null)
            {
                context.AddAppSetting(new AppSettingData
                {
                    Group = group,
                    Key = key,
                    Value = true.ToString(),
                    UpdatedByUser = "System"
                });
            }
            else
            {
                setting.Value = true.ToString();
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Once only, gives each pricing profile that is not deleted its own quota row, named after
        /// the profile, and points every subscription of that profile at it. Subscriptions are
        /// matched only by PricingProfileId, so a subscription whose profile is deleted gets no
        /// quota id from this step.
        /// </summary>
        private void MigrateQuotas()
        {
            const string group = "DbMigration";
            const string key = "IsQuotasMigrated";
            var setting = context.GetAppSetting(group, key);
            if (setting != null && StringExtenstions.TryParseBool(setting.Value))
            {
                return;
            }
            new QuotaRepository(context);
            List<IPricingProfileData> pricingProfileList = context
                .GetPricingProfiles(p => !p.IsDeleted)
                .ToList();
            // One settings object is reused for every profile. Each pass overwrites its
            // PricingProfileId and resets both flags to false before handing it to the QuotaData
            // constructor.
            var billingQuotaSettings = new BillingQuotaSettings();
            foreach (var profile in pricingProfileList)
            {
                // The subscriptions are loaded before the quota exists, so that once it is saved
                // they can all be pointed at its id.
                var list = context
                .GetSubscriptions(s => s.PricingProfileId == profile.Id)
                .ToList();
                billingQuotaSettings.PricingProfileId = new int?(profile.Id);
                billingQuotaSettings.EnableEmailNotification = new bool?(false);
                billingQuotaSettings.IsCspEnabledForTenant = new bool?(false);
                QuotaData data = context.Quota.Add(new QuotaData(profile.ProfileName, billingQuotaSettings));
                // The quota is saved here, inside the loop, so that any key the database assigns
                // is already in QuotaId when the subscriptions copy it on the next line.
                context.SaveChanges();
                // These subscription changes are only tracked here. They reach the database with
                // the next profile's save or with the final SaveChanges together with the flag.
                list.ForEach(x => x.QuotaId = data.QuotaId);

            }
            if (setting == null)
            {
                context.AddAppSetting(new AppSettingData
                {
                    Group = group,
                    Key = key,
                    Value = true.ToString(),
                    UpdatedByUser = "System"
                });
            }
            else
            {
                setting.Value = true.ToString();
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Once only, rewrites the JSON settings of every quota so IsCspEnabledForTenant is false.
        /// It runs right after MigrateQuotas, which already writes false into the quotas it
        /// creates.
        /// </summary>
        private void MigrateCspSettingInQuotaTable()   
        {
            const string group = "DbMigration";
            const string key = "IsCspSettingsAddedInQuota";
            var setting = context.GetAppSetting(group, key);
            if (setting != null && StringExtenstions.TryParseBool(setting.Value))
            {
                return;
            }

            // All quotas are loaded, deleted or not, because QuotaData is read here without a
            // filter.
            var quotas = context.Quota.ToList();

            foreach(var q in quotas)
            {
                // JsonConvert.DeserializeObject throws on a null SettingsJson, which ends the step
                // with nothing saved. JSON properties that BillingQuotaSettings does not declare
                // are ignored on read, so serializing the object back drops them from the stored
                // text.
                var settings = JsonConvert.DeserializeObject< BillingQuotaSettings>(q.SettingsJson);
                // Only this flag changes; every other declared setting is written back with the
                // value it was read with.
                settings.IsCspEnabledForTenant = false; 
                var json = JsonConvert.SerializeObject(settings);
                q.SettingsJson = json;
            }

            if (setting == null)
            {
                context.AddAppSetting(new AppSettingData
                {
                    Group = group,
                    Key = key,
                    Value = true.ToString(),
                    UpdatedByUser = "System"
                });
            }
            else
            {
                setting.Value = true.ToString();
            }

            context.SaveChanges();
        }
        /// <summary>
        /// Fills a missing ISOCurrencySymbol on user credit rows and on credit log rows from the
        /// currencies the context reports for each user. It is not flag-guarded: each run looks
        /// only at rows whose symbol is still null, and a row stays null when its user is not a key
        /// of the lookup.
        /// </summary>
        private void MigrateCurrencySymbolInUserCreditsTables()
        {
            #region UserCredits

            var userCreditsWithNoSymbol = context.UserCredits.Where(i => i.ISOCurrencySymbol == null).ToList();

            // Distinct means each user is asked about once, however many of their credit rows lack
            // a symbol.
            var users = userCreditsWithNoSymbol
                .Select(u => u.UserId)
                .Distinct()
                .ToList();

            // The lookup maps a user id to a sequence of currency symbols. FirstOrDefault takes
            // the first one, so a user with several symbols gets only that one, and an empty
            // sequence stores null.
            var userToCurrencyDict = context.GetCurrencyListForUsers(users);
            userCreditsWithNoSymbol.ForEach(u =>
            {
                if (userToCurrencyDict.ContainsKey(u.UserId))
                    u.ISOCurrencySymbol = userToCurrencyDict[u.UserId].FirstOrDefault();
            });

            #endregion
            #region UserCreditsLog
            // The log rows reuse the lookup built for the credit rows instead of asking again;
            // both row sets are saved by the single SaveChanges at the end.
            var logsWithNoSymbol = context.UserCreditsLog.Where(i => i.ISOCurrencySymbol == null).ToList();

            logsWithNoSymbol.ForEach(u =>
            {
                if (userToCurrencyDict.ContainsKey(u.UserId))
                    u.ISOCurrencySymbol = userToCurrencyDict[u.UserId].FirstOrDefault();
            });
            #endregion
            context.SaveChanges();
        }

        /// <summary>
        /// Classifies invoice line items that have neither ServiceType nor Provider by words in
        /// their Description, first in InvoiceLineItems and then, by the same rules, in
        /// UserInvoiceLineItems. A row with only one of the two set is not touched. The step is not
        /// flag-guarded, and a row it classifies no longer matches the filter on later runs.
        /// </summary>
        private void MigrateServiceTypeAndProviderInLineItemsTables()
        {
            // The filter runs in the database; the three passes below then work on the loaded list
            // in memory.
            var lineItemsDataWithNoServiceTypeAndProvider = context.InvoiceLineItems.Where(i => i.ServiceType == null && i.Provider == null).ToList();
            // Contains is an ordinal, case-sensitive match, so a description with "tax" in lower
            // case falls into this Billing pass. Example: "Compute hours" becomes
            // selbelix-billing/Billing, and "Standard Tax" is left to the next pass, which makes
            // it Tax/Tax.
            lineItemsDataWithNoServiceTypeAndProvider
                .Where(i => !i.Description.Contains("Tax") && !i.Description.Contains("Credits of User"))
                .ToList()
                .ForEach(x =>
                {
                    x.Provider = "selbelix-billing";
                    x.ServiceType = "Billing";
                });

            lineItemsDataWithNoServiceTypeAndProvider
                .Where(i => i.Description.Contains("Tax"))
                .ToList()
                .ForEach(x =>
                {
                    x.Provider = "Tax";
                    x.ServiceType = "Tax";
                });

            // This pass runs after the Tax pass. A description holding both "Tax" and "Credits of
            // User" is set to Tax first and then overwritten here, so it ends as UserCredits.
            lineItemsDataWithNoServiceTypeAndProvider
                .Where(i => i.Description.Contains("Credits of User"))
                .ToList()
                .ForEach(x =>
                {
                    x.Provider = "UserCredits";
                    x.ServiceType = "UserCredits";
                });

            // The same three rules run in the same order on the per-user line item table, and both
            // tables are saved together below.
            var userLineItemsDataWithNoServiceTypeAndProvider = context.UserInvoiceLineItems.Where(i => i.ServiceType == null && i.Provider == null).ToList();
            userLineItemsDataWithNoServiceTypeAndProvider
                .Where(i => !i.Description.Contains("Tax") && !i.Description.Contains("Credits of User"))
                .ToList()
                .ForEach(x =>
                {
                    x.Provider = "selbelix-billing";
                    x.ServiceType = "Billing";
                });

            userLineItemsDataWithNoServiceTypeAndProvider
                .Where(i => i.Description.Contains("Tax"))
                .ToList()
                .ForEach(x =>
                {
                    x.Provider = "Tax";
                    x.ServiceType = "Tax";
                });

            userLineItemsDataWithNoServiceTypeAndProvider
                .Where(i => i.Description.Contains("Credits of User"))
                .ToList()
                .ForEach(x =>
                {
                    x.Provider = "UserCredits";
                    x.ServiceType = "UserCredits";
                });

            context.SaveChanges();
        }

        /// <summary>
        /// Passes six Csp defaults to the context. ApplicationSecret is the only one flagged for
        /// encryption.
        /// </summary>
        private void AddDefaultCspSettingsToAppSettings()
        {
            AddOrUpdateIfNotExists("Csp", "DefaultCustomerDomainSuffix", ".onmicrosoft.com", isEncrypted: false);
            AddOrUpdateIfNotExists("Csp", Constants.DefaultAuthenticationType, "App+User", isEncrypted: false);
            AddOrUpdateIfNotExists("Csp", Constants.IsInvokeCspSubscriptionCrudTemplatesFeature, "true", isEncrypted: false);
            AddOrUpdateIfNotExists("Csp", Constants.IsMFAEnabled, "true", isEncrypted: false);
            AddOrUpdateIfNotExists("Csp", "AuthenticationApplicationId", "<authentication-application-id>", isEncrypted: false);
            AddOrUpdateIfNotExists("Csp", "ApplicationSecret", "<application-secret>", isEncrypted: true);
        }
        /// <summary>
        /// Passes five HybrSettings keys, each with an empty value and none flagged for encryption.
        /// AddDefaultSettingsToAppSettings calls this as its last helper.
        /// </summary>
        private void AddDefaultHybrSettingsToAppSettings()
        {
            AddOrUpdateIfNotExists("HybrSettings", Constants.HybrServiceNotificationEventSource, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists("HybrSettings", Constants.ServiceNotificationQueueSasUri, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists("HybrSettings", Constants.HybrApiEndpoint, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists("HybrSettings", "HybrApiUsername", string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists("HybrSettings", "HybrApiPassword", string.Empty, isEncrypted: false);
        }
        /// <summary>
        /// Runs on every call. The first pass gives profiles with plan type None the Subscription
        /// type. The second then marks every profile with a positive MonthlyFee as
        /// MinimumMonthlyFee, whatever type it had. Example: a profile with PlanType None and
        /// MonthlyFee 10 is set to Subscription and then to MinimumMonthlyFee, and the single
        /// SaveChanges stores only the final value.
        /// </summary>
        private void MigratePlanType()
        {
            try
            {
                context.PricingProfiles.Where(p => p.PlanType == PlanTypeEnum.None).ToList()
                .ForEach(x =>
                {
                    // The string column and the enum are set together so that both hold the same
                    // plan type.
                    x.PlanTypeString = PlanTypeEnum.Subscription.ToString();
                    x.PlanType = PlanTypeEnum.Subscription;
                });

                context.PricingProfiles.Where(p => p.MonthlyFee > 0).ToList()
                .ForEach(x =>
                {
                    x.PlanTypeString = PlanTypeEnum.MinimumMonthlyFee.ToString();
                    x.PlanType = PlanTypeEnum.MinimumMonthlyFee;
                });

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                // throw; rethrows the original exception with its stack trace after logging, so
                // SeedAndMigrateData stops at this step.
                Log.WriteError(LogSourceName, "Exception while migrating Plan Type.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Writes the enum name into PricingProfileTypeString for profiles whose enum is
        /// BasePricingProfile. Profiles of any other type are not touched, and the step repeats on
        /// every call.
        /// </summary>
        private void MigratePricingProfileType()
        {
            try
            {
                context.PricingProfiles.Where(p => p.PricingProfileType == PricingProfileTypeEnum.BasePricingProfile).ToList()
                .ForEach(x =>
                {
                    x.PricingProfileTypeString = PricingProfileTypeEnum.BasePricingProfile.ToString();
                });

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating Prcing Profile Type.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Once only, gives every pricing profile, deleted ones included, ApplyMarkupOnlyToBasePP
        /// true and IsAggregateBaseMarkups false, overwriting any earlier values. The flag is saved
        /// in the same SaveChanges as the profiles.
        /// </summary>
        private void MigratePricingProfileMarkupSettings()
        {
            try
            {
                const string group = "DbMigration";
                const string key = "IsMarkupSettingsInPricingProfileMigrated_01242018";
                var setting = context.GetAppSetting(group, key);
                if (setting != null && StringExtenstions.TryParseBool(setting.Value))
                {
                    return;
                }

                context.PricingProfiles.ToList()
                .ForEach(x =>
                {
                    x.ApplyMarkupOnlyToBasePP = true;
                    x.IsAggregateBaseMarkups = false;
                });

                if (setting == null)
                {
                    context.AddAppSetting(new AppSettingData
                    {
                        Group = group,
                        Key = key,
                        Value = true.ToString(),
                        UpdatedByUser = "System"
                    });
                }
                else
                {
                    setting.Value = true.ToString();
                }

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating Prcing Profile Markup Settings.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Turns the included monthly credit of each profile not yet migrated into a promotion. The
        /// amount moves to PromoCredit and the promotion type is chosen from the amount and
        /// IsMonthlyPromoPeriod.
        /// </summary>
        private void MigratePricingProfilePromotions()
        {
            try
            {
                // If SaveChanges throws, the transaction is disposed without Commit, which rolls
                // it back, so no profile is left partly migrated.
                using (var dbContextTransaction = context.Database.BeginTransaction())
                {
                    // A profile that already has a PromotionTypeString is skipped. Every profile
                    // handled here gets a non-empty enum name, which keeps a second run from
                    // moving its credit again.
                    context.PricingProfiles.Where(p => string.IsNullOrEmpty(p.PromotionTypeString)).ToList()
                    .ForEach(x =>
                    {
                        // Example: IncludedMonthlyCreditAmount 25 with IsMonthlyPromoPeriod true
                        // gives PromoCredit 25, IncludedMonthlyCreditAmount 0 and type Monthly;
                        // with the flag false the type is OneTime. An amount of 0 gives
                        // PromoCredit 0 and type None.
                        x.PromoCredit = x.IncludedMonthlyCreditAmount;
                        if (x.IncludedMonthlyCreditAmount > 0)
                        {
                            x.IncludedMonthlyCreditAmount = 0;
                            x.PromotionType = x.IsMonthlyPromoPeriod ? PromotionTypeEnum.Monthly : PromotionTypeEnum.OneTime;
                            x.PromotionTypeString = x.PromotionType.ToString();
                        }
                        else
                        {
                            x.PromotionType = PromotionTypeEnum.None;
                            x.PromotionTypeString = x.PromotionType.ToString();
                        }
                    });

                    context.SaveChanges();
                    dbContextTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating Plan Type.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Once only, rebuilds the SubscriptionPromotions table from scratch. The table is emptied
        /// with raw SQL, and each subscription whose pricing profile has a promotion gets one entry
        /// from that profile, dated by the subscription's CreatedTime. This relies on
        /// MigratePricingProfilePromotions having set PromotionType on the profiles.
        /// </summary>
        private void MigrateSubscriptionPromotions()
        {
            try
            {
                const string group = "DbMigration";
                const string key = "IsSubscriptionPropertiesForPromotionsMigrated_20150425";
                var setting = context.GetAppSetting(group, key);
                if (setting != null && StringExtenstions.TryParseBool(setting.Value))
                {
                    return;
                }

                using (var dbContextTransaction = context.Database.BeginTransaction())
                {
                    // The delete runs inside the context's open transaction, so a failure while
                    // adding entries also undoes the delete.
                    context.Database.ExecuteSqlCommand("delete FROM [dbo].[SubscriptionPromotions]");
                    // Include loads each subscription's pricing profile in the same query, so
                    // reading subscription.PricingProfile below needs no further query per
                    // subscription.
                    var subscriptions = context.Subscriptions.Include("PricingProfile").ToList();
                    foreach (var subscription in subscriptions)
                    {
                        var pp = subscription.PricingProfile;
                        if (pp.PromotionType != PromotionTypeEnum.None)
                        {
                            context.AddSubscriptionPromo(subscription.SubscriptionId, pp.GetPromotionDetails(), subscription.CreatedTime);
                        }
                    }

                    if (setting == null)
                    {
                        context.AddAppSetting(new AppSettingData
                        {
                            Group = group,
                            Key = key,
                            Value = true.ToString(),
                            UpdatedByUser = "System"
                        });
                    }
                    else
                    {
                        setting.Value = true.ToString();
                    }

                    context.SaveChanges();
                    dbContextTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating Plan Type.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs on every call. Profiles with no CatalogName take their ProfileName as the catalog
        /// name, with "N/A" for amount and advertisement; profiles that already have a name are not
        /// touched.
        /// </summary>
        private void MigrateCatalogInfo()
        {
            try
            {
                context.PricingProfiles.Where(pc => pc.CatalogName == null).ToList()
                .ForEach(x =>
                {
                    x.CatalogName = x.ProfileName;
                    x.CatalogAmount = "N/A";
                    x.Advertisement = "N/A";
                });
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating Pricing Catalog Info.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs on every call. It sets SignupDate to the Created time where SignupDate is missing
        /// or falls in an earlier year than Created.
        /// </summary>
        private void MigrateSignupDateInTenantBasicProfile()
        {
            try
            {
                // The predicate is translated to SQL before ToList, so .Value does not throw in
                // .NET here. For example, a SignupDate equal to DateTime.MinValue, whose year is
                // 1, is selected whenever Created is in a later year.
                context.TenantProfiles.Where(tp => tp.SignupDate == null || tp.SignupDate.Value.Year < tp.Created.Value.Year)
                    .ToList()
                    .ForEach(x =>
                    {
                        x.SignupDate = x.Created;
                    });
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating Signup Date in Tenant Basic Profile table.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// For deleted subscriptions whose DeletedTime is earlier than their CreatedTime, moves
        /// DeletedTime forward. Each one gets the result of combining CreatedTime with the latest
        /// EndTime among its daily billing records through the Max extension. All rows are saved in
        /// one transaction.
        /// </summary>
        internal void FixSubscriptionDeletedTime()
        {
            try
            {
                using (var dbContextTransaction = context.Database.BeginTransaction())
                {
                    foreach (var sub in context.Subscriptions.Where(s => s.IsDeleted && s.DeletedTime < s.CreatedTime).ToList())
                    {
                        // This runs one query per subscription. DefaultIfEmpty keeps Max from
                        // working on an empty set when the subscription has no daily records.
                        var maxDailyEndTime = context.BillingDailyRecords.Where(d => d.SubscriptionId == sub.SubscriptionId).Select(d => d.EndTime).DefaultIfEmpty().Max();
                        sub.DeletedTime = sub.CreatedTime.Max(maxDailyEndTime);     //Accuracy is based on Daily Bucket
                    }
                    context.SaveChanges();
                    dbContextTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while fixing Subscriptions' DeletedTime.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Copies the numeric UnitMultiplier as text into UnitMultiplierFormula for rows that have
        /// no formula yet; for example, a multiplier of 1024 becomes the formula "1024". Runs on
        /// every call, and a row that already has a formula is left alone.
        /// </summary>
        public void MigrateUnitMultiplerToFormula()
        {
            try
            {
                context.MeteredResourcePricing.Where(mrp => mrp.UnitMultiplierFormula == null).ToList()
                .ForEach(x =>
                {
                    x.UnitMultiplierFormula = x.UnitMultiplier.ToString();
                });
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while Migrating Unit Multiplier to Formula.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Once only, marks every MinimumMonthlyFee profile with IsMinimumMonthlyFeeApplicable and
        /// then runs the context's FPP subscription migration. It depends on MigratePlanType having
        /// assigned MinimumMonthlyFee earlier in the same call.
        /// </summary>
        public void MigratePricingProfileFPPPlans()
        {
            var group = "DbMigration";
            var key = "IsFPPSubscriptionMigrated_20161130";
            var setting = context.GetAppSetting(group, key);
            if (setting != null && StringExtenstions.TryParseBool(setting.Value))
            {
                return;
            }

            context.PricingProfiles.Where(p => p.PlanType == PlanTypeEnum.MinimumMonthlyFee).ToList()
                .ForEach(x =>
                {
                    x.IsMinimumMonthlyFeeApplicable = true;
                });
            // Called while the profile changes are still unsaved; the SaveChanges at the end
            // writes them together with the flag.
            context.MigrateFPPSubscriptions();

            if (setting == null)
            {
                context.AddAppSetting(new AppSettingData
                {
                    Group = group,
                    Key = key,
                    Value = true.ToString(),
                    UpdatedByUser = "System"
                });
            }
            else
            {
                setting.Value = true.ToString();
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Once only, gives every tenant basic profile returned by the context the CurrencyCode
        /// "USD", replacing any code it already had.
        /// </summary>
        public void MigrateCurrencyCodeInTenantBasicProfile()
        {
            const string group = "DbMigration";
            const string key = "IsCurrencyCodeAddedInTenantBasicProfile_20170103";
            var setting = context.GetAppSetting(group, key);
            if (setting != null && StringExtenstions.TryParseBool(setting.Value))
            {
                return;
            }

            context.GetTenantBasicProfiles().ForEach(x => { x.CurrencyCode = "USD"; });

            if (setting == null)
            {
                context.AddAppSetting(new AppSettingData
                {
                    Group = group,
                    Key = key,
                    Value = true.ToString(),
                    UpdatedByUser = "System"
                });
            }
            else
            {
                setting.Value = true.ToString();
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Once only, copies every subscription add-on into an add-on request row marked
        /// RequestSucceeded. The rows are saved with the flag in one transaction.
        /// </summary>
        private void MigrateAddOnRequests()
        {
            try
            {
                // Captured once, so every copied request carries the same CreatedTime and
                // UpdatedTime.
                var timeNow = DateTime.UtcNow;

                var group = "DbMigration";
                var key = "IsAddOnRequestsMigrated_20170621";
                var setting = context.GetAppSetting(group, key);
                if (setting != null && StringExtenstions.TryParseBool(setting.Value))
                {
                    return;
                }

                using (var dbContextTransaction = context.Database.BeginTransaction())
                {
                    var subscriptionAddOns = context.SubscriptionAddOns;

                    var addOnRequestsList = new List<AddOnRequestStatusData>();
                    if (!subscriptionAddOns.IsNullOrEmpty())
                    {
                        foreach (var x in subscriptionAddOns)
                        {
                            // Each request keeps the add-on's subscription, admin, name, ids and
                            // deletion state. The add-on's own creation time is not copied; the
                            // time of this run is used instead.
                            var requestData = new AddOnRequestStatusData()
                            {
                                SubscriptionId = x.SubscriptionId,
                                AdminId = x.AdminId,
                                AddOnName = x.AddOnName,
                                AddOnId = x.AddOnId,
                                AddOnInstanceId = x.AddOnInstanceId,
                                IsDeleted = x.IsDeleted,
                                DeletedTime = x.DeletedTime,
                                CreatedTime = timeNow,
                                RequestStatus = AddOnStatusEnum.RequestSucceeded,
                                UpdatedTime = timeNow
                            };
                            addOnRequestsList.Add(requestData);
                        }
                        // All requests are added in a single AddRange and written by the
                        // SaveChanges below.
                        context.AddOnRequestStatus.AddRange(addOnRequestsList);
                    }

                    if (setting == null)
                    {
                        context.AddAppSetting(new AppSettingData
                        {
                            Group = group,
                            Key = key,
                            Value = true.ToString(),
                            UpdatedByUser = "System"
                        });
                    }
                    else
                    {
                        setting.Value = true.ToString();
                    }

                    context.SaveChanges();
                    dbContextTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating AddOn Requests.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the whole days left until the first enabled feature's license expires, as text.
        /// TimeSpan.Days truncates toward zero: 36 hours left gives "1", 12 hours past expiry gives
        /// "0", and three and a half days past gives "-3". It requires at least one enabled
        /// feature; with none, the index throws.
        /// </summary>
        public string UpdateLicenseExpiryDays()
        {
            var productFeatures = SelbeLix.WAP.Billing.Common.License.BillingLicenseManager.GetProductFeatures();
            var timeNow = DateTime.UtcNow;
            var diff = productFeatures.EnabledFeatures[0].License.Expiration - timeNow;
            return diff.Days.ToString();                
        }
        /// <summary>
        /// Once only, expands the reported line items stored on each billing invoice into separate
        /// BillingInvoiceLineItemData rows through the invoices repository, inside one transaction
        /// together with the flag.
        /// </summary>
        public void MigrateBillingInvoiceLineItem()
        {
            try
            {
                const string group = "DbMigration";
                const string key = "IsBillingInvoiceDataMigrated_20170713";
                var setting = context.GetAppSetting(group, key);
                if (setting != null && StringExtenstions.TryParseBool(setting.Value))
                {
                    return;
                }

                using (var dbContextTransaction = context.Database.BeginTransaction())
                {
                    var rep = new BillingInvoicesRepository(context);

                    var billingInvoices = rep.GetAllBillingInvoices();

                    foreach (var invoice in billingInvoices)
                    {
                        // Each dictionary entry becomes one line item. The mapper turns the entry
                        // into a name, quantity, units and unit price, while Amount comes straight
                        // from the entry's value. Start and end are the invoice period.
                        var rptLineItemsDict = invoice.ReportedLineItemsDict;
                        foreach (var pair in rptLineItemsDict)
                        {
                            var customInvoiceLineItemData = InvoiceMapper.MapInvoiceLineItem(pair);
                            // Read once per entry, so items written in one run can differ slightly
                            // in time. Within one item, CreatedTime and InvoiceAssociationTime
                            // share this value.
                            var monthNow = DateTime.UtcNow;
                            // ServiceType and Provider are left unset here.
                            // MigrateServiceTypeAndProviderInLineItemsTables, which runs next,
                            // fills them in rows that lack both.
                            var lineItemData = new BillingInvoiceLineItemData()
                            {
                                InvoiceId = invoice.Id,
                                Description = customInvoiceLineItemData.Name,
                                Quantity = customInvoiceLineItemData.Quantity,
                                Units = customInvoiceLineItemData.QuantityUnits,
                                UnitPrice = customInvoiceLineItemData.UnitPrice,
                                Amount = pair.Value,
                                StartTime = invoice.InvoiceStartTime,
                                EndTime = invoice.InvoiceEndTime,
                                CreatedTime = monthNow,
                                InvoiceAssociationTime = monthNow
                            };
                            rep.AddBillingInvoiceLineItem(lineItemData);
                        }
                    }
                    if (setting == null)
                    {
                        context.AddAppSetting(new AppSettingData
                        {
                            Group = group,
                            Key = key,
                            Value = true.ToString(),
                            UpdatedByUser = "System"
                        });
                    }
                    else
                    {
                        setting.Value = true.ToString();
                    }

                    context.SaveChanges();
                    dbContextTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating Billing Invoice Line Items.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Once only, (re)creates the ResetUsage stored procedure, then derives the WAP server
        /// settings, all in one transaction with the flag.
        /// </summary>
        private void CreateResetUsageStoredProcedure()
        {
            try
            {
                const string group = "DbMigration";
                const string key = "IsStoredProcedureCreated_20190612";
                var setting = context.GetAppSetting(group, key);
                if (setting != null && StringExtenstions.TryParseBool(setting.Value))
                {
                    return;
                }

                // Dropping an existing ResetUsage first lets the CREATE below succeed on a
                // database that already has one.
                const string dropProcedureSql = 
                    @"
					IF EXISTS(SELECT* FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = 'ResetUsage')
						DROP PROCEDURE dbo.ResetUsage";

                // ResetUsage rewinds usage processing to @lastProcessedTime. It sets LastUsageId,
                // LastProcessedTime and LastSeenTime on the UsageRecordProcessor state, and only
                // the two times on the three aggregator states. It marks raw usage records from
                // that time on as unprocessed and deletes the derived records, invoices, line
                // items, summaries, credit records, history and cost report rows at or after it.
                // BillingInvoiceSendInfos has no time filter and is emptied. The time arrives as
                // NVARCHAR(30), and SQL Server converts it when comparing.
                const string createProcedureSql =
                @"
				CREATE PROCEDURE ResetUsage
				@lastUsageId BIGINT,
				@lastProcessedTime NVARCHAR(30)
				AS
				BEGIN
					UPDATE[dbo].[UsageProcessingStates]
					SET[LastUsageId] = @lastUsageId
					WHERE StateName = 'UsageRecordProcessor'

					UPDATE[dbo].[UsageProcessingStates]
					SET[LastProcessedTime] = @lastProcessedTime
					WHERE StateName = 'UsageRecordProcessor'

					UPDATE[dbo].[UsageProcessingStates]
					SET[LastSeenTime] = @lastProcessedTime
					WHERE StateName = 'UsageRecordProcessor'

					UPDATE[dbo].[UsageProcessingStates]
					SET[LastProcessedTime] = @lastProcessedTime
					WHERE StateName = 'BillingDailyAggregator'

					UPDATE[dbo].[UsageProcessingStates]
					SET[LastSeenTime] = @lastProcessedTime
					WHERE StateName = 'BillingDailyAggregator'

					UPDATE[dbo].[UsageProcessingStates]
					SET[LastProcessedTime] = @lastProcessedTime
					WHERE StateName = 'BillingMonthlyAggregator'

					UPDATE[dbo].[UsageProcessingStates]
					SET[LastSeenTime] = @lastProcessedTime
					WHERE StateName = 'BillingMonthlyAggregator'

					UPDATE[dbo].[UsageProcessingStates]
					SET[LastProcessedTime] = @lastProcessedTime
					WHERE StateName = 'BillingMonthlySummaryAggregator'
					
					UPDATE[dbo].[UsageProcessingStates]
					SET[LastSeenTime] = @lastProcessedTime
					WHERE StateName = 'BillingMonthlySummaryAggregator'

					UPDATE[dbo].[RawUsageRecords]
					SET IsProcessed = 0
					WHERE IsProcessed <> 0 AND StartTime >= @lastProcessedTime

					DELETE FROM[dbo].[BillingHourlyRecords] WHERE StartTime >= @lastProcessedTime
					DELETE FROM[dbo].[BillingDailyRecords] WHERE StartTime >= @lastProcessedTime
					DELETE FROM[dbo].[BillingInvoiceSendInfos]
					DELETE FROM[dbo].[BillingInvoiceLineItems] WHERE StartTime >= @lastProcessedTime
					DELETE FROM[dbo].[BillingInvoices] WHERE InvoiceStartTime >= @lastProcessedTime
					DELETE FROM[dbo].[BillingUserInvoiceLineItems] WHERE StartTime >= @lastProcessedTime
					DELETE FROM[dbo].[BillingUserInvoices] WHERE InvoiceStartTime >= @lastProcessedTime
					DELETE FROM[dbo].[BillingMonthlyRecords] WHERE StartTime >= @lastProcessedTime
					DELETE FROM[dbo].[BillingMonthlyResourceSummaries] WHERE StartTime >= @lastProcessedTime
					DELETE FROM[dbo].[BillingMonthlyRunningSummary] WHERE StartTime >= @lastProcessedTime
					DELETE FROM[dbo].[ResourceCreditOperations] WHERE UpdatedTime >= @lastProcessedTime
					DELETE FROM[dbo].[ResourceCreditAllocations] WHERE StartDate >= @lastProcessedTime
					DELETE FROM[dbo].[BillingHistory] WHERE StartTime >= @lastProcessedTime
					DELETE FROM[dbo].[DailyTenantCostReport] WHERE StartTime >= @lastProcessedTime
				END";

                using (var dbContextTransaction = context.Database.BeginTransaction())
                {
                    // The drop and the create are sent as two commands because SQL Server requires
                    // CREATE PROCEDURE to be the first statement in its batch.
                    context.Database.ExecuteSqlCommand(dropProcedureSql);
                    context.Database.ExecuteSqlCommand(createProcedureSql);

                    if (setting == null)
                    {
                        context.AddAppSetting(new AppSettingData
                        {
                            Group = group,
                            Key = key,
                            Value = true.ToString(),
                            UpdatedByUser = "System"
                        });
                    }
                    else
                    {
                        setting.Value = true.ToString();
                    }
                    // The WAP server settings are derived only here. They are added on the run
                    // that sets this flag and share its transaction, and later runs skip them
                    // along with the procedure.
                    AddWapServerSettings();
                    context.SaveChanges();
                    dbContextTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while creating Reset usage Stored Procedure \nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Splits the membership connection string on ';' and keeps the value after '=' of each
        /// pair. The server, user name and password are stored from the pairs with those keys. An
        /// empty or missing setting adds nothing.
        /// </summary>
        private void AddWapServerSettings()
        {        
            const string key = "WapMembershipDatabaseConnectionString";          
            var setting = context.GetAppSetting(AppSettingGroups.Core, key);
            if (setting != null)
            {
                if (string.IsNullOrEmpty(setting.Value))
                {
                    return;
                }
                else 
                {
                    // The trimmed pieces keep their original order. A trailing ';' leaves an empty
                    // piece, which has no '=' and is skipped below.
                    var wapMembershipDbConnectoinStringKeyValuePairList = setting.Value.SplitX(';').Select(s => s.Trim()).ToList();
                    // The keys are case-insensitive, so "server", "SERVER" and "Server" are one
                    // entry. A later pair with the same key overwrites the value of an earlier
                    // one.
                    var wapServerKeyValuePairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for(int i =0; i < wapMembershipDbConnectoinStringKeyValuePairList.Count();i++)
                    {
                        // A piece without '=' is ignored rather than treated as a key with an
                        // empty value.
                        if(wapMembershipDbConnectoinStringKeyValuePairList[i].Contains("="))
                        {
                            var splitStringByEqual = wapMembershipDbConnectoinStringKeyValuePairList[i].Split('=');
                            // The key is the trimmed text before the first '='. The value is the
                            // text between the first and second '=' and is not trimmed; for
                            // example "Server=db01" stores "db01" under "Server".
                            wapServerKeyValuePairs[splitStringByEqual[0].Trim()] = splitStringByEqual[1];
                        }
                    }

                    // Each value is looked up by its key name, so the order of the pairs does not
                    // matter, and a key that is absent adds nothing.
                    var wapServer = FindConnectionStringValue(wapServerKeyValuePairs, "Server", "Data Source", "Address", "Addr", "Network Address");
                    var wapServerUserName = FindConnectionStringValue(wapServerKeyValuePairs, "User ID", "UID", "User");
                    var wapServerPassword = FindConnectionStringValue(wapServerKeyValuePairs, "Password", "PWD");
                    // Each of the three values is written only when one of its names was found, so
                    // a connection string without credentials adds just WapServer.
                    if (wapServer != null)
                        AddOrUpdateIfNotExists(AppSettingGroups.Core, "WapServer", wapServer, isEncrypted: false);
                    if (wapServerUserName != null)
                        AddOrUpdateIfNotExists(AppSettingGroups.Core, "WapServerUserName", wapServerUserName, isEncrypted: false);
                    if (wapServerPassword != null)
                        AddOrUpdateIfNotExists(AppSettingGroups.Core, "WapServerPassword", wapServerPassword, isEncrypted: false);
                    // This is written whenever the connection string is non-empty, even when none
                    // of the three values above was found.
                    AddOrUpdateIfNotExists(AppSettingGroups.Core, "IsIntegratedSecurity", false.ToString(), isEncrypted: false);
                }
            }
        }

        /// <summary>
        /// Returns the value of the first name in names that is a key of pairs, using the
        /// dictionary's own comparer, so the case-insensitive lookup built above applies. Returns
        /// null when no name matches or names is empty.
        /// </summary>
        private static string FindConnectionStringValue(Dictionary<string, string> pairs, params string[] names)
        {
            foreach (var name in names)
            {
                string value;
                if (pairs.TryGetValue(name, out value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Once only, copies each subscription's current name onto its billing invoices. The
        /// subscription is looked up again for each invoice, and the names and flag are saved in
        /// one transaction.
        /// </summary>
        private void UpdateSubscriptionNameForInvoices()
        {
            try
            {
                const string group = "DbMigration";
                const string key = "UpdateSubscriptionNameForInvoices_20171127";
                var setting = context.GetAppSetting(group, key);
                if (setting != null && StringExtenstions.TryParseBool(setting.Value))
                {
                    return;
                }

                using (var dbContextTransaction = context.Database.BeginTransaction())
                {
                    var rep = new BillingInvoicesRepository(context);

                    var billingInvoices = rep.GetAllBillingInvoices();

                    foreach (var invoice in billingInvoices)
                    {
                        var subscriptionId = invoice.SubscriptionId;
                        var subscription = context.GetSubscriptionById(subscriptionId);
                        invoice.SubscriptionName = subscription.SubscriptionName;
                    }

                    if (setting == null)
                    {
                        context.AddAppSetting(new AppSettingData
                        {
                            Group = group,
                            Key = key,
                            Value = true.ToString(),
                            UpdatedByUser = "System"
                        });
                    }
                    else
                    {
                        setting.Value = true.ToString();
                    }

                    context.SaveChanges();
                    dbContextTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while updating Subscription Name for invoices.\nException:\n{0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Passes default values for many setting groups to the context through
        /// AddOrUpdateIfNotExists, then calls the helper methods below for grouped defaults. It is
        /// not flag-guarded and runs on every call.
        /// </summary>
        public void AddDefaultSettingsToAppSettings()
        {
            AddOrUpdateIfNotExists("Reports", AppSettingKeys.ResourceUtilizationReportMaxCount, "50", isEncrypted: false);
            AddOrUpdateIfNotExists("Core", Constants.IsAllowOnlyWhiteListedIPs, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists("Core", Constants.WhiteListedIPsCSV, "", isEncrypted: false);
            AddOrUpdateIfNotExists("UsageProcessor", AppSettingKeys.CatchupHoursForRawUsage, "1", isEncrypted: false);
            AddOrUpdateIfNotExists("UsageProcessor", "IncludeExtendedResourcePropeties", false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists("WHMCS", "NextDueDayOnProductActivation", "20", isEncrypted: false);
            AddOrUpdateIfNotExists("Core", Constants.IsSkipSSLCertificateValidation, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Notifications, Constants.SMTPIsAuthenticate, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists("BillingMonthlyAggregator", AppSettingKeys.DailyUsageCatchupDays, "2", isEncrypted: false);
            AddOrUpdateIfNotExists("WHMCS", AppSettingKeys.AutoAuthKey, "changeme", isEncrypted: false);
            AddOrUpdateIfNotExists("WHMCS", AppSettingKeys.TenantLoginUrl, "http://changeme/whmcs/dologin.php", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Features, AppSettingKeys.IsPromotionsFeatureEnabled, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.UsageTracker, AppSettingKeys.UsageTrackerEnabled, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.UsageTracker, AppSettingKeys.UsageTrackerUploadIntervalMinutes, "720", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Features, "IsPricingCatalogFeatureEnabled", true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.PriceCatalogsTheme, "EffectivePriceCatalog.html", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.PriceCatalogsViewOptions, "GridAndTiles", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.MaximumPurchaseLimitForAddOnAtAnInstance, 5.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.TaxRate, Constants.ApplyTax, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.TaxRate, Constants.StandardTaxRate, 0.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.TaxRate, Constants.AddInvoiceLineItemForPricesDoNotIncludeTax, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.LowCreditsChecker, Constants.IsAutoSuspendSubscriptionOnLowCredit, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists("MonthlyFixedFee", Constants.ProrateMonthlyFeeInPricingProfiles, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists("MonthlyFixedFee", Constants.ProrateFixedFeeAddOns, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.LicenseDetails, AppSettingKeys.LicenseExpiryInDays, "-1", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.UsageExtensions, AppSettingKeys.UsageExtensionsCount, "0", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.UsageExtensions, AppSettingKeys.RecordTypesPerExtensionCount, "0", isEncrypted: false);
            // Both timestamps default to one day before the moment of seeding. They are formatted
            // with the invariant culture, so the stored text does not depend on the server's
            // culture.
            AddOrUpdateIfNotExists(AppSettingGroups.Csp, Constants.AzureRateCardUpdatedTime, DateTime.UtcNow.AddDays(-1).ToString(CultureInfo.InvariantCulture), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Csp, Constants.CSPOffersUpdatedTime, DateTime.UtcNow.AddDays(-1).ToString(CultureInfo.InvariantCulture), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Csp, "UpdateCspAddonQuantityOnLicenseIncrease", false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Core, "DefaultPricingProfileName", "AzureStack", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, "IsShowOnlyUsageHistory", false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, Constants.IsSubscriptionExpiryFeatureEnabled, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, Constants.IsRunResetUsageAllowedForPreviousBillingMonths, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, Constants.ShouldSendEmailNotificationToAdminAlone, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.InvoiceEmailNotification, Constants.IsEmailNotificationEnabledForInvoices, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.InvoiceEmailNotification, Constants.BlackListedUsersForInvoiceEmail, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.PricingProfile, Constants.MaxBaseProfileLinks, "1", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Features, Constants.IsVacServiceEnabled, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.VacService, Constants.VeeamServerName, "veeamserver", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.VacService, Constants.VeeamUserName, "selbelix", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.VacService, Constants.VeeamPassword, "password", isEncrypted: true);
            AddOrUpdateIfNotExists(AppSettingGroups.VacService, Constants.IsVeeamUseSSL, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.VacService, Constants.RemotePortForVeeam, 5985.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.VacService, Constants.IsVeeamUse32BitShell, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.VacService, Constants.ShouldSendVacTenantCredentialsToAdmin, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.IsVmSummaryCsvDownloadable, "false", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.RetentionPeriodForDeployments, "60", isEncrypted: false);
            // If AppSettingGroups.DbMigration and this key resolve to the group and key that
            // UpdateLastProcessedIdForAggregators checks, that flag already exists holding False
            // when the method runs. The method then takes its update branch instead of adding the
            // flag.
            AddOrUpdateIfNotExists(AppSettingGroups.DbMigration, AppSettingKeys.IsLastProcessedIdUpdatedForAggregators, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.GeneralTasksProcessor, "IsPurgeOldRecordsEnabled", false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.GeneralTasksProcessor, "PurgeRecordsOlderThanMonths", "4", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.GeneralTasksProcessor, Constants.LastPurgedOn, string.Empty, isEncrypted: false);            
            AddOrUpdateIfNotExists(AppSettingGroups.GeneralTasksProcessor, "UpdateBillingHistoryForMonths", "3", isEncrypted: false);
            // Subscription syncing defaults to off in a WAP build and on in any other build.
            if (BillingBuildConfigurationHelper.IsWap())
            {
                AddOrUpdateIfNotExists(AppSettingGroups.GeneralTasksProcessor, Constants.IsSyncingAzsSubscriptionsEnabled, false.ToString(), isEncrypted: false);
            }
            else
            {
                AddOrUpdateIfNotExists(AppSettingGroups.GeneralTasksProcessor, Constants.IsSyncingAzsSubscriptionsEnabled, true.ToString(), isEncrypted: false);
            }
            AddOrUpdateIfNotExists(AppSettingGroups.Features, "AllowTenantsToPayViaStripe", false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Features, "AllowTenantsToPayViaPayUMoney", false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.AdminSubscriptionId, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.TenantId, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.ApplicationId, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.CertificateThumbprint, string.Empty, isEncrypted: false);            
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.AzureStackAdminArmEndpointUrl, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.AzureStackAuthorityEndpointUrl, "https://login.windows.net/", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.NumberOfDaysOfUsage, "100", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, "IsAdfs", "false", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.NumberOfHoursOfNoUsage, "24", isEncrypted : false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackUsageRecordProcessor, AppSettingKeys.AzureStackTokenRequestResourceUrl, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, AppSettingKeys.AzureSubscriptionIdCsv, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, AppSettingKeys.AzureTenantId, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, AppSettingKeys.AadAppId, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, AppSettingKeys.AadAppPassword, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, "ARMBillingServiceURL", "https://management.azure.com", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, AppSettingKeys.ResourceUrl, "https://login.windows.net/", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, AppSettingKeys.TenantAuthority, "https://management.azure.com/", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, AppSettingKeys.NumberOfDaysOfUsage, "100", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureUsageRecordProcessor, AppSettingKeys.NumberOfHoursOfNoUsage, "24", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.CustomerId, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.AzureSubscriptionId, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.AadAppId, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.AadUsername, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.AadPassword, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.CommonDomain, "common", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.ResourceUrl, "https://api.partnercenter.microsoft.com", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.TenantAuthority, "https://login.windows.net", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.NumberOfDaysOfUsage, "100", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspUsageRecordProcessor, AppSettingKeys.NumberOfHoursOfNoUsage, "24", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CspLicenseLogProcessor, AppSettingKeys.NumberOfDaysOfUsage, "100", isEncrypted: false);
            // The AWS defaults are stored as one JSON object under a single key instead of one
            // setting per value.
            var awsDefaultCofiguration = GetAwsDefaultConnectionString();
            AddOrUpdateIfNotExists(AppSettingGroups.AwsUsageRecordProcessor, "AWSConnectionString", awsDefaultCofiguration, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, Constants.IncludeTagProperterties, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CommvaultUsageRecordProcessor, AppSettingKeys.CommvaultEndpointUrl, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CommvaultUsageRecordProcessor, AppSettingKeys.CommvaultUser, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CommvaultUsageRecordProcessor, AppSettingKeys.CommvaultPassword, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackQuota, AppSettingKeys.AzureStackQuotaWarningThreshold, "70", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.AzureStackQuota, AppSettingKeys.AzureStackQuotaCriticalThreshold, "90", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.Features, AppSettingKeys.ShowOnlyAzureStackQuotaBlades, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, Constants.MaxHourlyUnitPriceAllowed, "100000000000", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, Constants.MaxMonthlyUnitPriceAllowed, "7440000000000", isEncrypted: false);
            // The helpers run in this order. Each update helper comes after the add helper for the
            // same setting, so the add has already gone to the context when the update looks that
            // setting up.
            AddInvoicePDFGenSettingsToAppSettings();
            AddDefaultInvoiceEmailNotificationSettingsToAppSettings();
            AddProductFeaturesSettingsToAppSettings();
            AddUserProfileSettingsToAppSettings();
            AddPaymentGatewaySettingsToAppSettings();
            AddGeneralTasksProcessorSettingsToAppSettings();
            AddCsvColumnOrderToAppSettings();
            UpdateCsvColumnOrderToAppSettings();
            // AddDefaultCsvSettings passes a three-format DateTimeFormatCsv.
            // UpdateDateTimeFormatCsv then replaces any value it finds, once, with a four-format
            // list that also has dd.MM.yyyy, and makes no replacement when no setting is found.
            AddDefaultCsvSettings();
            UpdateCsvColumnOrderForInvoice();
            UpdateDateTimeFormatCsv();
            AddAppSettingsForOverviewTabUICustomization();
            AddAddOnRequestStatusProcessorSettingsToAppSettings();
            AddInvoiceMonthlyDataGeneratorSettingsToAppSettings();
            AddVConnectApiSettingsToAppSettings();
            AddTierDiscountSettingsToAppSettings();
            AddAgentServiceStatusEmailNotificationSettings();
            AddDomainUserSettingsToAppSettings();
            AddDefaultHybrSettingsToAppSettings();
        }

        /// <summary>
        /// The health-check last processed time defaults to the moment of seeding in invariant
        /// format. The catch-up values are whole hours stored as text.
        /// </summary>
        private void AddAgentServiceStatusEmailNotificationSettings ()
        {            
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, Constants.ShouldSendEmailAlertForAgentServiceHealthStatus, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, Constants.ShouldSendEmailAlertForJobProcessorHealthStatus, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, "AgentServiceHealthScheduledTaskLastProcessedTime", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, "AgentServiceHealthNotificationCatchupHours", "2", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, "UsageRecordProcessorEmailCatchupHours", "3", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, "BillingDailyAggregatorEmailCatchupHours", "25", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, "AzureStackUsageRecordProcessorEmailCatchupHours", "25", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, "UsageExtensionProcessorEmailCatchupHours", "3", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.EmailNotification, "InvoiceProcessorForWHMCSEmailCatchupHours", "2", isEncrypted: false);
        }
        /// <summary>
        /// Once only, sets the all-users CSV column order to the value below. It creates the
        /// setting when it is missing and overwrites it otherwise, then saves together with the
        /// flag.
        /// </summary>
        private void UpdateCsvColumnOrderToAppSettings()
        {
            string newCsvColumnOrderForAllUsers = "AccountAdminEmailId:User, SubscriptionId:Subscription ID, PlanName:Plan Name, SubscriptionName:Subscription Name, ISOCurrencySymbol:Curreny Text, CurrencySymbol:Currency Symbol, AddOnMonthlyFee:AddOn Cost, ProratedMinimumMonthlyFee:Monthly Fee, OneTimeFee: One-Time Fee, TotalCost:Total Cost, TotalIncludedOfferCredits:Included Offer Credits, TaxAmount:Tax Amount, CreditBalance:User Credits, CurrentBillAmount:Billable Cost, SubscriptionProvisionedDate:Subscription Created Time";
            // The current setting is read before the flag check, although it is used only when the
            // flag is not yet true.
            var CsvColumnOrderForAllUsers = context.GetAppSetting(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForAllUsers);
            var group = "DbMigration";
            var key = "IsCsvColumnOrderForUsersUpdated_20170807";
            var setting = context.GetAppSetting(group, key);
            if (setting != null && StringExtenstions.TryParseBool(setting.Value))
            {
                return;
            }
            // A missing setting goes through the same add helper as the other defaults; an
            // existing one is changed in place on the tracked entity and saved below.
            if (CsvColumnOrderForAllUsers == null)
            {
                AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForAllUsers, newCsvColumnOrderForAllUsers, isEncrypted: false);
            }
            else
            {
                CsvColumnOrderForAllUsers.Value = newCsvColumnOrderForAllUsers;
            }

            if (setting == null)
            {
                context.AddAppSetting(new AppSettingData
                {
                    Group = group,
                    Key = key,
                    Value = true.ToString(),
                    UpdatedByUser = "System"
                });
            }
            else
            {
                setting.Value = true.ToString();
            }
            context.SaveChanges();
        }
        /// <summary>
        /// Passes the CSV column-order defaults for eight exports. Each value is a comma-separated
        /// list whose entries are a field name, optionally followed by a colon and a column title,
        /// for example "SubscriptionId:Subscription ID". The all-users and all-invoices strings
        /// match the ones the two update helpers write.
        /// </summary>
        private void AddCsvColumnOrderToAppSettings()
        {
            string csvColumnOrderForSubscription = "SubscriptionId, ProviderName, ServiceType,  MeteredResourceDisplayName:ResourceName, ResourceId, PropertiesJson:Properties, StartTime:Date, ISOCurrencySymbol:CurrencyText, CurrencySymbol, Units:TotalUnits, Cost:TotalCost, PlanName, SubscriptionName";
            string csvColumnOrderForAllUsers = "AccountAdminEmailId:User, SubscriptionId:Subscription ID, PlanName:Plan Name, SubscriptionName:Subscription Name, ISOCurrencySymbol:Curreny Text, CurrencySymbol:Currency Symbol, AddOnMonthlyFee:AddOn Cost, ProratedMinimumMonthlyFee:Monthly Fee, OneTimeFee: One-Time Fee, TotalCost:Total Cost, TotalIncludedOfferCredits:Included Offer Credits, TaxAmount:Tax Amount, CreditBalance:User Credits, CurrentBillAmount:Billable Cost, SubscriptionProvisionedDate:Subscription Created Time";
            string csvColumnOrderForAllInvoices = "Id:Invoice ID, AccountUserId:User, PlanName:Plan Name, SubscriptionName:Subscription Name, Subscription_Id:Subscription ID, InvoiceStartTime:Start, InvoiceEndTime:End, InvoiceDueDate:Due Date, ProcessingStatusString:Processing Status, PaymentStatusString:Payment Status, IsOfflinePayment:Is Offline Payment, ISOCurrencySymbol:Currency, TotalAmountToPay:Total Amount";
            string csvColumnOrderForVmSummary = "Admin: Subscription Owner, SubscriptionId: Subscription ID, ResourceOwner: VM Owner, VMName: VM Name, VMRunTime: VM Running Hours, StartTime: Start Date, EndTime: End Date, PlanName: Plan Name";
            string csvColumnOrderForSubscriptionSummary = "AdminID: User,SubscriptionId: Subscription ID,SubscriptionName: Subscription Name,IsDeleted: Status,CreatedTime: Created Time,DeletedTime: Deleted Time";
            string csvColumnOrderForAddOnSummary = "AdminId: User,SubscriptionId: Subscription ID,SubscriptionName: Subscription Name,AddOnId: Add-On Id,AddOnInstanceId: Add-On Instance Id,AddOnName: Add-On Name,IsDeleted: Status,CreatedTime: Created Time,DeletedTime: Deleted Time";
            string csvColumnOrderForAzsMonthlySummary = "UserId: User ID, SubscriptionId: Subscription ID, SubscriptionName: Subscription Name, QuotaProvider: Provider, QuotaResourceDisplayName: Resource, MaxQuota: Quota Limit, ConsumedQuota: Quota Consumed, UnitDisplayName: Unit, ConsumptionPercentageString: Consumed Percentage, StartDate: Start Date, EndDate: End Date";
            string csvColumnOrderForResourceUsage = "MeteredResourceDisplayName: Metered Resource Name, Count: Instance Count, Units: Consumed Units, Cost: Cost, BillableUnits: Billable Units, BillableCost: Billable Cost";
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForSubscription, csvColumnOrderForSubscription, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForAllInvoices, csvColumnOrderForAllInvoices, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForAllUsers, csvColumnOrderForAllUsers, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, "CsvColumnOrderForVMSummary", csvColumnOrderForVmSummary, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForSubscriptionSummary, csvColumnOrderForSubscriptionSummary, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForAddOnSummary, csvColumnOrderForAddOnSummary, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, "CsvColumnOrderForAzSMonthlySummary", csvColumnOrderForAzsMonthlySummary, isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForResourceUsage, csvColumnOrderForResourceUsage, isEncrypted: false);      
        }

        /// <summary>
        /// Passes three VConnectAPI keys, each with an empty value and none flagged for encryption.
        /// </summary>
        private void AddVConnectApiSettingsToAppSettings()
        {
            AddOrUpdateIfNotExists("VConnectAPI", Constants.VConnectApiEndpoint, string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists("VConnectAPI", "VConnectApiUsername", string.Empty, isEncrypted: false);
            AddOrUpdateIfNotExists("VConnectAPI", "VConnectApiPassword", string.Empty, isEncrypted: false);
        }
        /// <summary>
        /// Passes three TierDiscount feature switches; only IsComputeValidDaysForTierDiscount
        /// defaults to true.
        /// </summary>
        private void AddTierDiscountSettingsToAppSettings()
        {
            AddOrUpdateIfNotExists(AppSettingGroups.TierDiscount, Constants.IsProrateMrpUnitPriceForValidDays, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.TierDiscount, Constants.IsComputeValidDaysForTierDiscount, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.TierDiscount, Constants.IsTierDiscountShownInMRP, false.ToString(), isEncrypted: false);
        }

        /// <summary>
        /// Once only, overwrites the all-invoices CSV column order with the value below and saves
        /// it together with the flag.
        /// </summary>
        private void UpdateCsvColumnOrderForInvoice()
        {
            const string group = "DbMigration";
            const string key = "IsCsvColumnOrderForInvoiceUpdated_20171027";
            var setting = context.GetAppSetting(group, key);
            if (setting != null && StringExtenstions.TryParseBool(setting.Value))
            {
                return;
            }

            var csvColumnOrderForAllInvoices = "Id:Invoice ID, AccountUserId:User, PlanName:Plan Name, SubscriptionName:Subscription Name, Subscription_Id:Subscription ID, InvoiceStartTime:Start, InvoiceEndTime:End, InvoiceDueDate:Due Date, ProcessingStatusString:Processing Status, PaymentStatusString:Payment Status, IsOfflinePayment:Is Offline Payment, ISOCurrencySymbol:Currency, TotalAmountToPay:Total Amount";
            var CsvColumnOrderForInvoice = context.GetAppSetting(AppSettingGroups.CsvCustomSettings, Constants.CsvColumnOrderForAllInvoices);
            // When the setting is absent nothing is created here, yet the flag is still set below.
            if (CsvColumnOrderForInvoice != null)
            {
                CsvColumnOrderForInvoice.Value = csvColumnOrderForAllInvoices;
            }

            if (setting == null)
            {
                context.AddAppSetting(new AppSettingData
                {
                    Group = group,
                    Key = key,
                    Value = true.ToString(),
                    UpdatedByUser = "System"
                });
            }
            else
            {
                setting.Value = true.ToString();
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Once only, overwrites the DateTimeFormatCsv list with four formats. As in the invoice
        /// update above, an absent setting is not created, but the flag is still set.
        /// </summary>
        private void UpdateDateTimeFormatCsv()
        {
            const string group = "DbMigration";
            const string key = "IsDateTimeFormatCsvUpdated_20190715";
            var setting = context.GetAppSetting(group, key);
            if (setting != null && StringExtenstions.TryParseBool(setting.Value))
            {
                return;
            }

            var DateTimeFormatCsvValues = "yyyy/MM/dd,MM/dd/yyyy,dd/MM/yyyy,dd.MM.yyyy";
            var DateTimeFormatCsv = context.GetAppSetting(AppSettingGroups.CsvCustomSettings, Constants.DateTimeFormatCsv);
            if (DateTimeFormatCsv != null)
            {
                DateTimeFormatCsv.Value = DateTimeFormatCsvValues;
            }

            if (setting == null)
            {
                context.AddAppSetting(new AppSettingData
                {
                    Group = group,
                    Key = key,
                    Value = true.ToString(),
                    UpdatedByUser = "System"
                });
            }
            else
            {
                setting.Value = true.ToString();
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Passes the CSV formatting defaults, including a rounding value of 11 for decimals and
        /// the three-format DateTimeFormatCsv list that UpdateDateTimeFormatCsv can widen.
        /// </summary>
        private void AddDefaultCsvSettings()
        {
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.DefaultDateFormatInCsv, "yyyy/MM/dd", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.DefaultDecimalRoundOffInCsv, 11.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.DefaultDateFormatForCsvFileName, "yyyy-MM", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.RemoveQuotesForDecimalsInCsv, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.DownloadUsageCsvGranularity, "Daily", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.CsvCustomSettings, Constants.DateTimeFormatCsv, "yyyy/MM/dd,MM/dd/yyyy,dd/MM/yyyy", isEncrypted: false);
        }
        /// <summary>
        /// Passes the overview tile defaults; the tile text is shown only when
        /// ShowOverviewTileText, which defaults to false, is turned on.
        /// </summary>
        private void AddAppSettingsForOverviewTabUICustomization()
        {
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.ShowRemainingDaysInOverviewTile, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.ShowOverviewTileText, false.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.TenantOverviewTileText, "Prices do not include tax", isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.ShowEstimatedTotalBillInOverviewTab, true.ToString(), isEncrypted: false);
            AddOrUpdateIfNotExists(AppSettingGroups.MiscSettings, AppSettingKeys.HideTaxInUI, false.ToString(), isEncrypted:false);
        }
        /// <summary>
        /// Passes each entry of the map below as an InvoicePdf setting. The keys come from nameof
        /// on PdfGenerationAppSettings members, so each stored key is exactly that member's name.
        /// </summary>
        public void AddInvoicePDFGenSettingsToAppSettings()
        {
            // A comma-separated list of provider:display-name pairs. The Provider values
            // "selbelix-billing" and "Tax" are the ones
            // MigrateServiceTypeAndProviderInLineItemsTables writes into line items.
            var providerFriendlyName = "selbelix-vconnect: VConnect, selbelix-billing: Billing, selbelix-csp: CSP, selbelix-azure: Azure, Microsoft.AzureStack: AzureStack, selbelix-commvault: Commvault, Tax: Tax";
            var mapValuesToAppSettings = new Dictionary<string, string>()
            {
                { nameof(PdfGenerationAppSettings.HeaderContent), "Add Content to Header"},
                { nameof(PdfGenerationAppSettings.FooterContent), "Add Content to Footer"},
                { nameof(PdfGenerationAppSettings.CompanyLogoPosition),"Right"},
                { nameof(PdfGenerationAppSettings.InvoiceDisplayName), "Invoice"},
                { nameof(PdfGenerationAppSettings.InvoicePeriodDisplayName), "Bill Period" },
                { nameof(PdfGenerationAppSettings.LineItemsTableDisplayName),"Invoice Item"},
                { nameof(PdfGenerationAppSettings.LineItemsTableDescriptionColumnName),"Description"},
                { nameof(PdfGenerationAppSettings.LineItemsTableQuantityColumnName),"Quantity"},
                { nameof(PdfGenerationAppSettings.LineitemsTableUnitPriceColumnName), "Unit Price"},
                { nameof(PdfGenerationAppSettings.LineItemsTableAmountColumnName), "Amount"},
                { nameof(PdfGenerationAppSettings.LineItemsSumDisplayName), "Total Amount"},
                { nameof(PdfGenerationAppSettings.UserDisplayName), "User" },
                { nameof(PdfGenerationAppSettings.SubscriptionDisplayName), "Subscription"},
                { nameof(PdfGenerationAppSettings.NotesDisplayName), "Notes"},
                { nameof(PdfGenerationAppSettings.Notes), "Add your notes."},
                { nameof(PdfGenerationAppSettings.CompanyLogoPath), "C:\\inetpub\\MgmtSvc-SelbeLixBilling\\InvoiceLogo.png" },
                { nameof(PdfGenerationAppSettings.PreviousBalanceDisplayName),"Previous Balance"},
                { nameof(PdfGenerationAppSettings.LatePaymentFeeDisplayName), "Late Payment Fee"},
                { nameof(PdfGenerationAppSettings.CurrentMonthCostDisplayName),"Current Month Cost"},
                { nameof(PdfGenerationAppSettings.TotalDueDisplayName),"Total Due"},
                { nameof(PdfGenerationAppSettings.InvoiceGeneratedDateDisplayName), "Invoice Generated Date"},
                { nameof(PdfGenerationAppSettings.InvoiceIdDisplayName), "Invoice Id"},
                { nameof(PdfGenerationAppSettings.TierDiscountModelDescriptionDisplayName),"Tier Discount Model Description"},
                { nameof(PdfGenerationAppSettings.TierDiscountModelDescriptionSetting),"Tier Discount Model Content"},
                { nameof(PdfGenerationAppSettings.TierDiscountPEFactorImagePath), "C:\\inetpub\\MgmtSvc-SelbeLixBilling\\PEFactor.png"},
                { nameof(PdfGenerationAppSettings.SubscriptionSummaryTableDisplayName), "Subscription Summary"},
                { nameof(PdfGenerationAppSettings.SubscriptionSummaryTableSubscriptionIdColumnName), "Subscription Id"},
                { nameof(PdfGenerationAppSettings.SubscriptionSummaryTableSubscriptionNameColumnName), "Subscription Name"},
                { nameof(PdfGenerationAppSettings.TenantBillingDetailsDisplayName), "Bill To"},
                { nameof(PdfGenerationAppSettings.TelephoneDisplayName), "Telephone"},
                { nameof(PdfGenerationAppSettings.FaxDisplayName), "Fax"},
                { nameof(PdfGenerationAppSettings.EmailDisplayName), "Email"},
                { nameof(PdfGenerationAppSettings.IsShowUserName), true.ToString()},
                { nameof(PdfGenerationAppSettings.IsShowSubscriptionId), true.ToString()},
                { nameof(PdfGenerationAppSettings.IsShowPdfGeneratedDateOnFooter), false.ToString()},
                { nameof(PdfGenerationAppSettings.IsInvoicePdfCustomGenerated), false.ToString()},
                { nameof(PdfGenerationAppSettings.FixedFeeAddOnDisplayName), "Fixed fee Add-On"},
                { nameof(PdfGenerationAppSettings.MinimumMonthlyFeeDisplayName),"Fixed monthly fee"},
                { nameof(PdfGenerationAppSettings.MrpMinimumMonthlyFeeDisplayName), "Minimum monthly fee for"},
                { nameof(PdfGenerationAppSettings.OneTimeFeeDisplayName), "One-Time fee"},
                { nameof(PdfGenerationAppSettings.UnitsDisplayName), "Units"},
                { nameof(PdfGenerationAppSettings.PeriodDisplayName), "Period"},
                { nameof(PdfGenerationAppSettings.UnitCreditsDisplayName), "Unit credits for Resource"},
                { nameof(PdfGenerationAppSettings.ServiceCatalogDisplayName), "Service Catalog Offer"},
                { nameof(PdfGenerationAppSettings.PromotionCreditsDisplayName), "Promotion Credits"},
                { nameof(PdfGenerationAppSettings.ExclusiveCreditsDisplayName), "Exclusive Credits"},
                { nameof(PdfGenerationAppSettings.UserCreditsDisplayName),"Credits of User"},
                { nameof(PdfGenerationAppSettings.StandardTaxDisplayName), "Standard Tax"},
                { nameof(PdfGenerationAppSettings.ForSubscriptionDisplayName), "for Subscription"},
                { nameof(PdfGenerationAppSettings.InstanceIdDisplayName), "Instance ID"},
                { nameof(PdfGenerationAppSettings.InvoicePdfGeneratedDateDisplayName), "PDF Generated on: "},
                { nameof(PdfGenerationAppSettings.IsInvoiceLineItemsGroupedPerProvider),false.ToString()},
                { nameof(PdfGenerationAppSettings.ProviderFriendlyName), providerFriendlyName}
            };

            foreach (var pair in mapValuesToAppSettings)
            {
                AddOrUpdateIfNotExists(AppSettingGroups.InvoicePdf, pair.Key, pair.Value, isEncrypted: false);
            }
        }

        /// <summary>
        /// Passes two InvoiceNotifier defaults, the invoice due day and the notification day, as
        /// whole numbers in text.
        /// </summary>
        public void AddDefaultInvoiceEmailNotificationSettingsToAppSettings()
        {
            var groupName = AppSettingGroups.InvoiceNotifier;
            var valuesToAppSettings = new Dictionary<string, string>
            {
                {Constants.InvoiceDueDate, 20.ToString() },
                {Constants.NotificationEmailDate, 3.ToString() },
            };

            foreach (var pair in valuesToAppSettings)
            {
                AddOrUpdateIfNotExists(groupName, pair.Key, pair.Value, isEncrypted: false);
            };
        }

        /// <summary>
        /// ShouldShowCoAdminSubscriptionsToTenants starts from the stored
        /// IsUsageTabEnabledForCoAdmins value, or "true" when that setting is missing.
        /// AddDefaultSettingsToAppSettings has already passed True for the same Features key
        /// IsPricingCatalogFeatureEnabled before calling this, so which of the two values is stored
        /// depends on CreateAppSettingIfNotExists.
        /// </summary>
        public void AddProductFeaturesSettingsToAppSettings()
        {
            var keyToUpdate = "IsUsageTabEnabledForCoAdmins";
            var isCoAdminUsageTabEnabled = "true";
            var isCoAdminUsageSetting = context.GetAppSetting(AppSettingGroups.Features, keyToUpdate);
            if (isCoAdminUsageSetting != null)
            {
                isCoAdminUsageTabEnabled = isCoAdminUsageSetting.Value;
            }
            var valuesToAppSettings = new Dictionary<string, string>
            {
                {"ShouldShowCoAdminSubscriptionsToTenants", isCoAdminUsageTabEnabled },
                {"IsPricingCatalogFeatureEnabled", "false" },
            };

            foreach (var pair in valuesToAppSettings)
            {
                AddOrUpdateIfNotExists(AppSettingGroups.Features, pair.Key, pair.Value, isEncrypted: false);
            };
        }

        /// <summary>
        /// Passes the UserProfile defaults: company and contact fields, four sign-up status
        /// messages and the default currency code "USD", the same code
        /// MigrateCurrencyCodeInTenantBasicProfile writes into tenant profiles.
        /// </summary>
        public void AddUserProfileSettingsToAppSettings()
        {
            var companyName = "Change me";
            var addressLine1 = "Change me";
            var addressLine2 = "Change me";
            var city = "Change me";
            var country = "Change me";
            var postalCode = "Change me";
            var phoneNumber = "Change me";
            var faxNumber = "Change me";
            var emailId = "Change me";
            var MessageForSignupDefaultState = "You have not yet provided your User Profile. Please provide details to sign Up.";
            var MessageForSignupPendingState = "Your Sign Up Request is sent and awaiting approval. It may take upto 1 to 2 business days for the request to get processed. Please contact admin for further assistance.";
            var MessageForSignupApprovedState = "Your Sign Up Request is Approved. You can subscribe any available plans from Marketplace Tab. Please contact admin for further assistance.";
            var MessageForSignupRejectedState = "Your Sign Up Request is Rejected. Please contact admin for further assistance.";

            var valuesToAppSettings = new Dictionary<string, string>
            {
                {"CompanyName", companyName },
                {"AddressLine1", addressLine1 },
                {"AddressLine2",addressLine2 },
                {"City", city },
                {"Country", country },
                {"PostalCode", postalCode },
                {"PhoneNumber", phoneNumber },
                {"FaxNumber", faxNumber },
                {"EmailId", emailId },
                {"SignupDefaultNotification",MessageForSignupDefaultState },
                {"SignupPendingNotification", MessageForSignupPendingState },
                {"SignupApprovalNotification", MessageForSignupApprovedState },
                {"SignupRejectionNotification",MessageForSignupRejectedState},
                {"DefaultCurrencyCode","USD" }
            };

            foreach (var pair in valuesToAppSettings)
            {
                AddOrUpdateIfNotExists(AppSettingGroups.UserProfile, pair.Key, pair.Value, isEncrypted: false);
            };
        }

        /// <summary>
        /// Passes the PaymentGateway defaults: two postback addresses, empty Stripe keys and
        /// extension address, and a comma-separated list of currency codes; none are flagged for
        /// encryption.
        /// </summary>
        public void AddPaymentGatewaySettingsToAppSettings()
        {
            var valuesToAppSettings = new Dictionary<string, string>
            {
                {"PostbackUrlForAdmins", "https://<AdminSiteMachine>:30091/SelbeLixBillingAdmin/PaymentPostback" },
                {"PostbackUrlForTenants", "https://<TenantSiteMachine>:30081/SelbeLixBillingTenant/PaymentPostback" },
                {"BillingTenantExtUrl", ""},
                {"StripePublishableKey", ""},
                {"StripeSecretKey", ""},
                {"StripeZeroDecimalCurrencies", "BIF, BYR, CLF, CLP, CVE, DJF, GNF, IDR, IQD, IRR,ISK, JPY, KMF, KPW, KRW, LAK, LBP, MGA, MMK, PYG,RWF, SLL, STD, UYI, VND, VUV, XAF, XOF, XPF" },
            };

            foreach (var pair in valuesToAppSettings)
            {
                AddOrUpdateIfNotExists(AppSettingGroups.PaymentGateway, pair.Key, pair.Value, isEncrypted: false);
            };
        }
        /// <summary>
        /// Passes three Core domain user keys with empty values, none flagged for encryption.
        /// </summary>
        public void AddDomainUserSettingsToAppSettings()
        {
            var valuesToAppSettings = new Dictionary<string, string>
            {
                {"DomainName", ""},
                {"DomainUserName", ""},
                {"DomainUserPassword", ""},
            };

            foreach (var pair in valuesToAppSettings)
            {
                AddOrUpdateIfNotExists(AppSettingGroups.Core, pair.Key, pair.Value, isEncrypted: false);
            };
        }
        /// <summary>
        /// Passes the GeneralTasksProcessor timing defaults in seconds, plus subscription name
        /// syncing switched on.
        /// </summary>
        public void AddGeneralTasksProcessorSettingsToAppSettings()
        {
            var valuesToAppSettings = new Dictionary<string, string>
            {
                {"PollingIntervalSeconds", 100.ToString() },
                {"ErrorBackoffIntervalSeconds", 60.ToString() },
                {"IsMasterExpirationInSeconds", 600.ToString() },
                {Constants.IsSyncingSubscriptionNameEnabled, true.ToString()}
            };

            foreach (var pair in valuesToAppSettings)
            {
                AddOrUpdateIfNotExists(AppSettingGroups.GeneralTasksProcessor, pair.Key, pair.Value, isEncrypted: false);
            };
        }

        /// <summary>
        /// Passes the add-on request processor timing defaults in seconds. MaxAutoRetry is 5 in a
        /// WAP debug build, 2 in a WAP release build, and not passed at all in any other build.
        /// </summary>
        public void AddAddOnRequestStatusProcessorSettingsToAppSettings()
        {
            var group = "AddOnRequestSyncProcessor";

            var valuesToAppSettings = new Dictionary<string, string>
            {
                {"TimeoutIntervalSeconds", 300.ToString() },
                {"PollingIntervalSeconds", 20.ToString()},
            };
            if (BillingBuildConfigurationHelper.IsWapDebug())
            {
                valuesToAppSettings.Add("MaxAutoRetry", 5.ToString());
            }
            else if (BillingBuildConfigurationHelper.IsWapRelease())
            {
                valuesToAppSettings.Add("MaxAutoRetry", 2.ToString());
            }
            foreach (var pair in valuesToAppSettings)
            {
                AddOrUpdateIfNotExists(group, pair.Key, pair.Value, isEncrypted: false);
            }
        }

        /// <summary>
        /// Passes the monthly invoice data defaults: invoices per subscription, no previous balance
        /// or late fee with a 0 charge percentage, and line item grouping switched on only for
        /// billing items.
        /// </summary>
        private void AddInvoiceMonthlyDataGeneratorSettingsToAppSettings()
        {
            var group = AppSettingGroups.InvoiceMonthlyDataGenerator;

            var valuesToAppSettings = new Dictionary<string, string>
            {
                {"InvoiceGeneration", "Subscription" },
                {"IsPreviousBalanceAndLatePaymentFeeApplicable", false.ToString() },
                {"LatePaymentChargePercentage", 0.ToString()},
                {"IsInvoiceLineItemsGroupedPerRP", false.ToString()},
                {"IsGroupInvoiceLineItemForBilling", true.ToString()},
                {"ShouldIncludeSubscriptionIdInInvoiceLineItems", true.ToString()},
            };
            foreach (var pair in valuesToAppSettings)
            {
                AddOrUpdateIfNotExists(group, pair.Key, pair.Value, isEncrypted: false);
            }
        }
        /// <summary>
        /// Sets NotificationStatus to InvoiceNotNotified on every billing invoice whose
        /// NotificationStatusString is null or empty; like the other migrations, it logs a failure
        /// and rethrows.
        /// </summary>
        public void AddInvoiceEmailStatus()
        {
            try
            {
                context.BillingInvoices.Where(i => string.IsNullOrEmpty(i.NotificationStatusString)).ToList()
                .ForEach(x =>
                {
                    x.NotificationStatus = InvoiceNotificationStatusEnum.InvoiceNotNotified;
                });
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while migrating Billing Invoice info.\nException:\n{0}", ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Serializes a dictionary into a single JSON object. Its usage-window values, 100 days and
        /// 24 hours, match the defaults given to the other usage processors.
        /// </summary>
        private string GetAwsDefaultConnectionString()
        {
            var awsDefaultConnectionString = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "AWSAccessKey", string.Empty },
                { "AWSAccessSecretKey", string.Empty },
                { "RegionEndPoint", string.Empty },
                { "NumberOfDaysOfUsage", "100" },
                { "NumberOfHoursOfNoUsage", "24" },
                { "OutputLocation", "s3://billing-hybr-report/athena-api-result/" },
                { "AWSDatabase", "hybr_billing" }
            });
            return awsDefaultConnectionString;
        }
        /// <summary>
        /// Every default in this class goes through this one wrapper, which hands the group, key,
        /// value and encryption flag to the context's CreateAppSettingIfNotExists.
        /// </summary>
        void AddOrUpdateIfNotExists(string groupName, string key, string value, bool isEncrypted = false)
        {
            context.CreateAppSettingIfNotExists(groupName, key, value, isEncrypted);
        }

        /// <summary>
        /// Every catch block here logs under this name, and SeedAndMigrateData passes it to
        /// AppSettingsMigrator.
        /// </summary>
        public static readonly string LogSourceName = "BillingDbContext";
    }
}

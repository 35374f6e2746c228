/*
 * Extends the Entity Framework billing context with three groups of members: an agent log that
 * also writes rows to a table, a database-clock lease used to pick one master instance per type
 * along with processing-state rows, and read queries over hourly, daily and monthly billing
 * records. All of them share the context's single change tracker. The saves inside WriteLog and
 * IsMaster commit whatever else is pending, while AddState and RemoveMasterDetails only stage
 * changes that wait for a later SaveChanges. The summary queries enrich records with subscription,
 * pricing profile and billing profile data, and they feed the tag cost breakdown and the month
 * lists behind billing cycles.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using SelbeLix.Billing;
    using SelbeLix.Csp.Common;
    using SelbeLix.Csp.Persistence.Sql;
    using SelbeLix.Csp.Persistence.Sql.Data;
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Persistence.Sql;
    using SelbeLix.Payment.Contracts;
    using SelbeLix.Payment.Persistence.Sql;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Agent;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.Contracts.Repository;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data.Agent;
    using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
    using SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators;
    using Microsoft.WindowsAzure;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    using System.Data.Entity.SqlServer;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Threading.Tasks;

    public partial class BillingDbContext
    {
        #region Agent

        /// <summary>
        /// Writes the message to the shared log first and then stores it as an AgentLogData row
        /// stamped with the host name and UTC time, so entries from several machines can be told
        /// apart.
        /// </summary>
        public void WriteLog(string componentId, Common.LogLevel logLevel, string messageF, params object[] args)
        {
            // Messages below the configured level are neither written to the log nor stored in the
            // table.
            if (Common.Log.LogLevel > logLevel)
            {
                return;
            }

            Common.Log.Write(componentId, logLevel, messageF, args);
            try
            {
                var message = Common.Log.GetMessage(messageF, args);
                var log = new AgentLogData()
                {
                    ComponentId = componentId,
                    ComputerName = Dns.GetHostName(),
                    LogLevel = logLevel,
                    Message = message,
                    Timestamp = DateTime.UtcNow,
                };
                this.AgentLogs.Add(log);

                // This save commits every pending change in the context, not only the log row, so
                // calling WriteLog midway through other work also persists that work.
                SaveChanges();
            }
            catch (Exception)
            {
            }
        }

        #endregion Agent

        #region IStateManagerPersistenceProvider

        public DbSet<UsageProcessingStateData> State { get; set; }
        public DbSet<MasterDetailsData> MasterDetails { get; set; }

        public ICollection<IState> GetStates()
        {
            return State.Select(s => (IState)s).ToList();
        }

        /// <summary>
        /// Acts as a lease keyed by type: the caller holds or takes the lease when it already owns
        /// the row or the stored expiry has passed, and each success pushes the expiry to database
        /// time plus expirationDelta. For example, with a five minute delta at 10:00, a row held by
        /// another identifier until 09:58 is taken over and set to expire at 10:05, but a row held
        /// until 10:03 returns false.
        /// </summary>
        public bool IsMaster(string type, string identifier, TimeSpan expirationDelta)
        {
            // Uses the database clock rather than the local clock so every competing instance
            // compares expiry times against the same time source.
            var now = GetStorageTime();
            var master = MasterDetails.Find(type);
            if (master == null)
            {
                // A new row starts with the caller's identifier, so the identifier check below
                // passes and the insert is attempted right away.
                master = new MasterDetailsData()
                    {
                        Type = type,
                        Identifier = identifier
                    };
                MasterDetails.Add(master);
            }

            // The identifier comparison ignores case, so identifiers that differ only in letter
            // case count as the same owner.
            if (String.Equals(master.Identifier, identifier, StringComparison.OrdinalIgnoreCase)
                || (master.ExpirationTime < now))
            {
                master.Identifier = identifier;
                master.ExpirationTime = now + expirationDelta;
                var isConflict = false;
                try
                {
                    SaveChanges();
                }
                catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                {
                    // A concurrency or update failure means another instance wrote the row first,
                    // for example by inserting the same type at the same moment, so the outcome is
                    // re-evaluated instead of reported.
                    isConflict = true;
                }
                catch (System.Data.Entity.Infrastructure.DbUpdateException)
                {
                    isConflict = true;
                }
                catch (Exception)
                {
                    // Any other save failure is reported as not being master.
                    return false;
                }

                if (isConflict)
                {
                    // Detaching drops the stale tracked entity so that Find in the recursive call
                    // reads the row the other instance saved, instead of returning the cached
                    // copy.
                    Entry(master).State = EntityState.Detached;
                    return IsMaster(type, identifier, expirationDelta);
                }
                return true;
            }
            return false;
        }

        public IState GetFirstOrDefaultState(string stateName)
        {
            return State.FirstOrDefault(s => s.StateName == stateName);
        }

        public IState AddState(IState state)
        {
            // The state is wrapped in a new UsageProcessingStateData and is only staged, so it is
            // written on the next SaveChanges.
            return State.Add(new UsageProcessingStateData(state));
        }

        public IMasterDetails FindMasterDetails(string type)
        {
            return MasterDetails.Find(type);
        }

        public void RemoveMasterDetails(IMasterDetails master)
        {
            // Matches on both identifier and type, so a caller whose identifier no longer owns the
            // row removes nothing; the removal is also only staged until SaveChanges.
            var masterToRemove = MasterDetails.FirstOrDefault(m => (m.Identifier == master.Identifier) && (m.Type == master.Type));
            if (masterToRemove != null)
            {
                MasterDetails.Remove(masterToRemove);
            }
        }

        public DateTime GetStorageTime()
        {
            // GETUTCDATE returns UTC, but the materialized DateTime has an unspecified kind, so
            // the kind is set explicitly to keep comparisons and conversions from treating it as
            // local time.
            return DateTime.SpecifyKind(Database.SqlQuery<DateTime>("SELECT GETUTCDATE()").FirstOrDefault(), DateTimeKind.Utc);
        }

        public int SaveChanges()
        {
            return base.SaveChanges();
        }

        public async System.Threading.Tasks.Task<int> SaveChangesAsync()
        {
            return await base.SaveChangesAsync();
        }

        #endregion

        #region Billing DB Contexts

        #region IUsageRespository
        public virtual DbSet<UsageRecordData> RawUsageRecords { get; set; }
        public virtual DbSet<BillingHourlyData> BillingHourlyRecords { get; set; }
        public virtual DbSet<BillingDailyData> BillingDailyRecords { get; set; }
        public virtual DbSet<BillingMonthlyData> BillingMonthlyRecords { get; set; }
        public virtual DbSet<BillingMonthlyResourceSummaryData> BillingMonthlyResourceSummaries { get; set; }
        public virtual DbSet<BillingMonthlyRunningSummaryData> BillingMonthlyRunningSummaries { get; set; }
        public virtual DbSet<UsageExtensionProcessingData> UsageExtensionProcessingStatuses { get; set; }

        /// <summary>
        /// Runs as an iterator, so the subscription, pricing profile and billing profile lookups
        /// happen only when enumeration begins, and each enumeration repeats them. Only records
        /// that start at or after from and end at or before to are included.
        /// </summary>
        public IEnumerable<BillingResourceDailySummary> GetBillingResourceDailySummary(string subscriptionId, DateTime from, DateTime to)
        {
            var results = BillingDailyRecords.Where(d => d.SubscriptionId == subscriptionId && d.StartTime >= from && d.EndTime <= to);

            var subscription = this.GetSubscriptionById(subscriptionId);
            // Requires the subscription to have a pricing profile id, because Value throws when it
            // is null.
            var pricingProfile = this.GetPricingProfileById(subscription.PricingProfileId.Value);
            var billingProfileRepo = new BillingProfilesRepository(this);
            // The admin shown is the billing profile mapped to the subscription, falling back to
            // the subscription's own admin when there is no mapping.
            var userId = billingProfileRepo.GetMappedBillingProfileIdForSubscription(subscriptionId) ?? subscription.AdminId;

            foreach (var result in results)
            {
                // PropertiesJson drops the property keys and joins only the values inside one pair
                // of quotes; values vm1 and eastus become "vm1,eastus".
                yield return new BillingResourceDailySummary
                {
                    Units = result.Units,
                    Cost = result.Cost,
                    BillableUnits = result.BillableUnits,
                    BillableCost = result.BillableCost,
                    EndTime = result.EndTime,
                    MeteredResourceDisplayName = result.MeteredResourceDisplayName,
                    MeteredResourceName = result.MeteredResourceName,
                    MeteredResourcePricingDataId = result.MeteredResourcePricingDataId,
                    ProviderName = result.ProviderName,
                    ResourceId = result.ResourceId,
                    Properties = result.Properties,
                    PropertiesJson = "\"" + String.Join(",", result.Properties.Values) + "\"",
                    ServiceType = result.ServiceType,
                    StartTime = result.StartTime,
                    SubscriptionId = result.SubscriptionId,
                    ISOCurrencySymbol = pricingProfile.ISOCurrencySymbol,
                    CurrencySymbol = pricingProfile.CurrencySymbol,
                    SubscriptionName = subscription.SubscriptionName,
                    PlanName = subscription.PlanName,
                    AdminId = userId,
                };
            }
        }

        /// <summary>
        /// Returns tag name, then tag value, then summed billable cost. For example, daily records
        /// costing 10 with tag_CostCenter=A and 5 with tag_CostCenter=B give CostCenter with A at
        /// 10 and B at 5, plus an Untagged entry added below.
        /// </summary>
        public Dictionary<string, Dictionary<string, decimal>> GetTagWiseCost(string subscriptionId, DateTime from, DateTime to)
        {
            var tagMap = new Dictionary<string, Dictionary<string, decimal>>();
            // Unlike the summary queries, this filter bounds StartTime on both sides; the tag
            // check runs in memory after ToList.
            var results = BillingDailyRecords.Where(s => s.SubscriptionId == subscriptionId && s.StartTime >= from && s.StartTime <= to)
                                             .ToList()
                                             .Where(x => x.Properties.Count > 0 && HasTagProperties(x.Properties));

            foreach (var billingDailyData in results)
            {
                foreach (var property in billingDailyData.Properties)
                {
                    // Blank tag values are skipped, so those records count toward Untagged rather
                    // than toward an empty value.
                    if (property.Key.StartsWith("tag_") && !string.IsNullOrWhiteSpace(property.Value))
                    {
                        // Replace removes every occurrence of the prefix in the key, not only the
                        // leading one.
                        var key = property.Key.Replace("tag_", ""); // 'tag_CostCenter'
                        if (tagMap.ContainsKey(key))
                        {
                            var values = tagMap[key];
                            if (values.ContainsKey(property.Value))
                            {
                                // Each record holds at most one value per key, so a record's cost
                                // is added at most once per tag name, but it can be added under
                                // several different tag names.
                                values[property.Value] += billingDailyData.BillableCost;
                            }
                            else
                            {
                                values.Add(property.Value, billingDailyData.BillableCost);
                            }
                        }
                        else
                        {
                            tagMap[key] = new Dictionary<string, decimal>
                                {
                                    {property.Value, billingDailyData.BillableCost}
                                };
                        }
                    }
                }
            }

            // Calculating "Untagged" resources cost
            if (tagMap.Count > 0)
            {
                // Untagged for each tag name is the subscription's total billable cost minus what
                // that tag's values already account for; with a total of 20 in the example above,
                // Untagged for CostCenter is 20 - 15 = 5.
                var resTotalCost = GetResourceTotalCost(subscriptionId, @from, to);
                foreach (var tag in tagMap)
                {
                    var tagValueCosts = tag.Value.Sum(s => s.Value);
                    tag.Value.Add("Untagged", resTotalCost - tagValueCosts);
                }
            }

            return tagMap;
        }

        private bool HasTagProperties(IDictionary<string, string> properties)
        {
            foreach (var prop in properties)
            {
                if (prop.Key.StartsWith("tag_"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Totals billable cost through GetBillingResourceDailySummary, so it depends on the same
        /// subscription and pricing profile lookups and the same date filter as that method.
        /// </summary>
        private decimal GetResourceTotalCost(string subscriptionId, DateTime @from, DateTime to)
        {
            decimal resTotalCost = 0m;
            var resDetails = GetBillingResourceDailySummary(subscriptionId, @from, to).ToList();

            resDetails.ForEach(r => resTotalCost += r.BillableCost);
            return resTotalCost;
        }

        /// <summary>
        /// Loads the AzureStack hourly records for the window into memory, then emits one row per
        /// subscription and metered resource, counting distinct resource names within each group.
        /// </summary>
        public List<ResourceCountOut> GetAzureStackResourceCountForSubscriptions(DateTime from, DateTime to)
        {
            var result = new List<ResourceCountOut>();
            var results = BillingHourlyRecords.Where(hr => hr.StartTime >= from && hr.EndTime <= to && hr.ProviderName == "Microsoft.AzureStack").ToList();

            foreach (var subId in results.Select(s => s.SubscriptionId).Distinct().ToList())
            {
                // Grouping by MeteredResourcePricingDataId gathers every hourly record of one
                // metered resource within the subscription, whatever its resource id.
                var resQtyDictionary = results.Where(s => s.SubscriptionId == subId)
                                             .GroupBy(r => r.MeteredResourcePricingDataId, r => r)
                                             .ToDictionary(x => x.Key, y => y.ToList());
                var subscription = GetSubscriptionById(subId);
                foreach (var data in resQtyDictionary.Values)
                {
                    if (data.Count == 0)
                    {
                        continue;
                    }
                    // Provider, service type and metered resource name are taken from the group's
                    // first record, on the assumption that they are the same for the whole group.
                    var src = data.First();
                    var meteredResource = GetMeteredPricingData(src.MeteredResourcePricingDataId);

                    // When no pricing data is found, the display name is left empty instead of
                    // failing.
                    string resName = (meteredResource != null) ? meteredResource.MeteredResourceDisplayName : string.Empty;
                    int qty = GetResourceCount(data);

                    result.Add(new ResourceCountOut
                    {
                        AdminId = subscription.AdminId,
                        SubscriptionId = subId,
                        SubscriptionName = subscription.SubscriptionName,
                        ProviderName = src.ProviderName,
                        ServiceType = src.ServiceType,
                        MeteredResourceName = src.MeteredResourceName,
                        MeteredResourceId = src.MeteredResourcePricingDataId,
                        MeteredResourceDisplayName = resName,
                        ResourceCount = qty,
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Collects every property value under its key across all records and counts the distinct
        /// values under ResourceName. Hourly records naming vm1, vm1 and vm2 give 2, and records
        /// that have no ResourceName key give 0. The distinct check uses ordinal, case-sensitive
        /// string comparison.
        /// </summary>
        private int GetResourceCount(List<BillingHourlyData> recordList)
        {
            var resourceCount = 0;

            var results = recordList.SelectMany(x => x.Properties);
            var propList = new Dictionary<string, List<string>>();

            foreach (var entry in results)
            {
                var propName = entry.Key;
                var propValue = entry.Value;
                if (propList.ContainsKey(propName))
                {
                    propList[propName].Add(propValue);
                }
                else
                {
                    propList.Add(propName, new List<string>() { propValue });
                }
            }

            var resourceNames = propList.ContainsKey("ResourceName") ? propList["ResourceName"] : null;

            if (!resourceNames.IsNullOrEmpty())
            {
                resourceCount = resourceNames.Distinct().Count();
            }

            return resourceCount;
        }

        /// <summary>
        /// Mirrors the daily summary but reads monthly records and still returns
        /// BillingResourceDailySummary items, with the same deferred lookups and date filter.
        /// </summary>
        public IEnumerable<BillingResourceDailySummary> GetBillingResourceMonthlySummary(string subscriptionId, DateTime from, DateTime to)
        {
            var results = BillingMonthlyRecords.Where(d => d.SubscriptionId == subscriptionId && d.StartTime >= from && d.EndTime <= to);

            var subscription = this.GetSubscriptionById(subscriptionId);
            var pricingProfile = this.GetPricingProfileById(subscription.PricingProfileId.Value);
            var billingProfileRepo = new BillingProfilesRepository(this);
            var userId = billingProfileRepo.GetMappedBillingProfileIdForSubscription(subscriptionId) ?? subscription.AdminId;

            foreach (var result in results)
            {
                yield return new BillingResourceDailySummary
                {
                    Units = result.Units,
                    Cost = result.Cost,
                    BillableUnits = result.BillableUnits,
                    BillableCost = result.BillableCost,
                    EndTime = result.EndTime,
                    MeteredResourceDisplayName = result.MeteredResourceName,
                    MeteredResourceName = result.MeteredResourceName,
                    MeteredResourcePricingDataId = result.MeteredResourcePricingDataId,
                    ProviderName = result.ProviderName,
                    ResourceId = result.ResourceId,
                    PropertiesJson = "\"" + String.Join(",", result.Properties.Values) + "\"",
                    ServiceType = result.ServiceType,
                    StartTime = result.StartTime,
                    SubscriptionId = result.SubscriptionId,
                    ISOCurrencySymbol = pricingProfile.ISOCurrencySymbol,
                    CurrencySymbol = pricingProfile.CurrencySymbol,
                    SubscriptionName = subscription.SubscriptionName,
                    PlanName = subscription.PlanName,
                    AdminId = userId,
                };
            }
        }

        public List<BillingResourceDailySummary> GetSubscriptionAddOnSummary(string subscriptionId, DateTime from, DateTime to)
        {
            // The generator receives the subscription id, the from date and this context.
            return SubscriptionAddOnUserCostSummaryGenerator.GetAddOnsItemList(subscriptionId, from, this);
        }

        public List<IBillingMonthlyResourceSummary> GetBillingMonthlyRunningSummary(string subscriptionId, DateTime month)
        {
            // Matches StartTime exactly, so month must be the same month-start value stored on the
            // running summaries.
            return BillingMonthlyRunningSummaries.Where(s => ((s.StartTime == month) && (s.SubscriptionId == subscriptionId)))
                                                .ToList()
                                                .Select(mr => mr as IBillingMonthlyResourceSummary)
                                                .ToList();
        }

        /// <summary>
        /// Lists month starts from the current month back to the month of earliestDate, newest
        /// first, capped at max entries. For example, with an earliest date in January and a
        /// current month of March, the result is March, February, January. A null earliestDate, or
        /// an earliest date after the current month, gives an empty list.
        /// </summary>
        public List<DateTime> GetMonthsTillCurrent(DateTime? earliestDate, int max = 24)
        {
            var result = new List<DateTime>();
            var currentMonthDate = this.GetCurrentMonth();

            if (earliestDate.HasValue)
            {
                // Get the earliest month's firstDateTime like '2017-01-01 00:00:00.0000000' for given earliestDateTime
                var min = new DateTime(earliestDate.Value.Year, earliestDate.Value.Month, 1);
                var currentDate = currentMonthDate;
                for (var i = 0; (currentDate >= min) && (i < max); currentDate = currentDate.AddMonths(-1), i++)
                {
                    result.Add(currentDate);
                }
            }
            return result;
        }

        /// <summary>
        /// Same backward walk as GetMonthsTillCurrent, except that the earliest month comes from
        /// GetDateTimeAtThisMonth and the default cap of 2 yields at most the current and previous
        /// month.
        /// </summary>
        public List<DateTime> GetMonthsForDashboardMonthlyTrend(DateTime? earliestDate, int max = 2)
        {
            var result = new List<DateTime>();
            var currentMonthDate = this.GetCurrentMonth();

            if (earliestDate.HasValue)
            {
                // Get the earliest month's firstDateTime like '2017-01-01 00:00:00.0000000' for given earliestDateTime
                var min = earliestDate.Value.GetDateTimeAtThisMonth();
                var currentDate = currentMonthDate;
                for (var i = 0; (currentDate >= min) && (i < max); currentDate = currentDate.AddMonths(-1), i++)
                {
                    result.Add(currentDate);
                }
            }
            return result;
        }

        public DateTime? GetEarliestDateInBillingHistory()
        {
            // Projecting to nullable DateTime with DefaultIfEmpty makes each Min return null for
            // an empty table instead of throwing.
            var minFeeDateTime = this.SubscriptionMinimumMonthlyFeeData.Select(s => (DateTime?)s.StartTime).DefaultIfEmpty().Min();
            var minBMRecordDateTime = this.BillingMonthlyRunningSummaries.Select(bmr => (DateTime?)bmr.StartTime).DefaultIfEmpty().Min();
            var minAddOnDateTime = this.SubscriptionAddOns.Select(sa => (DateTime?)sa.CreatedTime).DefaultIfEmpty().Min();
            // Only subscriptions flagged to apply a one-time fee contribute their creation time.
            var minOneTimeFeeDateTime = this.Subscriptions.Where(s => s.ShouldApplyOneTimeFee == true).Select(s => (DateTime?)s.CreatedTime).DefaultIfEmpty().Min();

            // Combines the minimum dates from running summaries, minimum fees, add-ons and
            // one-time-fee subscriptions into a single earliest date, using the EarliestDate and
            // MinButNotNull extensions.
            return minBMRecordDateTime.EarliestDate(minFeeDateTime, minAddOnDateTime).MinButNotNull(minOneTimeFeeDateTime);
        }

        /// <summary>
        /// Builds one billing period per month, from the earliest relevant date up to the current
        /// month, newest first and capped at 24 by GetMonthsTillCurrent's default. The earliest
        /// date comes from the user's own subscriptions and from the creation times of the
        /// subscriptions where the user is co-admin.
        /// </summary>
        public IEnumerable<BillingCyclePeriod> GetBillingCyclesForUser(string userId, List<string> coAdminSubIds)
        {
            var result = new List<BillingCyclePeriod>();
            DateTime? minMonthDate = new DateTime?();
            var minSubscriptionDate = new DateTime?();
            var adminSubCreatedTimes = new List<DateTime>();
            bool hasGuestSubscriptions = !coAdminSubIds.IsNullOrEmpty();

            var userMinDateTime = this.GetEarliestDateOfUserSubscription(userId);

            if (hasGuestSubscriptions)
            {
                foreach (var subId in coAdminSubIds)
                {
                    // Co-admin subscription ids that do not resolve to a subscription are skipped.
                    var subscriptionData = this.GetSubscriptionById(subId);
                    if (subscriptionData != null)
                    {
                        adminSubCreatedTimes.Add(subscriptionData.CreatedTime);
                    }
                }

                // When none of the co-admin ids resolve, the current UTC time is used, which adds
                // nothing earlier than the current month.
                minSubscriptionDate = adminSubCreatedTimes.IsNullOrEmpty() ? DateTime.UtcNow : adminSubCreatedTimes.Min();
            }

            minMonthDate = userMinDateTime.MinButNotNull(minSubscriptionDate);
            // When minMonthDate has no value, GetMonthsTillCurrent returns no months, so no cycles
            // are produced.
            var months = GetMonthsTillCurrent(minMonthDate);
            var currentMonth = GetCurrentMonth();

            foreach (var dt in months)
            {
                var endDate = dt.GetDateTimeForLastDayInThisMonth();
                // IsCurrent compares against the month start returned by GetCurrentMonth, which is
                // the same value GetMonthsTillCurrent starts from, so exactly the first period is
                // flagged when months exist.
                result.Add(new BillingCyclePeriod
                {
                    IsCurrent = dt == currentMonth,
                    StartDate = dt.ConsiderAsUtcTime(),
                    EndDate = endDate.ConsiderAsUtcTime(),
                });
            }

            return result;
        }
    }
    #endregion // #region IUsageRepository

    #endregion // #region Billing DB Contexts
}

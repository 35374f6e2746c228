/*
 * Builds the filter data for Azure Stack quota reports and exposes billing and usage data
 * operations on the billing context. For admins, the quota filter chain turns months into periods,
 * then finds users per period, then their subscriptions, then the resource names recorded for each
 * subscription. Each stage takes the previous stage's list as input, so the steps must run in that
 * order. The tenant variant builds the same periods and uses a separate resource lookup that can
 * be limited to given subscriptions. Most Add methods only stage entities on the context and leave
 * saving to the caller; AddUsageRecords is the exception and saves immediately.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;
using SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using System.Data.Entity;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {
        /// <summary>
        /// Runs the period, user, subscription and resource lookups in sequence and returns all
        /// four lists together, so the caller receives every level of the filter hierarchy in one
        /// object.
        /// </summary>
        public AdminAzureStackQuotaFilterOut GetFiltersForAzureStackQuota()
        {
            var filtersOut = new AdminAzureStackQuotaFilterOut();

            //get the eligible months
            var periodOut = GetPeriodForAdminAzureStackOuotaFilter();

            //get the users in the billing period
            var eligibleUsersList = GetEligibleUsersInBillingPeriod(periodOut);
            //get the subscrptions for those users
            var eligibleSubsInBillingPeriod = GetEligibleSubscriptionsForUsers(eligibleUsersList);
            //Get the resource for those subscription in agiven period
            var eligibleResForSubs = GetEligibleAzSQuotaResourcesForSubscription(eligibleSubsInBillingPeriod);

            //build the response object
            filtersOut.BillingCyclePeriods = periodOut;
            filtersOut.EligibleUsersInBillingPeriod = eligibleUsersList;
            filtersOut.EligibleSubscriptionsForUser = eligibleSubsInBillingPeriod;
            filtersOut.QuotaResourcesForSubscriptions = eligibleResForSubs;

            return filtersOut;
        }

        /// <returns>The periods for which filters are to be fetched</returns>
        private List<BillingCyclePeriod> GetPeriodForAdminAzureStackOuotaFilter()
        {
            var quotaPeriodList = new List<BillingCyclePeriod>();
            //get months starting from earliest record created, to till current
            var quotaEarliestCreatedDate = GetEarliestQuotaCreatedDate();

            // Months are generated from the earliest quota record date onward; the count passed
            // here is forwarded to GetMonthsTillCurrent unchanged.
            var monthsTillCurrent = this.GetMonthsTillCurrent(quotaEarliestCreatedDate, 24);
            var curMonth = this.GetCurrentMonth();

            foreach (var month in monthsTillCurrent)
            {
                var endTimeForMonth = month.GetDateTimeForLastDayInThisMonth();
                // IsCurrent is true only for the month that equals GetCurrentMonth exactly.
                // StartDate and EndDate are both passed through ConsiderAsUtcTime, so later
                // comparisons against record times use the same marking.
                quotaPeriodList.Add(new BillingCyclePeriod()
                {
                    IsCurrent = (month == curMonth ? true : false),
                    StartDate = month.ConsiderAsUtcTime(),
                    EndDate = endTimeForMonth.ConsiderAsUtcTime()
                });
            }

            return quotaPeriodList;
        }

        private List<AdminAzureStackQuotaEligibleSubscriptionsOut> GetEligibleSubscriptionsForUsers(
            List<AdminAzureStackQuotaEligibleUsersOut> eligibleUsersList)
        {
            var eligibleSubscriptionsForUsers = new List<AdminAzureStackQuotaEligibleSubscriptionsOut>();
            foreach (var user in eligibleUsersList)
            {
                // Loads the month's subscriptions once per period and materialises them, so the
                // per-user filter below runs in memory instead of issuing a query per user.
                var subsForMonth = GetAllSubscriptionsForMonth(user.Period.StartDate, false).ToList();
                foreach (var eligibleUser in user.EligibleUsers)
                {
                    //get the subscriptions for that user
                    var useridSubs = subsForMonth.Where(sub => sub.AdminId == eligibleUser).ToDictionary(k => k.SubscriptionId, v => v.SubscriptionName);

                    // An entry is added for every user, even one with no subscriptions that month,
                    // in which case the dictionary is empty. ToDictionary throws if the same
                    // SubscriptionId appears twice for one user.
                    eligibleSubscriptionsForUsers.Add(new AdminAzureStackQuotaEligibleSubscriptionsOut(user.Period, eligibleUser, useridSubs));
                }
            }
            return eligibleSubscriptionsForUsers;
        }

        private List<AdminAzureStackQuotaSubscriptionResourcesOut> GetEligibleAzSQuotaResourcesForSubscription(
            List<AdminAzureStackQuotaEligibleSubscriptionsOut> eligibleSubscriptionList)
        {
            var subscriptionResourceList = new List<AdminAzureStackQuotaSubscriptionResourcesOut>();
            foreach (var sub in eligibleSubscriptionList)
            {
                var period = sub.Period;
                var subIdList = sub.EligibleSubscriptions.Keys;
                // One query per user-period entry. A record counts only if it lies wholly inside
                // the period: StartTime at or after the start and EndTime at or before the end, so
                // a record spanning two months is excluded from both.
                var allAzsRecords = this.AzureStackQuotaDailyRecords.Where
                    (azs => azs.StartTime >= period.StartDate 
                    && azs.EndTime <= period.EndDate 
                    && subIdList.Contains(azs.SubscriptionId)).Select( s => s).ToList();
                foreach (var subIdName in sub.EligibleSubscriptions)
                {
                    // Groups this subscription's records by ServiceProvider and keeps distinct
                    // display names. For example, records (P1, db1), (P1, db1), (P2, db2) give
                    // {P1: [db1], P2: [db2]}.
                    var azsResourceInfo = allAzsRecords.Where(
                                           azs => azs.SubscriptionId == subIdName.Key
                                            && azs.StartTime >= period.StartDate
                                            && azs.EndTime <= period.EndDate)
                                        .Select(r => new {r.ServiceProvider, r.ResourceDisplayName})
                       .GroupBy(x => x.ServiceProvider).ToDictionary(x=>x.Key, y=>y.Select(r=>r.ResourceDisplayName).ToList().Distinct().ToList());
                    // Builds one resources entry per provider key for this subscription and
                    // period.
                    var databases = new List<AdminAzureStackQuotaResourcesOut>();
                    foreach (var resourceType in azsResourceInfo)
                    {
                        //this is db table name sku name
                        databases.Add(new AdminAzureStackQuotaResourcesOut(resourceType.Key, period, resourceType.Value));
                    }
                    // Added even when no records matched, giving the subscription an empty
                    // resource list.
                    subscriptionResourceList.Add(new AdminAzureStackQuotaSubscriptionResourcesOut(subIdName.Key, subIdName.Value, period, databases));
                }
            }

            return subscriptionResourceList;
        }



        /// <summary>
        /// Produces one users entry per period, in the same order as the periods, with one user
        /// query per month.
        /// </summary>
        private List<AdminAzureStackQuotaEligibleUsersOut> GetEligibleUsersInBillingPeriod(List<BillingCyclePeriod> quotaPeriod)
        {
            var eligibleUsersForPeriod = new List<AdminAzureStackQuotaEligibleUsersOut>();
            foreach (var period in quotaPeriod)
            {
                var usersForMonth =  GetAllUsersForMonth(period.StartDate);
                
                eligibleUsersForPeriod.Add(new AdminAzureStackQuotaEligibleUsersOut(period, usersForMonth));
            }
            
            return eligibleUsersForPeriod;
        }

        /// <summary>
        /// With null subscriptionIds the earliest date is taken across all quota records; otherwise
        /// only the given subscriptions are considered, which can shorten the month range.
        /// </summary>
        public TenantAzureStackQuotaFilterOut GetTenantFiltersForAzureStackQuota(List<string> subscriptionIds = null)
        {
            var quotaPeriodList = new List<BillingCyclePeriod>();
            // Starts as null and is replaced in either branch below.
            DateTime? quotaEarliestCreatedDate = new DateTime?();
            //get months starting from earliest record created, to till current
            if (subscriptionIds == null )
            {
                 quotaEarliestCreatedDate = GetEarliestQuotaCreatedDate();
            }
            else
            {
                quotaEarliestCreatedDate = GetEarliestQuotaCreatedDate(subscriptionIds);
            }
            var monthsTillCurrent = this.GetMonthsTillCurrent(quotaEarliestCreatedDate, 24);
            var curMonth = this.GetCurrentMonth();

            foreach (var month in monthsTillCurrent)
            {
                var endTimeForMonth = month.GetDateTimeForLastDayInThisMonth();
                // Period construction matches the admin version: IsCurrent only for the exact
                // current month, and both bounds are marked as UTC.
                quotaPeriodList.Add(new BillingCyclePeriod()
                {
                    IsCurrent = (month == curMonth ? true : false),
                    StartDate = month.ConsiderAsUtcTime(),
                    EndDate = endTimeForMonth.ConsiderAsUtcTime()
                });
            }
            // The same subscriptionIds, including null, are passed to the resource lookup and
            // echoed back in the result.
            var resourceFilterOut = this.GetAzureStackTenantFilterForQuota(subscriptionIds);

            var tenantFilterOut = new TenantAzureStackQuotaFilterOut
            {
                BillingCyclePeriods = quotaPeriodList,
                SubscriptionIds = subscriptionIds,
                Resources = resourceFilterOut
            };
            return tenantFilterOut;
        }
        /// <summary>
        /// Returns the earliest date the usage data is available for the given subscription. If there is no history, null is
        /// returned.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public DateTime? GetEarliestDateInBillingHistory(string subscriptionId)
        {
            var currentMonth = GetCurrentMonth();

            // The cast to DateTime? plus DefaultIfEmpty makes an empty history yield a single
            // null, so Min returns null instead of throwing on an empty sequence.
            return BillingMonthlyRunningSummaries
                .Where(bmr => bmr.SubscriptionId == subscriptionId)
                .Select(bmr => (DateTime?)bmr.StartTime)
                .DefaultIfEmpty()
                .Min();
        }

        public BillingSubscriptionUsageSummary GetCurrentSubscriptionSummary(ISubscriptionData subscription,
            IPricingProfileData pricingProfile, List<UserCreditsInfo> userCreditsList,string tenantUserId)
        {
            var beginningOfMonth = this.GetCurrentMonth();

            // Delegates to GetSubscriptionSummary with the start of the current month as the
            // month.
            return GetSubscriptionSummary(subscription, pricingProfile, beginningOfMonth, userCreditsList, tenantUserId);
        }

        public BillingSubscriptionUsageSummary GetSubscriptionSummary(
            ISubscriptionData subscription,
            IPricingProfileData pricingProfile, DateTime month, List<UserCreditsInfo> userCreditsList,
            string tenantUserId)
        {
            var generator = new SubscriptionUsageSummaryGenerator();

            // Passes this context to the generator so it can query data. The two trailing flags
            // are fixed here as true and false.
            var param = new SubscriptionUsageSummaryParams(subscription, pricingProfile, month, this, userCreditsList,
                tenantUserId, true, false);
            return generator.GetSubscriptionSummary(param);
        }

        public BillingSubscriptionUsageSummary GetSubscriptionSummaryForBillingHistory(ISubscriptionData subscription,
            IPricingProfileData pricingProfile, DateTime month, List<UserCreditsInfo> userCreditsList,
            string tenantUserId, bool isForTenant)
        {
            var generator = new SubscriptionUsageSummaryGenerator();

            // Same as GetSubscriptionSummary except that the first of the two trailing flags comes
            // from isForTenant instead of being fixed to true.
            var param = new SubscriptionUsageSummaryParams(subscription, pricingProfile, month, this, userCreditsList,
                tenantUserId, isForTenant, false);
            return generator.GetSubscriptionSummary(param);
        }

        public UsageAggregationStatus GetUsageAggregationStatus()
        {
            // Collects three parts: every entry of State, the provider statuses computed against
            // this context, and the record counts.
            var usageAggregationStatus = new UsageAggregationStatus();
            //Add States
            foreach (UsageProcessingStateData state in this.State)
            {
                usageAggregationStatus.AddState(state);
            }

            //Computer
            var providerUsageStatusComputer = new ProviderUsageStatusComputer(this);
            usageAggregationStatus.ProviderStatus = providerUsageStatusComputer.GetProviderStatuses();

            //Record Count Details
            usageAggregationStatus.RecordCount = GetRecordCountDetails();

            return usageAggregationStatus;
        }

        private List<RecordCountDetails> GetRecordCountDetails()
        {
            var recordCountDetailsList = new List<RecordCountDetails>();

            // Each count is a separate database query, six in all. A record can be both errored
            // and unprocessed, so it can appear in two counts.
            recordCountDetailsList.Add(GetNewRecordCount("Errored Hourly Records", this.BillingHourlyRecords.Count(b => b.IsError)));

            recordCountDetailsList.Add(GetNewRecordCount("Errored Daily Records", this.BillingDailyRecords.Count(b => b.IsError)));

            recordCountDetailsList.Add(GetNewRecordCount("Errored Monthly Records", this.BillingMonthlyRecords.Count(b => b.IsError)));

            recordCountDetailsList.Add(GetNewRecordCount("UnProcessed Hourly Records", this.BillingHourlyRecords.Count(b => !(b.IsProcessed))));

            recordCountDetailsList.Add(GetNewRecordCount("UnProcessed Daily Records", this.BillingDailyRecords.Count(b => !(b.IsProcessed))));

            recordCountDetailsList.Add(GetNewRecordCount("UnProcessed Monthly Records", this.BillingMonthlyRecords.Count(b => !(b.IsProcessed))));
            
            return recordCountDetailsList;
        }

        private RecordCountDetails GetNewRecordCount(string recordType, int recordCount)
        {
            // Pairs a display label with its count.
            return new RecordCountDetails() { RecordType = recordType, Count = recordCount};
        }

        #region Data API

        /// <summary>
        /// Add the specified usage records to the repository.
        /// </summary>
        /// <param name="data"></param>
        public void AddUsageRecords(IEnumerable<IUsageRecord> data)
        {
            // Each record is wrapped in UsageRecordData, and SaveChanges is called once after the
            // loop, so all records are saved in one call.
            foreach (var item in data)
            {
                this.RawUsageRecords.Add(new UsageRecordData(item));
            }

            this.SaveChanges();
        }

        #endregion

        public Common.Contracts.IBillingDailyRecord AddBillingDailyRecord(Common.Contracts.IBillingDailyRecord data)
        {
            // Only stages the wrapped record on the set and returns it; nothing is saved until
            // SaveChanges runs.
            return this.BillingDailyRecords.Add(new BillingDailyData(data));
        }

        public IBillingHourlyRecord AddBillingHourlyRecord(IBillingHourlyRecord data)
        {
            return this.BillingHourlyRecords.Add(new BillingHourlyData(data));
        }

        /// <summary>
        /// Begin a new transaction.
        /// </summary>
        /// <returns></returns>
        public DbContextTransaction BeginDbTransaction()
        {
            return this.BeginTransaction();
        }

        /// <summary>
        /// Execute the specified sql and substitute the parameters.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public int ExecuteSqlCommand(string sql, params object[] parameters)
        {
            // Database.ExecuteSqlCommand binds the parameters to placeholders in sql and returns
            // the number of rows affected.
            return this.Database.ExecuteSqlCommand(sql, parameters);
        }

        public void Add(IEnumerable<IUsageExtensionProcessingStatus> records)
        {
            // Select is lazy; the wrappers are created when AddRange enumerates them, and they
            // stay unsaved until SaveChanges.
            var toAdd = records.Select(s => new UsageExtensionProcessingData(s));
            UsageExtensionProcessingStatuses.AddRange(toAdd);
        }

        public IEnumerable<IUsageExtensionProcessingStatus> GetUsageExtensionProcessingStatus(System.Linq.Expressions.Expression<Func<IUsageExtensionProcessingStatus, bool>> filter)
        {
            // The filter expression is applied to the set, so it runs in the database when the
            // result is enumerated.
            return UsageExtensionProcessingStatuses.Where(filter);
        }

        public IUsageExtensionProcessingStatus GetLastUsageExtensionProcess()
        {
            // Returns the status with the latest CreatedTime, or null when the set is empty.
            return UsageExtensionProcessingStatuses.OrderByDescending(i => i.CreatedTime).FirstOrDefault();
        }

        public void Add(IEnumerable<IUsageRecord> usageRecords)
        {
            var toAdd = usageRecords.Select(s => new UsageRecordData(s));
            // Stages the wrapped records without saving, unlike AddUsageRecords.
            RawUsageRecords.AddRange(toAdd);
        }

        public void Add(IUsageRecord usageRecord)
        {
            RawUsageRecords.Add(new UsageRecordData(usageRecord));
        }

        public IQueryable<IUsageRecord> GetRawUsageRecords(System.Linq.Expressions.Expression<Func<IUsageRecord, bool>> filter,
            Func<IQueryable<IUsageRecord>, IOrderedQueryable<IUsageRecord>> orderBy = null, int? take = null)
        {
            // TakeOrdered applies the optional ordering and row limit to the filtered query.
            return TakeOrdered(RawUsageRecords.Where(filter), orderBy, take);
        }

        public bool UpdateResourceNameForAzureStackRawUsage(DateTime startTime)
        {

            // Selects Azure Stack raw records starting at or after startTime; the query runs when
            // the loop enumerates it.
            var usageRecords = GetRawUsageRecords(record => record.StartTime >= startTime
                                        && record.ProviderName == "Microsoft.AzureStack");
            try
            {
                foreach (var usageRecord in usageRecords)
                {
                    var props = usageRecord.Properties;
                    // Records that already have ResourceName are skipped, so running this again
                    // changes only records still missing the key.
                    if (!props.ContainsKey("ResourceName"))
                    {
                        var splitName = string.Empty;
                        var resourceUri = props["ResourceUri"];

                        if (!resourceUri.IsNullOrEmpty())
                        {
                            var resourceUriSplit = resourceUri.SplitX(new[] { '/' });

                            // Joins the fourth segment and the last segment of the split URI with
                            // an underscore. If the split yields fewer than four parts, the index
                            // throws and the catch below returns false.
                            splitName = resourceUriSplit[3] + "_" + resourceUriSplit.LastOrDefault();

                        }
                        // An empty ResourceUri still adds the key, with an empty value.
                        props.Add("ResourceName", splitName);

                        // Assigns the dictionary back so the entity's Properties setter receives
                        // the updated set. This method does not call SaveChanges.
                        usageRecord.Properties = props;

                    }
                }
            }
            catch( System.Exception ex)
            {
                // Only the exception message is logged. Records changed before the failure keep
                // their in-memory changes.
                SelbeLix.WAP.Billing.Common.Log.WriteError(LogSourceName, ex.Message);
                return false;
            }
            return true;
        }

        public bool AddNewPropertyForAllAzureStackMeters(int profileId, string key, string value)
        {
            var meters = MeteredResourcePricing.Where(mrp => mrp.ProviderName == "Microsoft.AzureStack");

            // A profileId of 0 means no profile filter, so meters in every pricing profile are
            // updated.
            meters = (profileId.Equals(default(int))) ? meters : meters.Where(mrp => mrp.PricingProfileId == profileId);

            //Update Properties for the found meters
            try
            {
                foreach (var meter in meters)
                {
                    var props = meter.FilterProperties;
                    // Existing keys keep their current values; value is only added where the key
                    // is absent.
                    if (!props.ContainsKey(key))
                    {
                        props.Add(key, value);
                    }

                }
            }
            catch (System.Exception ex)
            {
                SelbeLix.WAP.Billing.Common.Log.WriteError(LogSourceName, ex.Message);
                return false;
            }

            return true;
        }

        public bool IsAnyRawUsageRecords(System.Linq.Expressions.Expression<Func<IUsageRecord, bool>> filter)
        {
            // Runs as an existence check in the database without loading the records.
            return RawUsageRecords.Any(filter);
        }

        #region BillingData API

        public void Add(IEnumerable<IBillingHourlyRecord> records)
        {
            // Wraps and stages the hourly records; saving is left to the caller.
            var billingHourlyRecords = records.Select(s => new BillingHourlyData(s));
            BillingHourlyRecords.AddRange(billingHourlyRecords);
        }
        #endregion

    }
}

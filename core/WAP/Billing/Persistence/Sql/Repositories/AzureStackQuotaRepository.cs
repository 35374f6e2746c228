/*
 * Stores and reads Azure Stack quota records at hourly, daily and monthly grain through one
 * BillingDbContext. It also builds per-subscription overview reports and per-resource trend
 * reports from them. Hourly rows are added as given, while daily and monthly rows are added or
 * updated after a lookup keyed on the row's start time. The two aggregator reads take an Id window
 * of hourly or daily rows and keep the latest row per day or month for each subscription and
 * resource. No method here calls SaveChanges, so additions and edits stay tracked in the shared
 * context until the caller commits.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.AzureStack;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class AzureStackQuotaRepository
    {
        /// <summary>
        /// Every query and change in this class goes through this one context, so all edits share
        /// its change tracking and its commit.
        /// </summary>
        private readonly BillingDbContext db;
        public AzureStackQuotaRepository(ISelbeLixBillingRepository db)
        {
            // The interface is cast to the concrete context, so any other implementation passed in
            // throws InvalidCastException here.
            this.db = (BillingDbContext)db;
        }

        public void AddAzureStackQuotaHourlyData(AzureStackQuotaHourlyData data)
        {
            // Add only begins tracking the row; nothing is written until the context is saved.
            db.AzureStackQuotaHourlyRecords.Add(data);
        }
        
        /// <summary>
        /// Runs two lookups every call, one with the AreEqual predicate and one with
        /// AreBasicallyEqual, both built from the incoming row and its StartTime. A row found by
        /// AreEqual is returned untouched. Otherwise a row found by AreBasicallyEqual has its
        /// MaxQuota and ConsumedQuota overwritten and is returned. With neither, the incoming row
        /// is added. The returned entity is the one the context tracks, which is not always the
        /// argument.
        /// </summary>
        public AzureStackQuotaDailyData AddOrUpdateAzureStackQuotaDailyData(AzureStackQuotaDailyData data)
        {
            var azureRecordToCheck = db.AzureStackQuotaDailyRecords.FirstOrDefault(data.AreEqual(data.StartTime));
            var basicInfoRecordToCheck = db.AzureStackQuotaDailyRecords.FirstOrDefault(data.AreBasicallyEqual(data.StartTime));

            if (azureRecordToCheck == null)
            {
                if (basicInfoRecordToCheck == null)
                {
                    return db.AzureStackQuotaDailyRecords.Add(data);
                }
                else
                {
                    // Editing the tracked entity is enough; the change is written on the next
                    // save. EndTime is left as stored here, unlike the monthly path.
                    basicInfoRecordToCheck.MaxQuota = data.MaxQuota;
                    basicInfoRecordToCheck.ConsumedQuota = data.ConsumedQuota;
                    return basicInfoRecordToCheck;
                }
            }
            else
            {
                return azureRecordToCheck;
            }
        }

        /// <summary>
        /// Same three-way choice as the daily method, but the loosely matched row also takes the
        /// incoming EndTime.
        /// </summary>
        public AzureStackQuotaMonthlyData AddOrUpdateAzureStackQuotaMonthlyData(AzureStackQuotaMonthlyData data)
        {
            var azureRecordToCheck = db.AzureStackQuotaMonthlyRecords.FirstOrDefault(data.AreEqual(data.StartTime));
            var basicInfoRecordToCheck = db.AzureStackQuotaMonthlyRecords.FirstOrDefault(data.AreBasicallyEqual(data.StartTime));

            if (azureRecordToCheck == null)
            {
                if (basicInfoRecordToCheck == null)
                {
                    return db.AzureStackQuotaMonthlyRecords.Add(data);
                }
                else
                {
                    basicInfoRecordToCheck.MaxQuota = data.MaxQuota;
                    basicInfoRecordToCheck.ConsumedQuota = data.ConsumedQuota;
                    basicInfoRecordToCheck.EndTime = data.EndTime;
                    return basicInfoRecordToCheck;
                }
            }
            else
            {
                return azureRecordToCheck;
            }
        }

        /// <summary>
        /// Reads the Id window (lastId, lastId + batchSize]; for example lastId 1000 and batchSize
        /// 500 read Ids 1001 to 1500. The window counts Ids, not rows, so gaps in Ids return fewer
        /// rows.
        /// </summary>
        public IEnumerable<AzureStackQuotaHourlyData> GetAzureStackHourlyDataForDailyAggregator(long lastId, long batchSize)
        {
            var maxIdToRead = lastId + batchSize;

            var minTime = SqlDateTime.MinValue.Value;

            // ToList runs the SQL, then the time filter and grouping run in memory. Rows with a
            // StartTime below the smallest SQL datetime are dropped. Groups exist only within one
            // window, so a day whose hourly rows span two windows produces one result from each
            // window. The result is a deferred query over the in-memory list.
            var groupedData = db.AzureStackQuotaHourlyRecords.Where(azs => azs.Id > lastId && azs.Id <= maxIdToRead).ToList().Where(quota => quota.StartTime >= minTime).
                            GroupBy(quota => new
                            {
                                quota.StartTime.Year,
                                quota.StartTime.Month,
                                quota.StartTime.Day,
                                quota.SubscriptionId,
                                quota.ResourceName
                            }).Select(grouped => grouped.OrderBy(o => o.StartTime).Last());

            return groupedData;
        }

        /// <summary>
        /// Daily counterpart of the hourly read: same Id window, with groups by calendar month,
        /// subscription and resource, keeping the latest daily row of each.
        /// </summary>
        public IEnumerable<AzureStackQuotaDailyData> GetAzureStackDailyDataForMonthlyAggregator(long lastId, long batchSize)
        {
            var maxIdToRead = lastId + batchSize;

            var minTime = SqlDateTime.MinValue.Value;

            var groupedData = db.AzureStackQuotaDailyRecords.Where(azs => azs.Id > lastId && azs.Id <= maxIdToRead).ToList().Where(quota => quota.StartTime >= minTime).
                            GroupBy(quota => new
                            {
                                quota.StartTime.Year,
                                quota.StartTime.Month,
                                quota.SubscriptionId,
                                quota.ResourceName
                            }).Select(grouped => grouped.OrderBy(o => o.StartTime).Last());

            return groupedData;
        }

        /// <summary>
        /// Returns an empty list when no subscription Ids are given, without touching the database.
        /// </summary>
        public List<AzureStackQuotaOverviewOut> GetAzureStackQuotaOverviewForSubscriptions(AzureStackQuotaOverviewIn azureStackQuotaOverviewIn)
        {
            var azsQuotaOverviewOutList = new List<AzureStackQuotaOverviewOut>();
            var subscriptionIdCount = azureStackQuotaOverviewIn.SubscriptionIds.Count;

            if (subscriptionIdCount == 0)
            {
                return azsQuotaOverviewOutList;
            }

            var startTime = azureStackQuotaOverviewIn.QuotaPeriod.StartDate;
            var endTime = azureStackQuotaOverviewIn.QuotaPeriod.EndDate;
            var subscriptionIdList = azureStackQuotaOverviewIn.SubscriptionIds;
            var quotaProviderList = azureStackQuotaOverviewIn.QuotaProviderList;
            var quotaResourceList = azureStackQuotaOverviewIn.QuotaResourceNames;

            // Percent defaults, used when the AzureStackQuota settings group is empty or a
            // threshold key is missing.
            var azsQuotaWarningThreshold = 70;
            var azsQuotaCriticalThreshold = 90;

            var appSettings = db.GetAppSettings("AzureStackQuota").ToList();

            if (!appSettings.IsNullOrEmpty())
            {
                var warningThreshold = appSettings.FirstOrDefault(x => x.Key == "AzureStackQuotaWarningThreshold");
                // A present key always replaces the default with what TryParseInt(0) returns; only
                // a missing key keeps 70 or 90.
                azsQuotaWarningThreshold = (warningThreshold == null) ? azsQuotaWarningThreshold : warningThreshold.Value.TryParseInt(0);

                var criticalThreshold = appSettings.FirstOrDefault(x => x.Key == "AzureStackQuotaCriticalThreshold");
                azsQuotaCriticalThreshold = (criticalThreshold == null) ? azsQuotaCriticalThreshold : criticalThreshold.Value.TryParseInt(0);
            }

            // Keeps monthly rows lying wholly inside the period whose subscription, provider and
            // display name are all in the given lists. Each list becomes a SQL IN clause. A
            // subscription with no matching rows gets no dictionary entry and so no overview item.
            var azsQuotaForSubscriptionDict = db.AzureStackQuotaMonthlyRecords
                .Where(azs => azs.StartTime >= startTime && azs.EndTime <= endTime && subscriptionIdList.Contains(azs.SubscriptionId) && quotaProviderList.Contains(azs.ServiceProvider) && quotaResourceList.Contains(azs.ResourceDisplayName))
                .GroupBy(g => g.SubscriptionId).ToDictionary(x => x.Key, x => x.ToList());

            // Fills the list in place; the period passed here is copied onto every resource item.
            GetAzureStackQuotaOverview(azsQuotaOverviewOutList, azsQuotaWarningThreshold, azsQuotaCriticalThreshold, azsQuotaForSubscriptionDict, startTime, endTime);

            return azsQuotaOverviewOutList;
        }

        /// <summary>
        /// Emits one overview per dictionary entry. UserId comes from the first record of the
        /// entry, and every entry holds at least one record. Subscription names are looked up with
        /// one query per subscription and are empty when none is found.
        /// </summary>
        private void GetAzureStackQuotaOverview(List<AzureStackQuotaOverviewOut> azsQuotaOverviewOutList, int azsQuotaWarningThreshold, int azsQuotaCriticalThreshold, Dictionary<string, List<AzureStackQuotaMonthlyData>> azsQuotaForSubscriptionDict, DateTime startDate, DateTime endDate)
        {
            foreach(var quotaRecordsForSub in azsQuotaForSubscriptionDict)
            {
                var quotaOverviewOut = new AzureStackQuotaOverviewOut();
                var azureStackQuotaResourceOutList = new List<AzureStackQuotaResourceOut>();
                var subscriptionId = quotaRecordsForSub.Key;
                var userId = quotaRecordsForSub.Value.FirstOrDefault().UserId;
                var subscription = db.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
                var subscriptionName = (subscription != null) ? subscription.SubscriptionName : string.Empty;

                quotaOverviewOut.SubscriptionId = subscriptionId;
                quotaOverviewOut.SubscriptionName = subscriptionName;
                quotaOverviewOut.UserId = userId;

                foreach (var quotaRecord in quotaRecordsForSub.Value)
                {
                    var maxQuota = quotaRecord.MaxQuota;

                    // A zero maximum is skipped before the percentage is computed, so that
                    // resource is absent from the output.
                    if (maxQuota == decimal.Zero)
                    {
                        continue;
                    }

                    var consumedQuota = quotaRecord.ConsumedQuota;
                    var percentage = consumedQuota.GetQuotaConsumptionPercentage(maxQuota);

                    var status = AzureStackQuotaStatusEnum.NoAction;
                    // Above warning and up to critical gives Warning; above critical gives
                    // Critical; anything else gives NoAction. With 70 and 90: 70 is NoAction, 85
                    // and 90 are Warning, 90.5 is Critical. If the warning setting exceeds the
                    // critical one, Warning can never occur.
                    if (percentage > azsQuotaWarningThreshold && percentage <= azsQuotaCriticalThreshold)
                    {
                        status = AzureStackQuotaStatusEnum.Warning;
                    }
                    else if (percentage > azsQuotaCriticalThreshold)
                    {
                        status = AzureStackQuotaStatusEnum.Critical;
                    }

                    var quotaResourceOut = new AzureStackQuotaResourceOut()
                    {
                        UserId = userId,
                        SubscriptionId = subscriptionId,
                        SubscriptionName = subscriptionName,
                        QuotaResourceName = quotaRecord.ResourceName,
                        QuotaResourceDisplayName = quotaRecord.ResourceDisplayName,
                        QuotaProvider = quotaRecord.ServiceProvider,
                        ConsumptionPercentage = percentage,
                        ConsumedQuota = consumedQuota,
                        MaxQuota = maxQuota,
                        UnitDisplayName = quotaRecord.UnitDisplayName,
                        QuotaStatus = status,
                        StartDate = startDate,
                        EndDate = endDate
                    };

                    azureStackQuotaResourceOutList.Add(quotaResourceOut);
                }
                quotaOverviewOut.AzureStackQuotaResources = azureStackQuotaResourceOutList;
                azsQuotaOverviewOutList.Add(quotaOverviewOut);
            }
        }

        /// <summary>
        /// Returns an empty list when no subscription Ids are given, without touching the database.
        /// </summary>
        public List<AzureStackQuotaTrendOut> GetAzureStackQuotaTrendForSubscription(AzureStackQuotaTrendIn azureStackQuotaTrendIn)
        {
            var azsQuotaTrendOutList = new List<AzureStackQuotaTrendOut>();
            var subscriptionIdCount = azureStackQuotaTrendIn.SubscriptionIdList.Count;

            if (subscriptionIdCount == 0)
            {
                return azsQuotaTrendOutList;
            }

            var startTime = azureStackQuotaTrendIn.StartTime;
            var endTime = azureStackQuotaTrendIn.EndTime;
            var quotaResourceList = azureStackQuotaTrendIn.QuotaResourceNames;
            var subscriptionIdList = azureStackQuotaTrendIn.SubscriptionIdList;

            // Matches daily rows wholly inside the period for a single provider.
            // QuotaResourceNames is compared against ResourceDisplayName.
            Expression<Func<IAzureStackQuotaDailyRecord, bool>> filter = azs => azs.StartTime >= startTime && azs.EndTime <= endTime && subscriptionIdList.Contains(azs.SubscriptionId)
                            && azs.ServiceProvider == azureStackQuotaTrendIn.QuotaProvider && quotaResourceList.Contains(azs.ResourceDisplayName);

            // Sorting by StartTime is applied in SQL before the records are pulled into memory.
            Func<IQueryable<IAzureStackQuotaDailyRecord>, IOrderedQueryable<IAzureStackQuotaDailyRecord>> orderBy = records => records.OrderBy(r => r.StartTime);

            GetAzureStackQuotaTrend(azsQuotaTrendOutList, quotaResourceList, filter, orderBy);

            return azsQuotaTrendOutList;
        }

        /// <summary>
        /// Runs one query, then emits one trend item per requested name even when no rows match;
        /// that item has empty data and no display name. Rows from all requested subscriptions are
        /// merged into the same series for each resource.
        /// </summary>
        private void GetAzureStackQuotaTrend(List<AzureStackQuotaTrendOut> azsQuotaTrendOutList, List<string> quotaResourceList, Expression<Func<IAzureStackQuotaDailyRecord, bool>> filter, Func<IQueryable<IAzureStackQuotaDailyRecord>, IOrderedQueryable<IAzureStackQuotaDailyRecord>> orderBy)
        {
            var azsQuotaRecordsByFilter = GetAzureStackQuotaDailyRecords(filter, orderBy).ToList();

            foreach (var quotaResource in quotaResourceList)
            {
                var quotaTrendOut = new AzureStackQuotaTrendOut();
                var records = azsQuotaRecordsByFilter.Where(azs => azs.ResourceDisplayName == quotaResource).OrderBy(o => o.StartTime).ToList();
                quotaTrendOut.QuotaResourceName = quotaResource;

                if (records.Count > 0)
                {
                    // Every record here passed the display-name filter, so this equals the
                    // requested name.
                    quotaTrendOut.QuotaResourceDisplayName = records.FirstOrDefault().ResourceDisplayName;
                }

                var azureStackQuotaTrendModelList = new List<AzureStackQuotaTrendModel>();

                foreach (var quotaRecord in records)
                {
                    var maxQuota = quotaRecord.MaxQuota;

                    // A zero maximum is skipped before the percentage is computed, leaving a gap
                    // in that resource's series.
                    if (maxQuota == decimal.Zero)
                    {
                        continue;
                    }

                    var consumedQuota = quotaRecord.ConsumedQuota;
                    var percentage = consumedQuota.GetQuotaConsumptionPercentage(maxQuota);

                    var trendObj = new AzureStackQuotaTrendModel()
                    {
                        DateTime = quotaRecord.StartTime,
                        MaxQuota = maxQuota,
                        ConsumedQuota = consumedQuota,
                        ConsumptionPercentage = percentage
                    };

                    azureStackQuotaTrendModelList.Add(trendObj);
                }
                quotaTrendOut.AzureStackQuotaTrendData = azureStackQuotaTrendModelList;
                azsQuotaTrendOutList.Add(quotaTrendOut);
            }
        }

        /// <summary>
        /// Returns a deferred query: the filter, ordering and Take all run in SQL when it is
        /// enumerated. It is virtual so it can be overridden.
        /// </summary>
        public virtual IQueryable<IAzureStackQuotaHourlyRecord> GetAzureStackQuotaHourlyRecords(Expression<Func<IAzureStackQuotaHourlyRecord, bool>> filter,
            Func<IQueryable<IAzureStackQuotaHourlyRecord>, IOrderedQueryable<IAzureStackQuotaHourlyRecord>> orderBy = null, int? take = null)
        {
            return TakeOrdered(db.AzureStackQuotaHourlyRecords.Where(filter), orderBy, take);
        }

        /// <summary>
        /// Daily counterpart of the hourly query; the trend report calls it with a StartTime
        /// ordering and no limit.
        /// </summary>
        public virtual IQueryable<IAzureStackQuotaDailyRecord> GetAzureStackQuotaDailyRecords(Expression<Func<IAzureStackQuotaDailyRecord, bool>> filter,
            Func<IQueryable<IAzureStackQuotaDailyRecord>, IOrderedQueryable<IAzureStackQuotaDailyRecord>> orderBy = null, int? take = null)
        {
            return TakeOrdered(db.AzureStackQuotaDailyRecords.Where(filter), orderBy, take);
        }

        /// <summary>
        /// Ordering is applied before Take, so a take of 10 with an ordering returns the first 10
        /// in that order. A null take returns every row.
        /// </summary>
        private static IQueryable<T> TakeOrdered<T>(IQueryable<T> query, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null, int? take = null)
        {
            if (orderBy != null)
            {
                query = orderBy(query);
            }

            if (!take.HasValue)
            {
                return query;
            }

            return query.Take(take.Value);
        }

        /// <summary>
        /// Picks the trend or monthly-summary column setting from the CsvCustomSettings group. Its
        /// comma-separated value is split with SplitX and each piece is trimmed, giving the CSV
        /// column order.
        /// </summary>
        public List<string> GetCsvColumnOrderForAzSQuota(bool isTrendData)
        {
            var csvColumnSetting = (isTrendData) ? "CsvColumnOrderForAzSTrend" : "CsvColumnOrderForAzSMonthlySummary";

            var columnsInOrder = db.GetAppSetting("CsvCustomSettings", csvColumnSetting).Value;
            
            return columnsInOrder.SplitX(new[] { ',' }).Select(s => s.Trim()).ToList();
        }
    }
}

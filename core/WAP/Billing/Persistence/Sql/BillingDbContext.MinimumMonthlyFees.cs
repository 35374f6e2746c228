namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using SelbeLix.Csp.Persistence.Sql;
    using SelbeLix.Infra.Operations.Persistence.Sql;
    using SelbeLix.Payment.Persistence.Sql;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Agent;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data;
    using SelbeLix.WAP.Billing.Persistence.Sql.Logic;

    /// <summary>
    /// Billing database persistence context
    /// </summary>
    public partial class BillingDbContext
    {
        #region Methods

        #region SubscriptionMinimumMonthlyFee

        /// <summary>
        /// Adds minimum monthly fee for subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        public void AddMinimumMonthlyFeeForSubscription(string subscriptionId)
        {
            var timeNow = DateTime.UtcNow;
            var subscriptionData = GetSubscriptionWithPricingProfile(subscriptionId);
            var pricingProfileData = subscriptionData.PricingProfile;

            // The month window starts on day 1 at midnight and ends on the last day at midnight.
            // EndTime is compared by equality elsewhere, so other code must build it the same way
            // to find this row.
            var beginningOfTheMonth = new DateTime(timeNow.Year, timeNow.Month, 1);
            var lastDayOfTheMonth = new DateTime(beginningOfTheMonth.Year, beginningOfTheMonth.Month, DateTime.DaysInMonth(beginningOfTheMonth.Year, beginningOfTheMonth.Month));

            // To avoid duplicated entry check if an entity exists in the log
            var subscriptionMonthlyFeeDataExists = GetMinimumMonthlyFeeForSubscription(i => i.SubscriptionId == subscriptionId && i.EndTime == lastDayOfTheMonth);

            // An existing unprocessed row for this month is re-priced, and the method returns even when the
            // profile no longer applies a minimum fee, so an existing row is never removed here.
            if (subscriptionMonthlyFeeDataExists != null)
            {
                // If an entity already exists just update pricing profile
                // This is a plain update, we don't need to call route to update StateManager as this is just minimum monthly fee associated with this  particular subscription.
                if (!subscriptionMonthlyFeeDataExists.IsProcessed)
                {
                    UpdateMinimumMonthlyFeeForSubscription(subscriptionId, pricingProfileData.Id);
                }
                return;
            }

            // This check comes after the duplicate check, so a non-applicable profile only stops a
            // new row from being created.
            if (pricingProfileData.IsMinimumMonthlyFeeApplicable == false)
            {
                return;
            }

            // If no entity exists then add entity to the minimum monthly fee log
            var monthlyFeeParameters = new MonthlyFeeParams(subscriptionData, decimal.Zero, timeNow.GetDaysInMonth(), timeNow);
            var billableMMF = MonthlyFeeProrateCalculator.GetProratedValue(pricingProfileData.MonthlyFee, monthlyFeeParameters, ShouldProrate);

            SubscriptionMinimumMonthlyFeeData.Add(new SubscriptionMinimumMonthlyFeeData
            {
                AdminId = subscriptionData.AdminId,
                PricingProfileId = pricingProfileData.Id,
                SubscriptionId = subscriptionId,
                SubscriptionUpdatedTime = subscriptionData.UpdatedTime,
                CreatedTime = timeNow,
                MinimumMonthlyFee = pricingProfileData.MonthlyFee,
                IsProcessed = false,
                IsSubscriptionDeleted = subscriptionData.IsDeleted,
                StartTime = beginningOfTheMonth,
                EndTime = lastDayOfTheMonth,
                BillableMinimumMonthlyFee = billableMMF
            });
        }

        /// <summary>
        /// Adds or updates the minimum monthly fee for subscriptions.
        /// </summary>
        /// <param name="pricingProfileData">The pricing profile data.</param>
        public void AddOrUpdateMinimumMonthlyFeeForSubscriptions(IPricingProfileData pricingProfileData)
        {
            var timeNow = DateTime.UtcNow;
            var subscriptions = GetActiveSubscriptionsAssociatedWithPricingProfile(pricingProfileData.Id);
            // Only unprocessed rows are loaded, so months already invoiced keep the fee they were
            // billed with.
            var monthlyFeeDataForPricingProfile = SubscriptionMinimumMonthlyFeeData.Where(p => p.PricingProfileId == pricingProfileData.Id && !p.IsProcessed).ToList();

            foreach (var sub in subscriptions)
            {
                // The filter runs over the list loaded above, so the rows it yields are the same
                // tracked entities that UpdateMinimumMonthlyFee changes.
                var subscriptionMFData = monthlyFeeDataForPricingProfile.Where(i => i.SubscriptionId == sub.SubscriptionId);
                if (!subscriptionMFData.IsNullOrEmpty())
                {
                    // Update monthly fee if this subscription is already in minimum monthly fee log
                    foreach (var minimumMonthlyFeeLog in subscriptionMFData)
                    {
                        UpdateMinimumMonthlyFee(minimumMonthlyFeeLog, pricingProfileData, timeNow);
                    }
                }

                // A new row is added only when the subscription has no unprocessed row and the
                // profile applies a minimum fee.
                if (subscriptionMFData.IsNullOrEmpty() && pricingProfileData.IsMinimumMonthlyFeeApplicable)
                {
                    AddMinimumMonthlyFeeForSubscription(sub.SubscriptionId);
                }
            }
        }

        /// <summary>
        /// Migrate Fixed Payment Plan subscriptions
        /// </summary>
        public void MigrateFPPSubscriptions()
        {
            var fppSubscriptions = GetFixedPaymentPlanSubscriptions();
            // When there are no fixed-payment-plan subscriptions, nothing is written.
            if (fppSubscriptions.IsNullOrEmpty())
            {
                return;
            }

            foreach (var fppSubscription in fppSubscriptions)
            {
                AddFPPSubscriptionsToMMFLogTable(fppSubscription);
            }
        }

        /// <summary>
        /// Add FPP Subscription to minimum monthly log
        /// </summary>
        /// <param name="fppSubscription"></param>
        private void AddFPPSubscriptionsToMMFLogTable(SubscriptionData fppSubscription)
        {
            var now = DateTime.UtcNow;
            var startTime = fppSubscription.CreatedTime.GetDateTimeAtThisMonth(); // Get the created date of subscription and use it as the Month start Time;
            var endTime = now.GetDateTimeAtThisMonth();
            var subscriptionId = fppSubscription.SubscriptionId;
            var deletedTime = fppSubscription.DeletedTime;
            var pricingProfileData = fppSubscription.PricingProfile;

            // For deleted subscriptions get deleted time instead of current time
            if (fppSubscription.IsDeleted)
            {
                // For a deleted subscription, rows stop at the month of deletion rather than the
                // current month.
                endTime = deletedTime.GetDateTimeAtThisMonth();
            }

            // Entry into the minimum monthly fee log should be made for every month from the month the subscription was created
            // until the current month, and if deleted from deleted month
            for (var startOfBillingCycle = startTime; startOfBillingCycle <= endTime; startOfBillingCycle = startOfBillingCycle.AddMonths(1))
            {
                var monthlyFeeParameters = new MonthlyFeeParams(fppSubscription, decimal.Zero, startOfBillingCycle.GetDaysInMonth(), startOfBillingCycle);
                var billableMMF = MonthlyFeeProrateCalculator.GetProratedValue(pricingProfileData.MonthlyFee, monthlyFeeParameters, ShouldProrate);

                var firstDayOfTheMonth = new DateTime(startOfBillingCycle.Year, startOfBillingCycle.Month, 1);
                var lastDayOfTheMonth = new DateTime(firstDayOfTheMonth.Year, firstDayOfTheMonth.Month, DateTime.DaysInMonth(firstDayOfTheMonth.Year, firstDayOfTheMonth.Month));

                // A month that already has an invoice is stored as processed, so the
                // unprocessed-row queries never pick it up again for billing.
                bool invoiceGeneratedForSubscription = IsInvoiceGeneratedForSubscription(subscriptionId, firstDayOfTheMonth, lastDayOfTheMonth);

                SubscriptionMinimumMonthlyFeeData.Add(new SubscriptionMinimumMonthlyFeeData
                {
                    AdminId = fppSubscription.AdminId,
                    PricingProfileId = pricingProfileData.Id,
                    SubscriptionId = subscriptionId,
                    SubscriptionUpdatedTime = fppSubscription.UpdatedTime,
                    CreatedTime = fppSubscription.CreatedTime,
                    MinimumMonthlyFee = pricingProfileData.MonthlyFee,
                    IsProcessed = invoiceGeneratedForSubscription,
                    IsSubscriptionDeleted = startOfBillingCycle.IsOfSameMonth(deletedTime),
                    SubscriptionDeletedTime = fppSubscription.DeletedTime,
                    StartTime = firstDayOfTheMonth,
                    EndTime = lastDayOfTheMonth,
                    BillableMinimumMonthlyFee = billableMMF
                });

                // update pricing profile monthlyFee applicability
                pricingProfileData.IsMinimumMonthlyFeeApplicable = true;
            }
        }

        /// <summary>
        /// Marks the subscription as deleted in log table.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="deletedTime">The subscription deleted time.</param>
        public void MarkSubscriptionDeletedInMinimumMonthlyFee(string subscriptionId, DateTime deletedTime)
        {
            var subscription = GetSubscriptionById(subscriptionId);

            // Only the unprocessed row for the month of deletion is marked deleted and re-prorated; any other
            // unprocessed rows for the subscription keep their values.
            var deletedMonthEnd = new DateTime(deletedTime.Year, deletedTime.Month, DateTime.DaysInMonth(deletedTime.Year, deletedTime.Month));
            var minimumMonthlyFee = SubscriptionMinimumMonthlyFeeData.FirstOrDefault(i => i.SubscriptionId == subscriptionId && i.EndTime == deletedMonthEnd && !i.IsProcessed);
            if (minimumMonthlyFee == null)
            {
                return;
            }

            // Proration here is based on the deletion date and the length of its month, not on the
            // current time.
            var monthlyFeeParameters = new MonthlyFeeParams(subscription, decimal.Zero, deletedTime.GetDaysInMonth(), deletedTime);
            var billableMMF = MonthlyFeeProrateCalculator.GetProratedValue(minimumMonthlyFee.MinimumMonthlyFee, monthlyFeeParameters, ShouldProrate);

            var updatedTime = deletedTime;
            minimumMonthlyFee.IsSubscriptionDeleted = true;
            minimumMonthlyFee.SubscriptionDeletedTime = deletedTime;
            minimumMonthlyFee.UpdatedTime = updatedTime;
            minimumMonthlyFee.SubscriptionUpdatedTime = updatedTime;
            minimumMonthlyFee.BillableMinimumMonthlyFee = billableMMF;
        }

        /// <summary>
        /// Updates the minimum monthly fee.
        /// </summary>
        /// <param name="data">The minimum monthly fee data.</param>
        /// <param name="pricingProfileData">The pricing profile data.</param>
        /// <param name="updatedTime">The updated time.</param>
        public void UpdateMinimumMonthlyFee(SubscriptionMinimumMonthlyFeeData data, IPricingProfileData pricingProfileData, DateTime updatedTime)
        {
            if (data == null)
            {
                throw new ArgumentNullException("SubscriptionMinimumMonthlyFeeData");
            }

            // The fee, the profile id and both update times are overwritten before the billable
            // value is recomputed from the new monthly fee.
            data.MinimumMonthlyFee = pricingProfileData.MonthlyFee;
            data.PricingProfileId = pricingProfileData.Id;
            data.UpdatedTime = updatedTime;
            data.SubscriptionUpdatedTime = updatedTime;

            // Update Billable MMF
            var monthlyFeeParameters = new MonthlyFeeParams(data, data.StartTime.GetDaysInMonth(), data.StartTime);
            var billableMMF = MonthlyFeeProrateCalculator.GetProratedValue(pricingProfileData.MonthlyFee, monthlyFeeParameters, ShouldProrate);

            data.BillableMinimumMonthlyFee = billableMMF;
        }

        /// <summary>
        /// Updates the minimum monthly fee for subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="pricingProfileId">The pricing profile id.</param>
        public void UpdateMinimumMonthlyFeeForSubscription(string subscriptionId, int pricingProfileId)
        {
            var timeNow = DateTime.UtcNow;
            var pricingProfileData = GetPricingProfileById(pricingProfileId);

            // The pricing profile is read before this check, so the profile lookup runs even when
            // the id is null.
            if (subscriptionId == null)
            {
                throw new ArgumentNullException("No subscription to update in minimum monthly fee log table");
            }

            // The query is deferred, so each IsNullOrEmpty and the foreach each run it against the
            // store. Changes are not saved here, so all of them see the same rows.
            var minimumMonthlyFeeDataList = SubscriptionMinimumMonthlyFeeData.Where(i => i.SubscriptionId == subscriptionId && !i.IsProcessed);

            if (!minimumMonthlyFeeDataList.IsNullOrEmpty())
            {
                foreach (var minimumMonthlyFee in minimumMonthlyFeeDataList)
                {
                    // Not updating the MinimumMonthlyFeeData in StateManager as this a plain update!
                    UpdateMinimumMonthlyFee(minimumMonthlyFee, pricingProfileData, timeNow);
                }
            }

            // A new row is created only when nothing is left to update and the profile applies a
            // minimum fee.
            if (minimumMonthlyFeeDataList.IsNullOrEmpty() && pricingProfileData.IsMinimumMonthlyFeeApplicable)
            {
                AddMinimumMonthlyFeeForSubscription(subscriptionId);
            }
        }

        /// <summary>
        /// Gets the minimum monthly fee for a subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <returns>Returns minimum monthly fee for subscription</returns>
        public decimal GetMinimumMonthlyFeeForSubscription(string subscriptionId, DateTime BillingCycle)
        {
            // The lookup matches on EndTime equality, so the given date is first turned into the
            // last day of its month.
            var billingCycleEndTime = BillingCycle.GetDateTimeForLastDayInThisMonth();

            // When no row exists for the month, zero is returned instead of null.
            var feeData = SubscriptionMinimumMonthlyFeeData.FirstOrDefault(i => i.SubscriptionId == subscriptionId && i.EndTime == billingCycleEndTime);
            if (feeData == null)
            {
                return decimal.Zero;
            }

            return feeData.BillableMinimumMonthlyFee;
        }

        public ISubscriptionMinimumMonthlyFeeData GetMinimumMonthlyFeeForSubscription(Expression<Func<ISubscriptionMinimumMonthlyFeeData, bool>> filter)
        {
            return SubscriptionMinimumMonthlyFeeData.FirstOrDefault(filter);
        }

        public ISubscriptionMinimumMonthlyFeeData GetLastProcessedMinimumMonthlyFeeForSubscription()
        {
            // Rows are ordered by Id, so this returns the most recently inserted row whether or
            // not it is processed.
            return SubscriptionMinimumMonthlyFeeData.OrderByDescending(i => i.Id).FirstOrDefault();
        }

        /// <summary>
        /// Gets the minimum monthly fee item list.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="month">The month.</param>
        /// <returns>Returns Minimum Monthly fee resource daily summary</returns>
        public BillingResourceDailySummary GetMinimumMonthlyFeeItemList(string subscriptionId, DateTime month)
        {
            var cost = GetMinimumMonthlyFeeForSubscription(subscriptionId, month);
            BillingResourceDailySummary billingResourceDailySummary = null;

            // A zero fee, whether from no row or a zero billable amount, yields null rather than a
            // summary line.
            if (cost == decimal.Zero)
            {
                return billingResourceDailySummary;
            }

            var monthlyFeeStartTime = month.GetDateTimeAtThisMonth();
            var monthlyFeeEndTime = month.GetDateTimeForLastDayInThisMonth();

            var subscriptionData = GetSubscriptionWithPricingProfile(subscriptionId);

            var planName = subscriptionData.PlanName;
            var pricingProfileData = subscriptionData.PricingProfile;
            // The plan name is added only when present; otherwise the properties text is empty.
            var planNameStatement = planName.IsNullOrEmpty() ? "" : "Plan: " + planName + ".";

            billingResourceDailySummary = new BillingResourceDailySummary
            {
                Cost = cost,
                BillableCost = cost,
                PropertiesJson = planNameStatement,
                ServiceType = "MinimumMonthlyFee",
                MeteredResourceDisplayName = "Minimum Monthly Fee",
                SubscriptionId = subscriptionId,
                StartTime = monthlyFeeStartTime,
                EndTime = monthlyFeeEndTime,
                CurrencySymbol = pricingProfileData.CurrencySymbol,
                ISOCurrencySymbol = pricingProfileData.ISOCurrencySymbol,
                Units = 1,
                PlanName = planName,
                SubscriptionName = subscriptionData.SubscriptionName,
                AdminId = subscriptionData.AdminId
            };

            return billingResourceDailySummary;
        }

        /// <summary>
        /// Gets the minimum monthly fee data for subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="month">The month.</param>
        /// <returns>Returns minimum monthly fee data</returns>
        public IEnumerable<ISubscriptionMinimumMonthlyFeeData> GetUnProcessedMinimumMonthlyFeeDataForSubscription(string subscriptionId, DateTime month)
        {
            // The filter takes every unprocessed month up to and including the given month, not
            // just that month.
            var lastMonthToProcess = month.GetDateTimeForLastDayInThisMonth();

            return GetUnProcessedMinimumMonthlyFeeDataForSubscription(i => i.SubscriptionId == subscriptionId &&
                                                                           i.EndTime <= lastMonthToProcess &&
                                                                           !i.IsProcessed).ToList();
        }

        public IEnumerable<ISubscriptionMinimumMonthlyFeeData> GetUnProcessedMinimumMonthlyFeeDataForSubscription(Expression<Func<ISubscriptionMinimumMonthlyFeeData, bool>> filter)
        {
            return SubscriptionMinimumMonthlyFeeData.Where(filter).ToList();
        }

        /// <summary>
        /// Gets the user minimum monthly fee.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="end">The end.</param>
        /// <returns>Returns cost per currency</returns>
        public CostPerCurrency GetUserMinimumMonthlyFee(string subscriptionId, DateTime end)
        {
            //adjust the time so end is 12.00 AM.
            end = end.GetDateTimeAtMidNight();

            // End is taken to midnight first because StartTime and EndTime hold dates at midnight.
            // For example, 31 Jan 15:00 becomes 31 Jan 00:00 and matches a row ending 31 Jan
            // 00:00; at 15:00 it would fall after EndTime and find no row.
            var subscriptionData = SubscriptionMinimumMonthlyFeeData.FirstOrDefault(i => i.SubscriptionId == subscriptionId && i.StartTime <= end && i.EndTime >= end);
            var subscription = GetSubscriptionWithPricingProfile(subscriptionId);

            var oneTimeFee = GetOneTimeFeeForSubscription(subscription, subscription.PricingProfile, end);
            // A missing log row counts as zero, and the one-time fee is added on top. For example,
            // a billable fee of 25 plus a one-time fee of 10 gives 35.
            var result = (subscriptionData != null ? subscriptionData.BillableMinimumMonthlyFee : decimal.Zero) + oneTimeFee;

            var cost = new CostPerCurrency();
            // When the total is zero, an empty CostPerCurrency is returned with no currency entry.
            if (result == decimal.Zero)
            {
                return cost;
            }

            cost.Add(subscription.PricingProfile.CurrencySymbol, result);
            return cost;
        }

        public void UpdateMonthlyFeeForSubscriptionsInCurrentBillingCycle(bool shouldProrate)
        {
            var timeNow = DateTime.UtcNow;
            // The prorate setting is stored before the loop so that it is in place for every
            // record updated below.
            _shouldProrate = shouldProrate.ToString();

            var mmfLogData = SubscriptionMinimumMonthlyFeeData.Where(i => !i.IsProcessed);

            foreach (var record in mmfLogData)
            {
                // Each record is re-priced with its own stored profile, so rows on different
                // profiles stay independent.
                var pricingProfile = GetPricingProfileById(record.PricingProfileId);
                UpdateMinimumMonthlyFee(record, pricingProfile, timeNow);
            }
        }

        #endregion

        #region Countries
        public virtual DbSet<CountryData> Countries { get; set; }

        public List<ICountryData> GetCountries()
        {
            // Rows are loaded first and then cast in memory to the interface type.
            return Countries.ToList().Select(x => (ICountryData)x).ToList();
        }

        public ICountryData AddCountry(ICountryData countryData)
        {
            return Countries.Add(new CountryData(countryData));
        }

        public ICountryData GetCountryById(long id)
        {
            return Countries.FirstOrDefault(x => x.Id == id);
        }

        public ICountryData UpdateCountry(ICountryData countryData)
        {
            // Single throws when no country has this Id.
            var data = Countries.Single(x => x.Id == countryData.Id);
            DataMapper.Map(countryData, data);
            return data;
        }

        public void DeleteCountry(long id)
        {
            var data = Countries.SingleOrDefault(x => x.Id == id);
            if (data != null)
            {
                Countries.Remove(data);
            }
        }
        #endregion

        #region Tenant

        public List<ITenantBasicProfile> GetTenantBasicProfiles()
        {
            return TenantProfiles.ToList().Select(x => (ITenantBasicProfile)x).ToList();
        }

        public IEnumerable<ITenantBasicProfile> GetTenantBasicProfiles(Expression<Func<ITenantBasicProfile, bool>> filter)
        {
            return TenantProfiles.Where(filter).ToList();
        }

        public ITenantBasicProfile GetTenantProfileById(long id)
        {            
            // Both country navigations are loaded eagerly, so callers can read them after the
            // query without further loads.
            return TenantProfiles.Include("BillingCountry").Include("ShippingCountry")
                    .FirstOrDefault(x => x.Id == id);
        }

        public ITenantBasicProfile GetTenantProfileByUserId(string userId)
        {
            return TenantProfiles.Include("BillingCountry").Include("ShippingCountry")
                    .FirstOrDefault(x => x.UserId == userId);
        }

        public string GetTenantProfileUserIdById(long id)
        {
            // Single throws when no profile has this id.
            return TenantProfiles.Single(x => x.Id == id).UserId;
        }

        #endregion
        #endregion
    }
}

/*
 * Extends the billing database context with queries and changes for subscription add-ons,
 * exclusive subscription credits, one-time fees and deployments. Every method works through the
 * context's DbSets, so adds, removals and property changes made here are only tracked and reach
 * the database once the caller saves the context. Add-on deletions and
 * UpdateDeletedSubscriptionsInExclusiveCredits are soft (flags and timestamps), while the two
 * DeleteExclusiveSubscriptionCredits methods remove rows outright. One-time fees take two steps:
 * the UpdateOneTimeFee methods mark subscriptions and set an expiry on the current month's last
 * day, and GetOneTimeFeeItems later bills the pricing profile's fee only when asked about that
 * same month.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using SelbeLix.Infra.Operations.Persistence.Sql;
    using SelbeLix.Operations;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.Contracts.Repository;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data;
    using SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;

    public partial class BillingDbContext
    {
        /// <summary>
        /// Gets the add on list.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>list of add on whose condition is true</returns>
        public virtual IEnumerable<ISubscriptionAddOnData> GetAddOnList(Expression<Func<ISubscriptionAddOnData, bool>> filter)
        {
            // The filter is an expression tree, so it is applied by the query provider before
            // ToList loads the matching rows.
            return SubscriptionAddOns.Where(filter).ToList();
        }

        /// <summary>
        /// Determines whether [is any add on list] [the specified filter].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>true/false</returns>
        public bool IsAnyAddOnList(Expression<Func<ISubscriptionAddOnData, bool>> filter)
        {
            // Runs an existence check against the set without loading any add-on rows.
            return SubscriptionAddOns.Any(filter);
        }

        /// <summary>
        /// Gets all subscription add on fixed fee summary for a subscription and a month.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="month">The month.</param>
        /// <returns>List of all the addon summaries</returns>
        public virtual List<BillingAddOnResourceSummary> GetSubscriptionAddOnFixedFeeForSubscription(string subscriptionId, DateTime month)
        {
            // Delegates to the summary generator with isSimulationSource set to false and no
            // context passed, so the generator works out the fixed-fee summaries for the given
            // subscription and month itself.
            return SubscriptionAddOnUserCostSummaryGenerator.GetSubscriptionAddOnFixedFee(subscriptionId: subscriptionId, month: month,
                isSimulationSource: false, dbContext: null);
        }

        public void DeleteAddOnRefsOfSubscription(string subscriptionId)
        {
            // Soft delete: every add-on row of the subscription is flagged, including rows already
            // deleted, whose DeletedTime is moved to now. That moved DeletedTime decides which
            // month GetAddOnSummaryForMonth reports them in.
            var addOns = this.SubscriptionAddOns.Where(i => i.SubscriptionId == subscriptionId).ToList();
            foreach (var addOn in addOns)
            {
                addOn.DeletedTime = DateTime.UtcNow;
                addOn.IsDeleted = true;
            }
        }

        public void DeleteAddOnByInstanceId(string subscriptionId, string addOnInstanceId)
        {
            // Only the first row matching both subscription and instance id is flagged; when none
            // matches, nothing changes.
            var addOn = this.SubscriptionAddOns.FirstOrDefault(i => i.SubscriptionId == subscriptionId
                && i.AddOnInstanceId == addOnInstanceId);
            if (addOn != null)
            {
                addOn.DeletedTime = DateTime.UtcNow;
                addOn.IsDeleted = true;
            }
        }

        public bool IsAddOnInstancePresent(string subscriptionId, string addOnId, string addOnInstanceId)
        {
            // No IsDeleted condition, so a soft-deleted add-on with these ids still counts as
            // present.
            return this.SubscriptionAddOns.Any(i => i.SubscriptionId == subscriptionId && i.AddOnId == addOnId
                    && i.AddOnInstanceId == addOnInstanceId);
        }

        public int GetAddOnsForSubscription(string subscriptionId, string addOnId)
        {
            // ToList pulls the matching request rows into memory before Distinct, so the count is
            // of distinct instance ids. Example: succeeded, undeleted rows with instance ids A, A
            // and B give 2.
            return this.AddOnRequestStatus.Where(i => i.SubscriptionId == subscriptionId && i.AddOnId == addOnId
                    && i.RequestStatus == AddOnStatusEnum.RequestSucceeded && !i.IsDeleted).ToList().Select(i => i.AddOnInstanceId).Distinct().Count();
        }

        public List<AddOnSummaryOut> GetAddOnSummaryForMonth(BillingCyclePeriodInput billingCycle)
        {
            var yearstart = billingCycle.Year;
            var monthstart = billingCycle.Month;
            // Live add-ons created in the cycle's month and year. Month and year are compared
            // separately, so no day range is involved.
            var added = this.SubscriptionAddOns.Where(s => s.IsDeleted == false
                                            && s.CreatedTime.Month == monthstart && s.CreatedTime.Year == yearstart).ToList();
            // Deleted add-ons whose deletion falls in the cycle's month. An add-on created and
            // deleted in the same month appears only through this list. One created in this month
            // but deleted in a later month appears in neither list when this month is queried.
            var addedInBillingCycle = this.SubscriptionAddOns.Where(s => s.IsDeleted == true
                                            && s.DeletedTime.Month == monthstart && s.DeletedTime.Year == yearstart).ToList();

            // The two lists cannot share a row, because one requires IsDeleted false and the other
            // IsDeleted true.
            var joinedResult = added.Union(addedInBillingCycle).ToList();
            // Loads every subscription into a lookup from id to name. ToDictionary requires each
            // SubscriptionId to be unique.
            var subs = this.Subscriptions.ToDictionary(x => x.SubscriptionId, x => x.SubscriptionName);

            var resultToReturn = new List<AddOnSummaryOut>();
            foreach (var addOn in joinedResult)
            {
                AddOnSummaryOut addOnSummary = new AddOnSummaryOut();
                DataMapper.Map<SubscriptionAddOnData, AddOnSummaryOut>(addOn, addOnSummary);
                // Add-ons whose subscription is not in the lookup get an empty name instead of
                // failing.
                addOnSummary.SubscriptionName = subs.ContainsKey(addOn.SubscriptionId) ? subs[addOn.SubscriptionId] : string.Empty;
                resultToReturn.Add(addOnSummary);
            }
            return resultToReturn;
        }

        public DbSet<SelbeLix.Infra.Operations.Persistence.Sql.DeploymentData> Deployments { get; set; }

        /// <summary>
        /// Gets or sets the operations.
        /// </summary>
        /// <value>
        /// The operations.
        /// </value>
        public DbSet<SelbeLix.Infra.Operations.Persistence.Sql.OperationData> Operations { get; set; }

        /// <summary>
        /// Adds the deployment.
        /// </summary>
        /// <param name="data">The data.</param>
        public SelbeLix.Infra.Operations.Persistence.Sql.DeploymentData AddDeployment(SelbeLix.Infra.Operations.Persistence.Sql.DeploymentData data)
        {
            // DbSet.Add returns the same entity it was given, now tracked as added.
            return this.Deployments.Add(data);
        }
        public virtual DbSet<ExclusiveSubscriptionCreditsData> ExclusiveSubscriptionCredits { get; set; }
        
        /// <summary>
        /// Adds the exclusive subscription credits.
        /// </summary>
        /// <param name="creditsIn">The credits in.</param>
        public void AddExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            // Plan-level credits depend only on whether any promotion row exists for the
            // subscription. When one exists, PlanCreditsAmount copies the requested Credits;
            // otherwise it is zero.
            var promo = this.SubscriptionPromotions.FirstOrDefault(i => i.SubscriptionId == creditsIn.SubscriptionId);
            bool hasPlanLevelCredits = promo != null;
            decimal planCreditsAmount = promo != null ? creditsIn.Credits : decimal.Zero;
            DateTime createdAt = DateTime.UtcNow;
            DateTime? expiryDate = null;

            // Only MonthlyFixedFee and Custom credits expire, at the moment
            // GetDateTimeForLastDayInThisMonth gives for the creation month. All other promotion
            // types keep a null expiry.
            if (creditsIn.PromotionType == PromotionTypeEnum.MonthlyFixedFee
                || creditsIn.PromotionType == PromotionTypeEnum.Custom)
            {
                expiryDate = createdAt.GetDateTimeForLastDayInThisMonth();
            }

            this.ExclusiveSubscriptionCredits.Add(new ExclusiveSubscriptionCreditsData()
            {
                SubscriptionId = creditsIn.SubscriptionId,
                PromotionType = creditsIn.PromotionType,
                Credits = creditsIn.Credits,
                HasPlanLevelCredits = hasPlanLevelCredits,
                PlanCreditsAmount = planCreditsAmount,
                CreatedTime = createdAt,
                ExpiryDate = expiryDate
            });
        }

        /// <summary>
        /// Updates the exclusive credits.
        /// </summary>
        /// <param name="toUpdate">To update.</param>
        /// <param name="creditsIn">The credits in.</param>
        private void UpdateExclusiveCredits(ExclusiveSubscriptionCreditsData toUpdate, ExclusiveSubscriptionCreditsIn creditsIn)
        {
            // Uses the same plan-credit and expiry rules as AddExclusiveSubscriptionCredits, so an
            // updated row matches a freshly added one. CreatedTime is left untouched.
            var promo = this.SubscriptionPromotions.FirstOrDefault(i => i.SubscriptionId == creditsIn.SubscriptionId);
            bool hasPlanLevelCredits = promo != null;
            decimal planCreditsAmount = promo != null ? creditsIn.Credits : decimal.Zero;
            DateTime? expiryDate = null;

            if (creditsIn.PromotionType == PromotionTypeEnum.MonthlyFixedFee
                || creditsIn.PromotionType == PromotionTypeEnum.Custom)
            {
                // The expiry is recomputed from the current time, not from the row's CreatedTime.
                // An update in a later month therefore moves the expiry to that month's end.
                expiryDate = DateTime.UtcNow.GetDateTimeForLastDayInThisMonth();
            }

            toUpdate.SubscriptionId = creditsIn.SubscriptionId;
            toUpdate.PromotionType = creditsIn.PromotionType;
            toUpdate.Credits = creditsIn.Credits;
            toUpdate.HasPlanLevelCredits = hasPlanLevelCredits;
            toUpdate.PlanCreditsAmount = planCreditsAmount;
            toUpdate.ExpiryDate = expiryDate;
        }

        /// <summary>
        /// Deletes the type of the exclusive subscription credits by promo.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="promoType">Type of the promo.</param>
        public void DeleteExclusiveSubscriptionCredits(string subscriptionId, PromotionTypeEnum promoType)
        {
            // Hard delete of every row for this subscription and promotion type, unlike the soft
            // delete in UpdateDeletedSubscriptionsInExclusiveCredits.
            IQueryable<ExclusiveSubscriptionCreditsData> promoWrapper = this.ExclusiveSubscriptionCredits.
                        Where(i => i.SubscriptionId == subscriptionId && i.PromotionType == promoType);

            if (!promoWrapper.IsNullOrEmpty())
                this.ExclusiveSubscriptionCredits.RemoveRange(promoWrapper);
        }

        /// <summary>
        /// Deletes the exclusive subscription credits by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void DeleteExclusiveSubscriptionCreditsById(int id)
        {
            // The row is found by its id alone, without checking subscription or promotion type.
            var promoWrapper = this.ExclusiveSubscriptionCredits.
                                FirstOrDefault(i => i.Id == id);
            // If no row has this id, nothing is removed.
            if (promoWrapper != null)
                this.ExclusiveSubscriptionCredits.Remove(promoWrapper);
        }

        /// <summary>
        /// Updates the exclusive subscription credits.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="creditsIn">The credits in.</param>
        public void UpdateExclusiveSubscriptionCredits(int id, ExclusiveSubscriptionCreditsIn creditsIn)
        {
            // Works as an upsert keyed by id.
            ExclusiveSubscriptionCreditsData toUpdate = this.ExclusiveSubscriptionCredits.
                        FirstOrDefault(i => i.Id == id);

            if (toUpdate == null)
            {
                // When no row has this id, a new row is added instead. The id argument is not
                // copied to the new row.
                AddExclusiveSubscriptionCredits(creditsIn);
                return;
            }
           
            UpdateExclusiveCredits(toUpdate, creditsIn);
        }

        /// <summary>
        /// Updates the exclusive subscription credit amount.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="promoType">Type of the promo.</param>
        /// <param name="creditAmount">The credit amount.</param>
        public void UpdateExclusiveSubscriptionCreditAmount(int id, PromotionTypeEnum promoType, decimal creditAmount)
        {
            // Both id and promotion type must match; otherwise nothing changes.
            var promoWrapper = this.ExclusiveSubscriptionCredits.
                        FirstOrDefault(i => i.Id == id && i.PromotionType == promoType);
            if (promoWrapper != null)
            {
                // creditAmount may be negative to consume credits. The sum is stored only for
                // Custom and MonthlyFixedFee rows and is floored at zero: with 50 credits, -20
                // leaves 30 and -80 leaves 0. Rows of other types are found but left unchanged.
                var credits = promoWrapper.Credits + creditAmount;
                if (promoType == PromotionTypeEnum.Custom || promoType == PromotionTypeEnum.MonthlyFixedFee)
                    promoWrapper.Credits = credits < decimal.Zero ? decimal.Zero : credits;
            }
        }

        /// <summary>
        /// Updates the deleted subscriptions in exclusive credits.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        public void UpdateDeletedSubscriptionsInExclusiveCredits(string subscriptionId)
        {
            // Soft delete: rows stay in the table, flagged, and their expiry is set to the same
            // instant as UpdatedTime, so they stop being current right away.
            var promos = this.ExclusiveSubscriptionCredits.Where(i => i.SubscriptionId == subscriptionId);
            var now = DateTime.UtcNow;
            if (!promos.IsNullOrEmpty())
            {
                foreach (var promo in promos)
                {
                    promo.IsDeleted = true;
                    promo.UpdatedTime = now;
                    promo.ExpiryDate = now;
                }
            }
        }

        /// <summary>
        /// Gets the exclusive subscription credits.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        public IEnumerable<IExclusiveSubscriptionCreditsData> GetExclusiveSubscriptionCredits(string subscriptionId)
        {
            // Returns every row for the subscription, including soft-deleted and expired ones.
            // Callers must filter on IsDeleted and ExpiryDate themselves.
            return (from i in ExclusiveSubscriptionCredits
                    where
                        i.SubscriptionId == subscriptionId
                    select i).ToList();
        }

        /// <summary>
        /// Gets the subscription's one-time fee summary record if expiring this month; else null
        /// </summary>
        public BillingResourceDailySummary GetOneTimeFeeItems(string subscriptionId, DateTime month)
        {
            // The summary covers the whole requested month, from the start GetDateTimeAtThisMonth
            // gives to the last day GetDateTimeForLastDayInThisMonth gives.
            DateTime startTime = month.GetDateTimeAtThisMonth();
            DateTime endTime = month.GetDateTimeForLastDayInThisMonth();
            var subscriptionWithPricingProfile = GetSubscriptionWithPricingProfile(subscriptionId);
            string planName = subscriptionWithPricingProfile.PlanName;
            var pricingProfile = subscriptionWithPricingProfile.PricingProfile;

            // A zero fee means either no one-time fee is due this month or the profile's fee is
            // zero. Both cases return null, so callers must expect no item.
            decimal oneTimeFee = GetOneTimeFeeForSubscription(subscriptionWithPricingProfile, pricingProfile, month);
            BillingResourceDailySummary summaryItem = null;
            if (oneTimeFee == decimal.Zero)
            {
                return summaryItem;
            }
            // Holds plain text such as "Plan: Gold." for a plan named Gold, or an empty string
            // when there is no plan name.
            string propertiesJson = planName.IsNullOrEmpty() ? "" : "Plan: " + planName + ".";

            // A single unit whose Cost and BillableCost both equal the fee. Currency comes from
            // the pricing profile, and naming and admin fields come from the subscription.
            summaryItem = new BillingResourceDailySummary()
            {
                Cost = oneTimeFee,
                BillableCost = oneTimeFee,
                PropertiesJson = propertiesJson,
                ServiceType = "OneTimeFee",
                MeteredResourceDisplayName = "One-Time Fee",
                SubscriptionId = subscriptionId,
                StartTime = startTime,
                EndTime = endTime,
                CurrencySymbol = pricingProfile.CurrencySymbol,
                ISOCurrencySymbol = pricingProfile.ISOCurrencySymbol,
                Units = 1,
                PlanName = planName,
                SubscriptionName = subscriptionWithPricingProfile.SubscriptionName,
                AdminId = subscriptionWithPricingProfile.AdminId
            };
            return summaryItem;
        }

        private decimal GetOneTimeFeeForSubscription(SubscriptionData subscription, PricingProfileData pricingProfile, DateTime month)
        {
            // The fee is due only while the flag is set and the requested month is the expiry
            // month. Example: a subscription marked in March gets an expiry at the end of March,
            // so billing March returns the profile's fee and billing April returns zero.
            if (subscription.ShouldApplyOneTimeFee
                && subscription.OneTimeFeeExpiryDate.IsOfSameMonth(month))
            {
                return pricingProfile.OneTimeFee;
            }
            else
            {
                return decimal.Zero;
            }
        }

        public void UpdateOneTimeFeeForSubscriptions(IPricingProfileData pricingProfileData)
        {
            // Targets every subscription on the changed pricing profile, deleted ones included,
            // before filtering.
            List<SubscriptionData> subscriptions = (from s in Subscriptions
                                                    where s.PricingProfileId == pricingProfileData.Id
                                                    select s).ToList();

            List<string> subscriptionIds = GetFilteredSubscriptionIds(subscriptions);

            // Zero counts here (>= zero), so a zero-fee profile still marks its subscriptions.
            // UpdateOneTimeFeeForSubscription requires a fee above zero. Either way, a zero fee
            // makes GetOneTimeFeeItems return null.
            if (!subscriptionIds.IsNullOrEmpty() && pricingProfileData.OneTimeFee >= decimal.Zero)
            {
                foreach (string subId in subscriptionIds)
                {
                    // The subscription is looked up again by id. The flag and an expiry at the end
                    // of the current month make the fee billable for this month only.
                    SubscriptionData sub = Subscriptions.FirstOrDefault(s => s.SubscriptionId == subId);
                    sub.ShouldApplyOneTimeFee = true;
                    sub.OneTimeFeeExpiryDate = DateTime.UtcNow.GetDateTimeForLastDayInThisMonth();
                }
            }
        }

        private List<string> GetFilteredSubscriptionIds(List<SubscriptionData> subscriptions)
        {
            List<string> subscriptionIds = new List<string>();
            // Subscriptions deleted since the start of the current month still get the fee,
            // because they can still be billed for this month.
            DateTime timeAtStartOfThisMonth = DateTime.UtcNow.GetDateTimeAtThisMonth();
            foreach (var subscription in subscriptions)
            {
                //if not deleted, result
                if (!subscription.IsDeleted)
                {
                    subscriptionIds.Add(subscription.SubscriptionId);
                }
                //if deleted
                else if (subscription.DeletedTime >= timeAtStartOfThisMonth)
                {
                    subscriptionIds.Add(subscription.SubscriptionId);
                }
            }
            return subscriptionIds;
        }

        public void UpdateOneTimeFeeForSubscription(string subscriptionId, IPricingProfileData pricingProfileData)
        {
            // Marks a single subscription, only when its profile's fee is above zero. The fee is
            // then due in the current month only.
            SubscriptionData sub = Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
            if (pricingProfileData.OneTimeFee > decimal.Zero)
            {
                sub.ShouldApplyOneTimeFee = true;
                sub.OneTimeFeeExpiryDate = DateTime.UtcNow.GetDateTimeForLastDayInThisMonth();
            }
        }

        public virtual DbSet<SubscriptionMinimumMonthlyFeeData> SubscriptionMinimumMonthlyFeeData { get; set; }

        private bool ShouldProrate
        {
            get
            {
                // A value in _shouldProrate takes precedence. Otherwise the
                // ProrateMonthlyFeeInPricingProfiles setting in the MonthlyFixedFee section is
                // read. Both are parsed with TryParseBool, which is passed false.
                if (!_shouldProrate.IsNullOrEmpty())
                {
                    return _shouldProrate.TryParseBool(false);
                }
                else
                {
                    return GetAppSetting("MonthlyFixedFee", "ProrateMonthlyFeeInPricingProfiles").Value.TryParseBool(false);
                }
            }
        }

    }
}

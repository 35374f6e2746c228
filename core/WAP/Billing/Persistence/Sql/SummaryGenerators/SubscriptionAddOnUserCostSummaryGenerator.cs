/*
 * Builds the fixed-fee add-on cost lines for one subscription and one month.
 * GetSubscriptionAddOnFixedFee chooses the database context: in simulation it uses the caller's
 * context, otherwise it opens its own from configuration and disposes of it when done.
 * GetFixedFeeAddOnSummary lists the month's add-ons and finds each one's FixedFeeAddOn pricing
 * entry in the subscription's pricing profile. It drops any add-on without such an entry and
 * prorates the monthly fee of the others. GetAddOnsItemList turns those summaries into
 * daily-summary rows so add-ons can appear in usage history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Payment.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.ApiClient;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;

namespace SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators
{
  internal class SubscriptionAddOnUserCostSummaryGenerator
  {
        /// <summary>
        /// Get list of all subscription add ons with respective addon fees from sql db.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="month"></param>
        /// <param name="isSimulationSource"></param>
        public static List<BillingAddOnResourceSummary> GetSubscriptionAddOnFixedFee(string subscriptionId, DateTime month, bool isSimulationSource = false, BillingDbContext dbContext = null)
        {
            // In simulation mode the caller must pass dbContext, because the helper below queries
            // through it directly.
            if (isSimulationSource)
            {
                return GetFixedFeeAddOnSummary(subscriptionId, month, dbContext);
            }
            else
            {
                // The using block disposes of the context once the list is built. The list is
                // fully built before the return, so it does not depend on the context afterward.
                using (BillingDbContext db = new BillingDbContext(DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()))
                {
                    return GetFixedFeeAddOnSummary(subscriptionId, month, db);
                }
            }
        }

        private static List<BillingAddOnResourceSummary> GetFixedFeeAddOnSummary(string subscriptionId, DateTime month, BillingDbContext db)
        {
            var addons = db.GetAddOnList(subscriptionId, month);
            List<BillingAddOnResourceSummary> res = new List<BillingAddOnResourceSummary>();

            //get addon prices from pricing profile
            IPricingProfileData profileData = GetPricingProfileBySubscriptionId(subscriptionId, db);

            foreach (var addonData in addons)
            {
                // GetAddOnMRP loads the pricing profile and all of its metered pricing again for
                // each add-on. An add-on with no matching FixedFeeAddOn entry is left out of the
                // result.
                IMeteredResourcePricingData add_on_mrp = GetAddOnMRP(subscriptionId, addonData.AddOnId, db);

                if (add_on_mrp != null)
                {
                    //get prorated fee value for addon for month
                    decimal addOnFee = GetProratedValueForAddOn(addonData, month, db);

                    // Only the display string is rounded. With a currency symbol of "$" and a fee
                    // of 12.345, Math.Round uses round-half-to-even and gives "$ 12.34", while
                    // AddOnMonthlyFee keeps 12.345.
                    string costString = string.Format("{0} {1}", profileData.CurrencySymbol, Math.Round(addOnFee, 2));

                    BillingAddOnResourceSummary addonCost = new BillingAddOnResourceSummary()
                    {
                        AddOnName = addonData.AddOnName,
                        AddOnMonthlyFee = addOnFee,
                        AddOnMonthlyFeeString = costString,
                        AddOnId = addonData.AddOnId,
                        AddOnInstanceId = addonData.AddOnInstanceId,
                        CreatedTime = addonData.CreatedTime,
                        DeletedTime = addonData.DeletedTime,
                        IsDeleted = addonData.IsDeleted,
                        ResourceDisplayName = add_on_mrp.MeteredResourceDisplayName
                    };

                    res.Add(addonCost);
                }
            }

            return res;
        }

        public static IMeteredResourcePricingData GetAddOnMRP(string subscriptionId, string addOnId, ISelbeLixBillingRepository db)
        {
            //get addon prices from pricing profile
            IPricingProfileData profileData = GetPricingProfileBySubscriptionId(subscriptionId, db);

            // The repository must also implement IPricingRepository, or this cast throws.
            var meteredResourcePricingDatas = ((IPricingRepository)db).ListMeteredPricingData(profileData.Id).ToList();
            // An entry matches only if its ServiceType is exactly "FixedFeeAddOn" and its
            // MeteredResourceName equals the add-on id. Both comparisons are case-sensitive, and
            // the first match wins.
            return meteredResourcePricingDatas.FirstOrDefault(i => (i.ServiceType == "FixedFeeAddOn") && (i.MeteredResourceName == addOnId));
        }

        private static IPricingProfileData GetPricingProfileBySubscriptionId(string subscriptionId, ISelbeLixBillingRepository db)
        {
            return db.GetPricingProfileBySubscriptionId(subscriptionId);
        }

        public static decimal GetProratedValueForAddOn(ISubscriptionAddOnData addOn, DateTime month, ISelbeLixBillingRepository db)
        {
            // The fee parameters are built from the add-on, the number of days in the month and
            // the month itself.
            MonthlyFeeParams monthlyFixedFeeParams = new MonthlyFeeParams(addOn, 0, month.GetDaysInMonth(), month);

            // Whether add-on fees are prorated is read from the ProrateFixedFeeAddOns setting in
            // the MonthlyFixedFee group. The false argument is the fallback passed to
            // TryParseBool.
            bool isProrationEnabled = db.GetAppSetting("MonthlyFixedFee", "ProrateFixedFeeAddOns").Value.TryParseBool(false);
            decimal proratedAddOnFee = MonthlyFeeProrateCalculator.GetProratedValue(addOn.MonthlyAddOnFee, monthlyFixedFeeParams, isProrationEnabled);

            return proratedAddOnFee;
        }

        /// <summary>
        /// This method will return AddOn entries in history as resources.
        /// </summary>
        public static List<BillingResourceDailySummary> GetAddOnsItemList(string subscriptionId, DateTime month, BillingDbContext db)
        {
            // No context or simulation flag is passed here, so the add-ons are read through a new
            // context built from configuration, not through the db parameter.
            List<BillingAddOnResourceSummary> addOns = SubscriptionAddOnUserCostSummaryGenerator.GetSubscriptionAddOnFixedFee(
                subscriptionId, month);

            IPricingProfileData profileData = GetPricingProfileBySubscriptionId(subscriptionId, db);
            ISubscriptionData subscriptionData = db.GetSubscriptionById(subscriptionId);

            List<BillingResourceDailySummary> addonsCost = new List<BillingResourceDailySummary>();
            foreach (BillingAddOnResourceSummary addon in addOns)
            {
                // Add-ons whose monthly fee, after any proration, is zero produce no history row.
                if (addon.AddOnMonthlyFee != 0)
                {
                    // The pricing entry is looked up again here to get ProviderName and
                    // ServiceType.
                    IMeteredResourcePricingData add_on_mrp = SubscriptionAddOnUserCostSummaryGenerator.GetAddOnMRP(subscriptionId, addon.AddOnId, db);

                    DateTime monthStart = month.GetDateTimeAtThisMonth();
                    DateTime monthEnd = month.GetDateTimeForLastDayInThisMonth();

                    // An add-on created inside the month starts at its creation time, for example
                    // the tenth of the month; otherwise it starts at the start of the month. The
                    // end is always the month's last day, whatever the DeletedTime.
                    DateTime startTime = monthStart <= addon.CreatedTime ? addon.CreatedTime : monthStart;
                    DateTime endTime = monthEnd;

                    BillingResourceDailySummary addonCost = new BillingResourceDailySummary()
                    {
                        Cost = addon.AddOnMonthlyFee,
                        BillableCost = addon.AddOnMonthlyFee,
                        MeteredResourceDisplayName = addon.ResourceDisplayName,
                        MeteredResourceName = addon.AddOnName,
                        ProviderName = add_on_mrp.ProviderName,
                        PropertiesJson = addon.AddOnInstanceId,
                        ServiceType = add_on_mrp.ServiceType,
                        SubscriptionId = subscriptionId,
                        StartTime = startTime,
                        EndTime = endTime,
                        CurrencySymbol = profileData.CurrencySymbol,
                        ISOCurrencySymbol = profileData.ISOCurrencySymbol,
                        PlanName = subscriptionData.PlanName,
                        SubscriptionName = subscriptionData.SubscriptionName,
                        AdminId = subscriptionData.AdminId
                    };
                    addonsCost.Add(addonCost);
                }
            }

            return addonsCost;

        }
    }
}

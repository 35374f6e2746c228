using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using SelbeLix.Csp.Common;
using SelbeLix.Csp.Persistence.Sql;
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

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {

        #region "Pricing Profile"

        #region "Metered Pricing"

        public IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData(string providerName, string serviceType, string meteredResourceName)
        {
            return MeteredResourcePricing.Include("PricingProfile")
                                         .Where(p => p.ProviderName == providerName && p.ServiceType == serviceType && p.MeteredResourceName == meteredResourceName);
        }

        /// <summary>
        /// Get Metered Resource filter from the resource name passed.
        /// </summary>
        /// <param name="meteredResourceName">The metered resource name.</param>
        /// <returns>Metered Resource filter that contains the variables like storage, compute units, tier name, etc.</returns>
        public IMeteredResourcePricingData GetMeteredResourceFromResourceName(string meteredResourceName)
        {
            if (meteredResourceName.IsNullOrEmpty())
            {
                return null;
            }

            // Returns the first match across all pricing profiles, with no profile filter. The
            // empty or null name check above avoids a query that could not match meaningfully.
            return MeteredResourcePricing.FirstOrDefault(p => p.MeteredResourceName == meteredResourceName);
        }

        /// <summary>
        /// Get the list of metered pricing for the fixed fee add on pricing service.
        /// </summary>
        public IEnumerable<IMeteredResourcePricingData> ListFixedFeeAddOnMeterdPricing(int profileId, string serviceType)
        {
            return MeteredResourcePricing.Include("PricingProfile")
                                         .Where(p => p.PricingProfileId == profileId && p.ServiceType == serviceType);
        }

        /// <summary>Gets the metered pricing data.</summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public virtual IMeteredResourcePricingData GetMeteredPricingData(long id)
        {
            return MeteredResourcePricing.Include("PricingProfile").SingleOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// Adds the Metered pricing data.
        /// </summary>
        /// <param name="pricingData">The data.</param>
        public IMeteredResourcePricingData AddMeteredPricingData(IMeteredResourcePricingData pricingData)
        {
            var validator = new MeteredPricingValidator(this);

            validator.Validate(pricingData);

            // The JSON columns are set on the incoming object before it is copied into a new
            // entity, so the caller's object is also changed.
            var filterPropertiesJson = MeteredResourcePricingData.GetFilterPropertiesJson(pricingData.FilterProperties);
            pricingData.FilterPropertiesJson = filterPropertiesJson;

            var tierDiscountJson = pricingData.TierDiscount != null ? MeteredResourcePricingData.GetTierDiscountJson(pricingData.TierDiscount) : null;
            pricingData.TierDiscountJson = tierDiscountJson;

            var data = new MeteredResourcePricingData(pricingData);

            return MeteredResourcePricing.Add(data);
        }

        /// <summary>
        /// Return the list of Provider Names for the Metered Resource.
        /// </summary>
        public List<string> GetProviderNames()
        {
            // Only meters with collection enabled contribute provider names, and each name appears
            // once.
            return MeteredResourcePricing.Where(m => m.IsCollectionEnabled).Select(m => m.ProviderName).Distinct().ToList();
        }

        /// <summary>
        /// Updates the Metered pricing data.
        /// </summary>
        /// <param name="pricingData">The data.</param>
        public IMeteredResourcePricingData UpdateMeteredPricingData(IMeteredResourcePricingData pricingData)
        {
            var validator = new MeteredPricingValidator(this);

            validator.Validate(pricingData);

            var origData = MeteredResourcePricing.Single(p => p.Id == pricingData.Id);
            DataMapper.Map(pricingData, origData);

            // Update the pricing formula
            if (pricingData.CustomFormula.IsNullOrEmpty())
            {
                origData.CustomFormula = null;
            }

            // The serialized JSON columns are rebuilt from the object properties on every update.
            // Setting TierDiscount to null clears the stored tier discount.
            var filterPropertiesJson = MeteredResourcePricingData.GetFilterPropertiesJson(pricingData.FilterProperties);
            origData.FilterPropertiesJson = filterPropertiesJson;

            var tierDiscountJson = pricingData.TierDiscount != null ? MeteredResourcePricingData.GetTierDiscountJson(pricingData.TierDiscount) : null;
            origData.TierDiscountJson = tierDiscountJson;

            return origData;
        }

        /// <summary>
        /// Updates the CSP general pricing data.
        /// </summary>
        /// <param name="pricingProfileId">The pricing profile identifier.</param>
        /// <param name="meteredPricings">The metered pricing.</param>
        public bool UpdateCSPMeteredPricingData(int pricingProfileId, List<CSPMeteredPricingDataIn> meteredPricings)
        {
            // The profile's meters are loaded once before the loop. Rows added during the loop are
            // not in this list, so two incoming rows for the same offer can both result in adds.
            IEnumerable<IMeteredResourcePricingData> meteredResourcePricings = this.ListMeteredPricingData(pricingProfileId);

            foreach (var meter in meteredPricings)
            {
                // Get all 
                var latestMeter = meteredResourcePricings.Where(mr => mr.MeteredResourceName.ToLower() == meter.OfferID.ToLower()
                                                                && mr.EffectiveEndDate == meter.EffectiveEndDate).ToList();

                /* 
                 * Perform below steps for the matched metered resource to determine the
                 *   -> action to be performed.
                 *   -> ERPPrice update for the metered resource based on effective start date.
                 */
                PrepCSPMeteredPricingAction(meter, latestMeter);

                // Adds and updates are only tracked by the context; nothing is saved here, so the
                // caller must call SaveChanges.
                switch (meter.Action)
                {
                    case CSPMeteredPricingActionEnum.Add:
                        {
                            this.AddCSPMeteredPricingData(meter, pricingProfileId);
                            break;
                        }

                    case CSPMeteredPricingActionEnum.Update:
                        {
                            this.UpdateCSPMeteredPricingData(meter, latestMeter);
                            break;
                        }

                    case CSPMeteredPricingActionEnum.Delete:
                        {
                            this.DeleteCSPMeteredPricingData(meter, latestMeter);
                            break;
                        }
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the general pricing data.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void DeleteMeteredPricingData(long id)
        {
            var data = MeteredResourcePricing.SingleOrDefault(p => p.Id == id);

            if (data != null)
            {
                MeteredResourcePricing.Remove(data);
            }
        }

        /// <summary>
        /// Populate the metered resource pricing to the existing pricing profile
        /// </summary>
        /// <param name="pricingProfileId">The selected pricing profile Id to be updated</param>
        /// <param name="meteredResources">List of metered resources to be updated based on the selected pricing.</param>
        /// <returns>Returns the count of metered resources populated successfully.</returns>
        public int ImportMeteredResources(int pricingProfileId, List<MeteredResourcePriceJson> meteredResources)
        {
            // Existing rows are loaded once, and rows added during the import are not added to
            // this list. Duplicates inside meteredResources itself are therefore all inserted.
            List<MeteredResourcePricingData> mrpListInDB = MeteredResourcePricing.Where(mrp => mrp.PricingProfileId == pricingProfileId).ToList();

            int addCount = 0;

            foreach (MeteredResourcePriceJson meteredResource in meteredResources)
            {
                if (AddIfNotExists(mrpListInDB, meteredResource, pricingProfileId, this))
                {
                    addCount++;
                }
            }

            return addCount;
        }

        /// <summary>
        /// Adds the Metered Resource Pricing If Not Exists
        /// </summary>
        private static bool AddIfNotExists(List<MeteredResourcePricingData> mrpListInDB, MeteredResourcePriceJson newMRP, int profileId, BillingDbContext context)
        {
            string filterPropertiesJson = MeteredResourcePricingData.GetFilterPropertiesJson(newMRP.FilterProperties);

            // Check if pricing is already defined ?
            MeteredResourcePricingData mrpInDB = mrpListInDB.FirstOrDefault(m => MRPEquals(newMRP, m, profileId, filterPropertiesJson));

            // If pricing for this MeteredResource is not defined, then consider for adding to DB
            if (mrpInDB != null)
            {
                return false;
            }

            // Map newMRP to MeteredResourcePricingData and assign the default pricing profile Id.
            MeteredResourcePricingData mapMRPInDB = DataMapper.Map<MeteredResourcePriceJson, MeteredResourcePricingData>(newMRP);
            mapMRPInDB.PricingProfileId = profileId;

            context.MeteredResourcePricing.Add(mapMRPInDB);

            return true;
        }

        /// <summary>
        /// Filter properties are compared by serialized JSON string, so the same filters serialized
        /// in a different order count as different.
        /// </summary>
        private static bool MRPEquals(MeteredResourcePriceJson newMRP, MeteredResourcePricingData existingMRP, int profileId, string filterPropertiesJson)
        {
            return (existingMRP.PricingProfileId == profileId &&
                        existingMRP.ServiceType == newMRP.ServiceType &&
                        existingMRP.ProviderName == newMRP.ProviderName &&
                        existingMRP.MeteredResourceName == newMRP.MeteredResourceName &&
                        existingMRP.Region == newMRP.Region &&
                        existingMRP.FilterPropertiesJson == filterPropertiesJson &&
                        existingMRP.EffectiveStartDate == newMRP.EffectiveStartDate &&
                        existingMRP.EffectiveEndDate == newMRP.EffectiveEndDate);
        }

        /// <summary>
        /// Decides the final action for one incoming CSP price row by comparing it with stored
        /// meters of the same offer and end date, and may close those meters by moving their end
        /// date. It mutates meter.Action and the tracked entities in latestMeter, so the caller's
        /// switch must run after it.
        /// </summary>
        private static void PrepCSPMeteredPricingAction(CSPMeteredPricingDataIn meter, List<IMeteredResourcePricingData> latestMeter)
        {
            // Get metered pricing for the current effective start date and update the ERP Price if action is Update
            var selectedPricing = latestMeter.Where(mr => mr.EffectiveStartDate == meter.EffectiveStartDate).ToList();

            if (meter.Action == CSPMeteredPricingActionEnum.Update)
            {
                /* 
                 * 1. Get previous metered data to update(not depended upon the EffectiveEndDate).
                 * 2. Update the EffectiveEndDate with date that is a day older to current EffectiveStartDate.
                 * 3. Since no update for the meter, set the action to add.
                 * 4. If there is an existing metered data with the current effective start date, then update the ERP Price.
                */

                if (selectedPricing.Count == 0 && latestMeter.Count > 0)
                {
                    latestMeter.ForEach(lm =>
                    {
                        // Closes the previous period the day before the new one starts. For
                        // example, a new start of 2020-03-01 sets the old end date to 2020-02-29,
                        // so the periods never overlap.
                        lm.EffectiveEndDate = meter.EffectiveStartDate.AddDays(-1);
                    });

                    // The new price period is inserted as a fresh row. The old rows were only
                    // end-dated above, which keeps the price history.
                    meter.Action = CSPMeteredPricingActionEnum.Add;
                }
                else if (selectedPricing.Count == 0)
                {
                    meter.Action = CSPMeteredPricingActionEnum.Add;
                }
            }
            else if (meter.Action == CSPMeteredPricingActionEnum.Add)
            {
                /*
                 * 1. If there is no data(to add), we will still add the metered data.
                 * 2. If there is an existing metered data with the current effective start date, we will update it only if the EndDate is different.
                    If the data is same as the existing, then no update would be needed
                 * 3. Else, update the old metered data EffectiveEndDate with date that is a day older to current EffectiveStartDate.
                */
                if (selectedPricing.Count > 0)
                {
                    // A row with the same offer, start date and end date already exists, so its
                    // values are overwritten instead of adding a duplicate period.
                    meter.Action = CSPMeteredPricingActionEnum.Update;
                }
                else
                {
                    // When no row shares this start date, every matching row is ended the day
                    // before the new start. If latestMeter is empty, nothing changes and the add
                    // goes ahead.
                    latestMeter.ForEach(lm =>
                    {
                        lm.EffectiveEndDate = meter.EffectiveStartDate.AddDays(-1);
                    });
                }
            }
            else if (meter.Action == CSPMeteredPricingActionEnum.Remove)
            {
                // If there is no metered data to Delete, retain the model data with Add to keep the history.
                if (latestMeter?.Count == 0)
                {
                    meter.Action = CSPMeteredPricingActionEnum.Add;
                }
            }
        }

        /// <summary>
        /// Adds the CSP general pricing data.
        /// </summary>
        /// <param name="meterData">The meter data.</param>
        private void AddCSPMeteredPricingData(CSPMeteredPricingDataIn meterData, int pricingProfileId)
        {
            var pricingData = new MeteredResourcePricingData()
            {
                ProviderName = "selbelix-csp",
                ServiceType = "CSPLicense",
                MeteredResourceName = meterData.OfferID.ToUpperInvariant().Trim(),
                MeteredResourceDisplayName = meterData.OfferDisplayName,
                MonthlyUnitPrice = meterData.ERPPrice,
                UnitDisplayName = "License Hours",
                UnitMultiplierFormula = "1",
                EffectiveStartDate = meterData.EffectiveStartDate,
                EffectiveEndDate = meterData.EffectiveEndDate,
                IsCollectionEnabled = true,
                PricingProfileId = pricingProfileId
            };

            this.MeteredResourcePricing.Add(pricingData);
        }

        /// <summary>
        /// Updates the CSP general pricing data.
        /// </summary>
        /// <param name="meterData">The meter data.</param>
        /// <param name="meters">The meters to update.</param>
        private void UpdateCSPMeteredPricingData(CSPMeteredPricingDataIn meterData, List<IMeteredResourcePricingData> meters)
        {
            foreach (var meter in meters)
            {
                meter.EffectiveStartDate = meterData.EffectiveStartDate;
                meter.EffectiveEndDate = meterData.EffectiveEndDate;
                meter.MeteredResourceDisplayName = meterData.OfferDisplayName;
                meter.MonthlyUnitPrice = meterData.ERPPrice;

                // Calling the public update runs the validator and re-serializes the filter and
                // tier JSON on each tracked meter. A validation failure aborts the rest of the
                // batch, but entities already changed in memory stay modified.
                this.UpdateMeteredPricingData(meter);
            }
        }

        /// <summary>
        /// Deletes the CSP general pricing data.
        /// </summary>
        /// <param name="meterData">The meter data.</param>
        /// <param name="meteredResourcePricings">The metered pricing to end.</param>
        private void DeleteCSPMeteredPricingData(CSPMeteredPricingDataIn meterData, List<IMeteredResourcePricingData> meteredResourcePricings)
        {
            foreach (var meteredResourcePricing in meteredResourcePricings)
            {
                // Data will be deleted against the last added(Metered data with same offer ID with the same EffectiveStartDate), so for such cases update the enddate.
                meteredResourcePricing.EffectiveEndDate = meterData.EffectiveStartDate.AddDays(-1);

                this.UpdateMeteredPricingData(meteredResourcePricing);
            }
        }

        #endregion "Metered Pricing"

        #endregion "Pricing Profile"

        #region "Subscription Promotion"

        public virtual DbSet<SelbeLix.WAP.Billing.Persistence.Sql.Data.SubscriptionPromotionData> SubscriptionPromotions { get; set; }

        public virtual DbSet<SubscriptionCreditsAppliedData> SubscriptionCreditsApplied { get; set; }

        /// <summary>
        /// Adds the subscription promo.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="pricingProfileId">The pricing profile identifier.</param>
        /// <param name="createdTime">The created time.</param>
        public void AddSubscriptionPromo(string subscriptionId, int? pricingProfileId, DateTime createdTime)
        {
            // SingleOrDefault throws if more than one promotion row exists for the subscription;
            // the code relies on at most one per subscription.
            var data = this.SubscriptionPromotions.SingleOrDefault(s => s.SubscriptionId == subscriptionId);

            if (data == null)
            {
                // First() throws if the profile does not exist; a null pricingProfileId finds no
                // profile and also throws.
                var pricingProfile = this.PricingProfiles.Where(i => i.Id == pricingProfileId).First();
                var promoDetails = pricingProfile.GetPromotionDetails();

                this.AddSubscriptionPromo(subscriptionId, promoDetails, createdTime);
            }
            else
            {
                var pricingProfile = this.PricingProfiles.Where(i => i.Id == pricingProfileId).First();
                var promoDetails = pricingProfile.GetPromotionDetails();

                // An existing promotion's UpdatedTime is set to the current UTC time rather than
                // createdTime. UpdateSubscriptionPromo saves immediately.
                this.UpdateSubscriptionPromo(data, promoDetails, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Adds the subscription promo.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="promotionDetails">The promotion details.</param>
        /// <param name="createdTime">The created time.</param>
        public void AddSubscriptionPromo(string subscriptionId, PromotionDetails promotionDetails, DateTime createdTime)
        {
            // A zero promotion credit creates no row, so later lookups find no promotion for this
            // subscription.
            if (promotionDetails.PromoCredit == decimal.Zero)
            {
                return;
            }

            var data = new SubscriptionPromotionData()
            {
                SubscriptionId = subscriptionId,
                PromotionType = promotionDetails.PromoType,
                PromotionAmount = promotionDetails.PromoCredit,
                PromotionPeriod = (int)promotionDetails.PromoPeriod,
                CreatedTime = createdTime
            };

            this.SubscriptionPromotions.Add(data);
        }

        /// <summary>
        /// Updates the subscription promo.
        /// </summary>
        /// <param name="promotionData">The promotion data.</param>
        /// <param name="promotionDetails">The promotion details.</param>
        /// <param name="updatedTime">The updated time.</param>
        public void UpdateSubscriptionPromo(SubscriptionPromotionData promotionData, PromotionDetails promotionDetails, DateTime updatedTime)
        {
            if (promotionData == null)
            {
                throw new ArgumentNullException("promotionData");
            }

            int promoPeriod = 0;

            if(promotionDetails.PromoType == PromotionTypeEnum.Periodic)
            {
                promoPeriod = (int)promotionDetails.PromoPeriod;
            }

            promotionData.PromotionAmount = promotionDetails.PromoCredit;
            promotionData.PromotionType = promotionDetails.PromoType;
            promotionData.PromotionPeriod = promoPeriod;
            promotionData.UpdatedTime = updatedTime;

            // Saves within each call, so a bulk update over many subscriptions issues one save per
            // existing promotion.
            SaveChanges();
        }

        public void AddOrUpdateSubscriptionPromo(string subscriptionId, PromotionDetails promotionDetails, DateTime updatedTime)
        {
            var existing = this.SubscriptionPromotions.SingleOrDefault(i => i.SubscriptionId == subscriptionId);

            if (existing == null)
            {
                this.AddSubscriptionPromo(subscriptionId, promotionDetails, updatedTime);
            }
            else
            {
                this.UpdateSubscriptionPromo(existing, promotionDetails, updatedTime);
            }
        }

        public void UpdatePromoDetailsForExistingSubscriptions(int pricingProfileId, PromotionDetails promotionDetails)
        {
            // A single timestamp is used so every subscription updated in this batch shares the
            // same UpdatedTime.
            var updatedTime = DateTime.UtcNow;

            var subscriptions = this.Subscriptions.Where(s => s.PricingProfileId == pricingProfileId).Select(x => x.SubscriptionId).ToList();

            // Update promo details for the subscription with suitable promo-period and promo-type.
            foreach (var subscriptionId in subscriptions)
            {
                this.AddOrUpdateSubscriptionPromo(subscriptionId, promotionDetails, updatedTime);
            }

            // Saves the promotions that were only added. Updates were already saved one by one
            // inside UpdateSubscriptionPromo.
            SaveChanges();
        }

        #endregion "Subscription Promotion"

        #region "Subscription Properties"

        public virtual DbSet<SubscriptionPropertiesData> SubscriptionsProperties { get; set; }

        /// <summary>
        /// Gets the subscription properties.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <returns></returns>
        public IEnumerable<ISubscriptionPropertiesData> GetSubscriptionProperties(string subscriptionId)
        {
            return this.SubscriptionsProperties
                       .Where(s => s.SubscriptionId == subscriptionId);
        }

        /// <summary>
        /// Gets the subscription properties.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public IEnumerable<ISubscriptionPropertiesData> GetSubscriptionProperties(Expression<Func<ISubscriptionPropertiesData, bool>> filter)
        {
            if (filter == null)
            {
                // A null filter returns every property row of every subscription.
                return this.SubscriptionsProperties;
            }

            return this.SubscriptionsProperties
                       .Where<ISubscriptionPropertiesData>(filter);
        }

        /// <summary>
        /// Gets the subscription properties by key.
        /// </summary>
        /// <param name="key">The subscription key.</param>
        /// <returns></returns>
        public IEnumerable<ISubscriptionPropertiesData> GetSubscriptionPropertiesByKey(string key)
        {
            // The key is a comma-separated list. Entries are not trimmed, so "a, b" looks for " b"
            // with a leading space.
            var keys = new List<string>(key.Split(','));
            return this.SubscriptionsProperties
                       .Where(s => keys.Contains(s.Key));
        }

        /// <summary>
        /// Adds the subscription properties.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void AddSubscriptionProperties(string subscriptionId, string key, string value, DateTime lastUpdatedTime)
        {
            var propertiesData = new SubscriptionPropertiesData()
            {
                SubscriptionId = subscriptionId,
                Key = key,
                Value = value,
                LastUpdatedTime = lastUpdatedTime
            };

            this.SubscriptionsProperties.Add(propertiesData);
        }

        public void AddOrUpdateSubscriptionProperties(string subscriptionId, string key, string value, DateTime lastUpdatedTime)
        {
            // Assumes (SubscriptionId, Key) is unique; SingleOrDefault throws on duplicates.
            // AddSubscriptionProperties does not check for duplicates, so mixing the two can
            // create them.
            var existing = this.SubscriptionsProperties.SingleOrDefault(x => x.SubscriptionId == subscriptionId && x.Key == key);

            if (existing == null)
            {
                var propertiesData = new SubscriptionPropertiesData()
                {
                    SubscriptionId = subscriptionId,
                    Key = key,
                    Value = value,
                    LastUpdatedTime = lastUpdatedTime
                };

                this.SubscriptionsProperties.Add(propertiesData);
            }
            else
            {
                existing.Value = value;
                existing.LastUpdatedTime = lastUpdatedTime;
            }
        }

        /// <summary>
        /// Updates the subscription properties.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void UpdateSubscriptionProperties(string subscriptionId, string key, string value)
        {
            // Updating a missing key is silently ignored and nothing is added.
            var data = this.SubscriptionsProperties.SingleOrDefault(x => x.SubscriptionId == subscriptionId && x.Key == key);

            if (data != null)
            {
                data.Value = value;
                data.LastUpdatedTime = DateTime.UtcNow;
            }
        }

        #endregion "Subscription Properties"
    }
}

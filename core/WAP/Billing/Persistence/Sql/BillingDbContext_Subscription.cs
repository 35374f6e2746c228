/*
 * Keeps plan-setting lifecycle dates as subscription properties, turns those properties and
 * exclusive credits into output rows, and adds or updates subscription records.
 * AddPlanSettingsToSubscriptionProperties turns plan day counts into absolute dates stored as
 * "value,flag" strings. UpdatePlanSettingsSubscriptionProperties later shifts those dates while
 * the flag is false. GetPropertiesOutFromSubscriptionPropertiesData strips the flag and the time
 * part for display. AddSubscription and UpdateSubscription hand off to each other depending on
 * whether the row exists. All changes go to tracked sets with no save call here, so persisting
 * them is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.WindowsAzure.Server.Management;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SubscriptionState = Microsoft.WindowsAzurePack.Samples.DataContracts.SubscriptionState;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {
        /// <summary>
        /// Keeps only the six plan keys and writes one property per key with a non-empty value. Day
        /// counts become dates counted from createdTime: ExpiryInDays, WarningDate1 and
        /// WarningDate2 directly, DeleteAfterDays after expiry, and WarningDaysBeforeDeletion
        /// before the deletion date. Later entries may look up ExpiryInDays and DeleteAfterDays
        /// from the same filtered list, so their order in the input does not matter.
        /// </summary>
        public void AddPlanSettingsToSubscriptionProperties(string subscriptionId, List<ServiceQuotaSetting> caQuotaSettings, DateTime createdTime)
        {
            var planSettings = GetPlanSettingsConstants();

            var updatedQuotaSettingsCAv2 = caQuotaSettings.Where(s => planSettings.Contains(s.Key)).ToList();

            foreach (var quotaSetting in updatedQuotaSettingsCAv2)
            {
                var value = quotaSetting.Value;

                // An empty value writes no property, and later lookups of that key fall back to
                // zero days.
                if (value.IsNullOrEmpty())
                {
                    continue; 
                }

                if (quotaSetting.Key == "IsAutoRenewable")
                {
                    // The auto-renew value is stored as given rather than turned into a date, but
                    // it still gets the ",false" suffix so every plan property has the same
                    // two-part shape.
                    AddOrUpdateSubscriptionProperties(subscriptionId, quotaSetting.Key, $"{quotaSetting.Value},false", DateTime.UtcNow);
                    continue; 
                }

                // This default applies to ExpiryInDays and both WarningDate keys; for example, a
                // value of "30" becomes createdTime plus 30 days, formatted with
                // DateTime.ToString.
                value = createdTime.AddDays(value.TryParseInt()).ToString();

                if (quotaSetting.Key == "DeleteAfterDays")
                {
                    // Deletion is counted from the expiry date. With ExpiryInDays 30 and
                    // DeleteAfterDays 10, the stored date is createdTime plus 40 days; a missing
                    // ExpiryInDays counts as 0.
                    var expiryInDays = updatedQuotaSettingsCAv2.FirstOrDefault(s => s.Key == "ExpiryInDays")?.Value.TryParseInt() ?? 0;
                    value = createdTime.AddDays(quotaSetting.Value.TryParseInt() + expiryInDays).ToString();
                }
                else if (quotaSetting.Key == "WarningDaysBeforeDeletion")
                {
                    var expiryInDays = updatedQuotaSettingsCAv2.FirstOrDefault(s => s.Key == "ExpiryInDays")?.Value.TryParseInt() ?? 0;
                    var deleteAfterDays = updatedQuotaSettingsCAv2.FirstOrDefault(s => s.Key == "DeleteAfterDays")?.Value.TryParseInt() ?? 0;
                    // The sum is the deletion offset in days, and the warning is placed that many
                    // days before it. With expiry 30, delete-after 10 and warning 5, the date is
                    // createdTime plus 35 days.
                    var warningDate = expiryInDays + deleteAfterDays;

                    // When the sum is zero or less, the value keeps the createdTime plus N days
                    // set above.
                    if (warningDate > 0)
                    {
                        value = createdTime.AddDays(warningDate - quotaSetting.Value.TryParseInt()).ToString();
                    }
                }

                // The trailing ",false" is the flag UpdatePlanSettingsSubscriptionProperties
                // reads; false means the date may still be shifted.
                AddOrUpdateSubscriptionProperties(subscriptionId, quotaSetting.Key, $"{value},false", DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Moves every stored plan date forward by noOfDays, or back if it is negative. Properties
        /// that are missing or empty are skipped. Properties whose flag parses as true are left
        /// alone. IsAutoRenewable is rewritten with its value unchanged, and every rewrite resets
        /// the flag to false.
        /// </summary>
        public void UpdatePlanSettingsSubscriptionProperties(string subscriptionId, int noOfDays)
        {
            var planSettings = GetPlanSettingsConstants();

            foreach (var key in planSettings)
            {
                var value = SubscriptionsProperties.FirstOrDefault(s => s.SubscriptionId == subscriptionId && s.Key == key)?.Value;
                if (value.IsNullOrEmpty())
                {
                    continue;
                }

                // Relies on the "value,flag" shape written by
                // AddPlanSettingsToSubscriptionProperties; values[1] is the flag.
                var values = new List<string>(value.Split(',')); 

                if (values[1].TryParseBool())
                {
                    continue; 
                }

                string updatedValue = $"{values[0].ToString()},false";
                if (key != "IsAutoRenewable")
                {
                    // The date is parsed with the current culture, the same culture
                    // DateTime.ToString used when writing it. For example, a date plus noOfDays 7
                    // is stored seven days later.
                    var updatedDate = Convert.ToDateTime(values[0]).AddDays(noOfDays);
                    updatedValue = $"{updatedDate.ToString()},false";
                }

                AddOrUpdateSubscriptionProperties(subscriptionId, key, updatedValue, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Builds a new list on each call. The same six keys decide which properties are created,
        /// shifted and trimmed for display.
        /// </summary>
        private List<string> GetPlanSettingsConstants()
        {
            return new List<string>(){
                "ExpiryInDays",
                "WarningDate1",
                "WarningDate2",
                "WarningDaysBeforeDeletion",
                "DeleteAfterDays",
                "IsAutoRenewable"
            };
        }

        public void DeleteSubscriptionProperty(ISubscriptionPropertiesData subscriptionPropery)
        {
            // Single throws when no row or more than one row has this Id. The removal is applied
            // only when the context is saved.
            var itemToRemove = SubscriptionsProperties.Single(x => x.Id == subscriptionPropery.Id);
            SubscriptionsProperties.Remove(itemToRemove);
        }

        public void DeleteSubscriptionPropertyById(int id)
        {
            var itemToRemove = SubscriptionsProperties.Single(x => x.Id == id);
            SubscriptionsProperties.Remove(itemToRemove);
        }

        public int GetVacSubscriptionsCount()
        {
            // Counts subscription properties whose key is "VacService", with 0 returned for a null
            // result.
            var data = GetSubscriptionPropertiesByKey("VacService");
            return data == null ? 0 : data.Count();
        }

        public void DeleteSubscriptionPropertyByKey(string subscriptionId, string key)
        {
            // Missing rows are ignored, but SingleOrDefault throws if the subscription has more
            // than one property with this key.
            var itemToRemove = SubscriptionsProperties.SingleOrDefault(x => x.SubscriptionId == subscriptionId && x.Key == key);
            if (itemToRemove != null)
            {
                SubscriptionsProperties.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// Returns credit rows first, then admin property rows. The pricing profile is used only
        /// for the currency symbol of credit values, so it is read only when credits exist.
        /// </summary>
        public List<SubscriptionPropertiesOut> GetSubscriptionPropertiesWithExclusiveCredits(string subscriptionId)
        { 
            var datResponse = new List<SubscriptionPropertiesOut>();

            var subscription = GetSubscriptionWithPricingProfile(subscriptionId);

            // Get data out of Exclusive Credits
            var exclusiveCredits = GetExclusiveSubscriptionCredits(subscriptionId).ToList();
            var subscriptionProperties = GetSubscriptionProperties(subscriptionId);

            if (!exclusiveCredits.IsNullOrEmpty())
            {
                var exlusiveProperties = GetPropertiesOutFromExclusiveCreditsData(exclusiveCredits, subscription.PricingProfile);
                datResponse.AddRange(exlusiveProperties);
            }

            if (!subscriptionProperties.IsNullOrEmpty())
            {
                var outProperties = GetPropertiesOutFromSubscriptionPropertiesData(subscriptionProperties);
                datResponse.AddRange(outProperties);
            }
           
            return datResponse;

        }

        private List<SubscriptionPropertiesOut> GetPropertiesOutFromSubscriptionPropertiesData(IEnumerable<ISubscriptionPropertiesData> subscriptionProperties)
        {
            List<SubscriptionPropertiesOut> responseData = new List<SubscriptionPropertiesOut>();
            var metadataKeys = GetPlanSettingsConstants();

            foreach (var item in subscriptionProperties)
            {
                var value = item.Value;
                // Plan-setting values are shown without the flag and time. For example, "<date>
                // <time>,false" becomes "<date>", and "True,false" becomes "True".
                if (metadataKeys.Contains(item.Key))
                {
                    var dateInString = value.Split(',')[0];
                    value = dateInString.Split(' ')[0];
                }

                responseData.Add(new SubscriptionPropertiesOut
                {
                    Id = item.Id,
                    SubscriptionId = item.SubscriptionId,
                    PropertiesType = SubscriptionPropertiesTypeEnum.Admin,
                    Description = item.Key,
                    Value = value
                }); 
            }

            return responseData;
        }
        /// <summary>
        /// Maps each exclusive credit to a Credit-type row, using the promotion type text as the
        /// description and a formatted amount as the value.
        /// </summary>
        private List<SubscriptionPropertiesOut> GetPropertiesOutFromExclusiveCreditsData(List<IExclusiveSubscriptionCreditsData> exclusiveCredits, PricingProfileData pricingProfile)
        {
            List<SubscriptionPropertiesOut> responseData = new List<SubscriptionPropertiesOut>();
            foreach (var item in exclusiveCredits)
            {
                PromotionTypeEnum promotionType = item.PromotionType;
                string valueInString = GetFormattedValue(item.Credits, promotionType, pricingProfile);

                responseData.Add(new SubscriptionPropertiesOut
                {
                    Id = item.Id,
                    SubscriptionId = item.SubscriptionId,
                    PropertiesType = SubscriptionPropertiesTypeEnum.Credit,
                    Description = item.PromotionTypeString,
                    Value = valueInString,
                    ExpiryDate = item.ExpiryDate.ConsiderAsUtcTime()
                }); 
            }

            return responseData;
        }

        /// <summary>
        /// Multiplier promotions are shown as percentages, such as 15 becoming "15 %". All other
        /// types get the profile's currency symbol in front, such as "$ 15".
        /// </summary>
        private string GetFormattedValue(decimal credits, PromotionTypeEnum propertyType, PricingProfileData pricingProfile)
        {
            if (propertyType == PromotionTypeEnum.TotalDiscountedCostMultiplier ||
                propertyType == PromotionTypeEnum.TotalSpendMultiplier)
            {
                return $"{credits} %"; 
            }

            return $"{pricingProfile.CurrencySymbol} {credits}";
        }



        public ISubscriptionData GetSubscriptionById(string subscriptionId)
        {
            // Eager-loads PricingProfile; the result is null when no subscription has this id.
            var subscription = Subscriptions.Include(nameof(Data.SubscriptionData.PricingProfile)).FirstOrDefault(s => s.SubscriptionId == subscriptionId);

            return subscription;
        }

        public BillingQuotaSettings GetBillingQuotaSettingsBySubscriptionId(string subscriptionId)
        {
            var record = Subscriptions
                            .Include(nameof(Data.SubscriptionData.Quota))
                            .FirstOrDefault(x => x.SubscriptionId == subscriptionId);

            // Assumes the subscription exists and has a loaded Quota; its SettingsJson is
            // deserialized as-is.
            var result = JsonConvert.DeserializeObject<BillingQuotaSettings>(record.Quota.SettingsJson);

            return result;
        }

        public Data.SubscriptionData GetSubscriptionWithPricingProfile(string subscriptionId)
        {
            var subscription = Subscriptions.Include(nameof(Data.SubscriptionData.PricingProfile)).FirstOrDefault(x => x.SubscriptionId == subscriptionId);
            return subscription;
        }

        /// <summary>
        /// Both branches return deferred queries. Only the unfiltered branch also eager-loads
        /// Quota.
        /// </summary>
        public IEnumerable<ISubscriptionData> GetSubscriptions(Expression<Func<ISubscriptionData, bool>> filter)
        {
            if (filter != null)
            {
                return Subscriptions.Include(nameof(Data.SubscriptionData.PricingProfile)).Where(filter);
            }
            else
            {
                return Subscriptions.Include(nameof(Data.SubscriptionData.Quota)).Include(nameof(Data.SubscriptionData.PricingProfile));
            }            
        }

        public IEnumerable<ISubscriptionData> GetSubscriptions()
        {
            return Subscriptions.Include(nameof(Data.SubscriptionData.PricingProfile));
        }

        public virtual IList<string> GetSubscriptionIdsOfUser(string adminId)
        {
            // Materializes the ids immediately, so the result does not depend on the context
            // staying open.
            return Subscriptions.Where(x => x.AdminId == adminId).Select(x => x.SubscriptionId).ToList();
        }

        public DateTime? GetLastProcessedCspLicenseTime()
        {
            // Takes the earliest timestamp among non-deleted subscriptions, which is the point all
            // of them have reached. The result is null when none match.
            return Subscriptions
                .Where(s => !s.IsDeleted)
                .Min(s => s.LastProcessedCspLicenseTime);
        }

        public DateTime? GetLastProcessedCommvaultBackupJobTime(string stateName)
        {
            // Looks up the named state row and parses its LastUsageIdData into Commvault usage
            // data; an unknown state name yields null.
            var serviceState = State.FirstOrDefault(s => s.StateName == stateName);

            if (serviceState == null)
            {
                return null;
            }
            var data = new SelbeLix.WAP.Billing.Common.Contracts.Commvault.CommvaultLastUsageData(serviceState.LastUsageIdData);

            return data?.LastProcessedTime;
        }

        public DateTime? GetLastProcessedResourceUtilizationTime()
        {
            return Subscriptions
                .Where(s => !s.IsDeleted)
                .Min(s => s.LastProcessedResourceUtilizationTime);
        }

        public void SetExpiryDateForSubscription(ISubscriptionData subscription)
        {
            // PricingProfileId.Value throws if the subscription has no pricing profile.
            subscription.CommitmentExpiryDate = GetExpiryDateForSubscription(subscription.PricingProfileId.Value, subscription.CreatedTime);
        }

        public DateTime? GetExpiryDateForSubscription(int ppId, DateTime createdTime)
        {
            var pp = GetPricingProfileById(ppId);

            // A minimum commitment of 0 days means no commitment, so no expiry date is returned.
            if (pp.MinimumCommitmentDuration == 0)
                return null;

            return createdTime.AddDays(pp.MinimumCommitmentDuration);
        }

        public DateTime? GetExpiryDateForSubscriptionId(string subscriptionId)
        {
            var subscription = Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);

            // Assumes the subscription exists. The value is the stored CommitmentExpiryDate, not
            // one recalculated from the profile.
            return subscription.CommitmentExpiryDate;
        }

        /// <summary>
        /// Existing ids are handed to UpdateSubscription. UpdateSubscription calls back here only
        /// for missing ids, so the two cannot loop. New rows get a mapped state, UTC timestamps, a
        /// commitment expiry and an optional one-time fee.
        /// </summary>
        public ISubscriptionData AddSubscription(ISubscriptionData subscription)
        {
            var existingSubscription = Subscriptions.SingleOrDefault(i => i.SubscriptionId == subscription.SubscriptionId);
            if (existingSubscription != null)
            {
                return UpdateSubscription(subscription);
            }
            subscription.State = (int)MapResourceProviderSubscriptionState(subscription);
            subscription.CreatedTime = DateTime.UtcNow;
            subscription.UpdatedTime = DateTime.UtcNow;
            subscription.SuspendedTime = null;

            subscription.CommitmentExpiryDate = GetExpiryDateForSubscription(subscription.PricingProfileId.Value, subscription.CreatedTime);

            if (ShouldApplyOneTimeFeeForSubscription(subscription.PricingProfileId.Value))
            {
                subscription.ShouldApplyOneTimeFee = true;
                // The one-time fee flag stays in force until the last day of the month the
                // subscription was created in.
                subscription.OneTimeFeeExpiryDate = DateTimeExtensions.GetDateTimeForLastDayInThisMonth(DateTime.UtcNow);
            }

            // Returns the tracked entity created from the input, not the input object itself.
            var responseData = Subscriptions.Add(new Data.SubscriptionData(subscription));

            return responseData;
        }

        private bool ShouldApplyOneTimeFeeForSubscription(int pricingProfileId)
        { 
            var pp = GetPricingProfileById(pricingProfileId);
            if (pp.OneTimeFee > decimal.Zero)
                return true;

            return false;
        }

        /// <summary>
        /// Merges only the fields the request supplies. Empty strings, a null pricing profile and a
        /// non-positive LifeCycleState leave the stored values unchanged.
        /// </summary>
        public ISubscriptionData UpdateSubscription(ISubscriptionData subscription, bool shouldUpdateSubscriptionState = true)
        {
            var itemToUpdate = Subscriptions.SingleOrDefault(i => i.SubscriptionId == subscription.SubscriptionId);

            if (itemToUpdate == null)
            {
                return AddSubscription(subscription);
            }
            // When new subscrption info is POSTed in Management Service for a subscription Id, already sync-ed. 
            else
            {
                if (!string.IsNullOrEmpty(subscription.AdminId))
                {
                    itemToUpdate.AdminId = subscription.AdminId;
                }

                if (!string.IsNullOrEmpty(subscription.CoAdminIds))
                {
                    itemToUpdate.CoAdminIds = subscription.CoAdminIds;
                }

                if (!string.IsNullOrEmpty(subscription.LastErrorMessage))
                {
                    itemToUpdate.LastErrorMessage = subscription.LastErrorMessage;
                }

                //Dont want to to chage subscriptionName when its blank or null . onyl update if is available in request
                if (!string.IsNullOrEmpty(subscription.SubscriptionName))
                {
                    itemToUpdate.SubscriptionName = subscription.SubscriptionName;
                }

                if (subscription.PricingProfileId.HasValue)
                {
                    itemToUpdate.PricingProfileId = subscription.PricingProfileId;

                    // Expiry is recomputed from the stored CreatedTime, so changing the plan does
                    // not restart the commitment period.
                    itemToUpdate.CommitmentExpiryDate = GetExpiryDateForSubscription(subscription.PricingProfileId.Value, itemToUpdate.CreatedTime);

                    var pp = GetPricingProfileById(subscription.PricingProfileId.Value);
                    UpdateOneTimeFeeForSubscription(subscription.SubscriptionId, pp);
                }

                if (shouldUpdateSubscriptionState)
                {
                    var mappedState = MapResourceProviderSubscriptionState(subscription);
                    // A suspension already made by LowCreditChecker keeps its SuspendedBy and
                    // time; only other suspensions are recorded as Admin.
                    if (mappedState == SubscriptionState.Suspended && itemToUpdate.SuspendedBy != "LowCreditChecker")
                    {
                        itemToUpdate.State = (int)SubscriptionState.Suspended;
                        itemToUpdate.SuspendedBy = "Admin";
                        itemToUpdate.SuspendedTime = DateTime.UtcNow;

                        UpdateSubscriptionPropertiesIfApplicable(itemToUpdate.SubscriptionId, "ExpiryInDays");
                    }
                    else if (mappedState == SubscriptionState.Registered)
                    {
                        // Moving back to Registered clears the suspension details so a later
                        // suspension starts fresh.
                        itemToUpdate.SuspendedBy = string.Empty;
                        itemToUpdate.SuspendedTime = null;
                    }

                    // The mapped state is written in every case, including suspensions left to
                    // LowCreditChecker.
                    itemToUpdate.State = (int)mappedState;
                }

                if (subscription.LifeCycleState > 0)
                {
                    itemToUpdate.LifeCycleState = subscription.LifeCycleState;
                }
            }

            // Any update clears IsDeleted, so updating a soft-deleted subscription brings it back.
            itemToUpdate.IsDeleted = false;
            itemToUpdate.UpdatedTime = DateTime.UtcNow;//Set UpdateTime to curent time
            return itemToUpdate;
        }

        /// <summary>
        /// Calls AddMinimumMonthlyFeeForSubscription only when no subscription row exists yet; the
        /// subscription itself is not added here.
        /// </summary>
        public void AddSubscriptionInMMFTable(ISubscriptionData subscription)
        {
            var existingSubscription = Subscriptions.SingleOrDefault(i => i.SubscriptionId == subscription.SubscriptionId);

            // if subscription is not present in metered.Thus we need to add the subscription in metered.
            if (existingSubscription == null)
            {
                AddMinimumMonthlyFeeForSubscription(subscription.SubscriptionId);
            }
        }
    }

}

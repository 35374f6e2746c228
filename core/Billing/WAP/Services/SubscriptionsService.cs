/*
 * Manages billing subscriptions by combining a billing repository factory with the WAP admin
 * client. It creates, updates and deletes subscriptions together with their dependent records,
 * applies batches of quota changes, and filters which co-admin subscriptions a tenant may see.
 * Methods that touch billing data open their own repository from the factory and dispose it before
 * returning, so no repository state is shared between calls. Multi-step writes save after each
 * step. Admin-side lookups go through the static WAPAdminHelper, which the constructor initializes
 * from stored app settings only in a WAP build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.AdminManagement.DataContracts;
using State = SelbeLix.WAP.Billing.Common.Contracts.State;

namespace SelbeLix.Billing.WAP.Services
{
    public class SubscriptionsService : Contracts.ISubscriptionsService
    {
        /// <summary>
        /// Every repository in this class comes from this factory, and each one is disposed by the
        /// method that created it.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;
        public static readonly string LogSourceName = "SelbeLix.WAP.Billing.Core";
        readonly AdminManagementClient adminClient;

        public SubscriptionsService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
            // In builds other than WAP the constructor does no repository work and leaves
            // WAPAdminHelper as it is.
            if (BillingBuildConfigurationHelper.IsWap())
            {
                InitWAPAdminHelper();
            }
        }

        void InitWAPAdminHelper()
        {
            IList<IAppSettingData> appSettingItems;
            // The app settings are copied into a list before the repository is disposed, so the
            // settings reader never enumerates a query against a closed repository.
            using (var repo = _repositoryFactory.Create())
            {
                appSettingItems = repo.GetAppSettings().ToList();
            }
            WAPAdminHelper.InitWAPHelper(new CoreSettings(new WAP.Settings.SettingsReader(appSettingItems)));
        }

        public int GetActiveSubscriptionsCount()
        {
            using (var repo = CreateRepo())
            {
                return repo.GetActiveSubscriptionsCount();
            }
        }

        public IEnumerable<ISubscriptionData> GetSubscriptions(System.Linq.Expressions.Expression<Func<ISubscriptionData, bool>> filter)
        {
            using (var repo = CreateRepo())
            {
                // ToList runs the filtered query while the repository is still open; returning the
                // lazy sequence would enumerate it after disposal.
                return repo.GetSubscriptions(filter).ToList();
            }
        }

        public ISubscriptionData Add(ISubscriptionData subscription)
        {
            using (var repo = CreateRepo())
            {
                // This is read before AddSubscription so that it shows whether the id already
                // existed. Only a brand-new id triggers the notifications below.
                var oldSubscription = repo.GetSubscriptionById(subscription.SubscriptionId);
                var newSubscription = repo.AddSubscription(subscription);
                // The promo is keyed on the CreatedTime of the entity returned by AddSubscription,
                // not on the caller's object.
                repo.AddSubscriptionPromo(subscription.SubscriptionId, subscription.PricingProfileId, newSubscription.CreatedTime);
                // The subscription and its promo are saved first; the minimum monthly fee entry is
                // then added and saved in a separate step.
                repo.SaveChanges();

                repo.AddMinimumMonthlyFeeForSubscription(subscription.SubscriptionId);
                repo.SaveChanges();

                // Re-adding an id that already existed skips the new-subscription email and the
                // licence quota checks.
                if (oldSubscription == null)
                {
                    SubscriptionEmailNotificationHelper.SendNewSubscriptionEmailNotification(
                        subscription.SubscriptionId, repo);

                    var licenseEmailNotificationHelper = new LicenseEmailNotificationHelper(repo);

                    // Both licence quotas are checked after every new subscription, because a new
                    // subscription may count toward either limit.
                    licenseEmailNotificationHelper.SendEmailNotificationForConsumedQuota("MaxSubscriptions");
                    licenseEmailNotificationHelper.SendEmailNotificationForConsumedQuota("MaxVACSubscriptions");
                }

                return newSubscription;
            }
        }

        public int GetVacSubscriptionsCount()
        {
            using (var repo = _repositoryFactory.Create())
            {
                return repo.GetVacSubscriptionsCount();
            }
        }

        public ISubscriptionData Update(ISubscriptionData subscription)
        {
            using (var repo = CreateRepo())
            {
                var newSubscription = repo.UpdateSubscription(subscription, true);
                repo.SaveChanges();

                // The state is tested on the entity returned by UpdateSubscription, so the email
                // follows the stored result rather than the input.
                if (newSubscription.State == SelbeLix.WAP.Billing.Common.Contracts.State.Suspended)
                {
                    SubscriptionEmailNotificationHelper.SendSuspendedSubscriptionEmailMessage(
                        subscription.SubscriptionId, repo);
                }

                return newSubscription;
            }
        }

        public void DeleteSubscription(string subscriptionId)
        {
            // The cleanup runs in a fixed order: the subscription, then the user and payment
            // profiles where applicable, then the minimum monthly fee mark stamped with the
            // current UTC time, then exclusive credits, add-on refs and add-on requests. Each step
            // is saved on its own, so a failure partway through leaves the earlier steps
            // persisted.
            using (var repo = CreateRepo())
            {
                repo.DeleteSubscription(subscriptionId);
                repo.SaveChanges();
                repo.DeleteUserProfileAndPaymentProfileOfUserIfApplicable(subscriptionId);
                repo.SaveChanges();
                repo.MarkSubscriptionDeletedInMinimumMonthlyFee(subscriptionId, DateTime.UtcNow);
                repo.SaveChanges();
                repo.UpdateDeletedSubscriptionsInExclusiveCredits(subscriptionId);
                repo.SaveChanges();
                repo.DeleteAddOnRefsOfSubscription(subscriptionId);
                repo.SaveChanges();
                repo.DeleteAddOnRequestsOfSubscription(subscriptionId);
                repo.SaveChanges();
            }
        }

        public void AddOrUpdateSubscriptionProperties(string subscriptionId, DateTime createdTime)
        {
            // The WAP plan quotas are fetched before any repository is opened. A WAP failure
            // surfaces here as SelbeLixOpError, and a missing admin client yields an empty list.
            var serviceQuotas = GetSubQuotaSettings(subscriptionId).ToList();
            // When no quota entry carries the registered service name, FirstOrDefault yields null
            // and an empty settings list is passed on.
            var serviceQuotaSettings = serviceQuotas?.FirstOrDefault(c => c.ServiceName == Constants.RegisteredServiceName)?.Settings?.ToList() ?? new List<Microsoft.WindowsAzure.Server.Management.ServiceQuotaSetting>();

            using (var repo = CreateRepo())
            {
                repo.AddPlanSettingsToSubscriptionProperties(subscriptionId, serviceQuotaSettings, createdTime);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// Resolves the subscription to its plan id through the admin client, then returns that
        /// plan's service quotas.
        /// </summary>
        List<Microsoft.WindowsAzure.Server.Management.ServiceQuota> GetSubQuotaSettings(string subscriptionId)
        {
            try
            {
                // A missing helper or admin client produces an empty list instead of an error.
                var adminClient = WAPAdminHelper.GetWAPHelper()?.GetAdminClient() ?? null;
                if (adminClient == null)
                    return new List<Microsoft.WindowsAzure.Server.Management.ServiceQuota>();

                // The async admin calls are blocked on with Result, so any failure arrives wrapped
                // in an AggregateException and is turned into a SelbeLixOpError below.
                var adminSubscription = adminClient.GetSubscriptionAsync(subscriptionId).Result;
                var plan = adminClient.GetPlanAsync(adminSubscription.PlanId).Result;
                return plan.ServiceQuotas.ToList();
            }
            catch (Exception ex)
            {
                // The thrown error carries only ex.Message; the full exception text, including the
                // stack, goes only to the log.
                var errorMessage = "Error getting subscription " + subscriptionId + ". Error: " + ex.Message;
                var exceptionMessage = errorMessage + "\nException:\n" + ex.ToString();
                Log.WriteError(LogSourceName, exceptionMessage);
                throw new SelbeLix.WAP.Common.SelbeLixOpError(errorMessage);
            }
        }

        public void UpdatePromoDetailsForExistingSubscriptions(int id, PromotionDetails promotionDetails)
        {
            using (var repo = CreateRepo())
            {
                repo.UpdatePromoDetailsForExistingSubscriptions(id, promotionDetails);
            }
        }

        public bool IsAllowedToDeleteSubscription(string subscriptionId)
        {
            using (var repo = CreateRepo())
            {
                var sub = repo.GetSubscriptionById(subscriptionId);
                // Deletion is allowed when the subscription is unknown, has no commitment expiry,
                // or its expiry is already past. For example, an expiry one day ahead returns
                // false, and an expiry one day ago returns true.
                return sub == null || (sub.CommitmentExpiryDate == null || sub.CommitmentExpiryDate < DateTime.UtcNow);
            }
        }

        public QuotaUpdateResultBatch UpdateQuota(QuotaUpdateBatch quotaUpdateBatch)
        {
            // Both id lists start empty, so callers can read them even when the batch has no ids.
            var result = new QuotaUpdateResultBatch()
            {
                UpdatedSubscriptionIds = new List<string>(),
                FailedSubscriptionIds = new List<string>()
            };
            using (var repo = CreateRepo())
            {
                foreach (var subId in quotaUpdateBatch.SubscriptionIdsToUpdate)
                {
                    var subscription = repo.GetSubscriptionById(subId);
                    // With a null BaseQuota every id is reported as failed, even ids with no
                    // subscription. With a non-null BaseQuota, an unknown id lands in neither
                    // list. For example, with ids A and B where B is unknown, a null BaseQuota
                    // gives Failed = [A, B], and a set BaseQuota gives Updated = [A] and nothing
                    // failed.
                    if (quotaUpdateBatch.BaseQuota != null)
                    {
                        if (subscription != null)
                        {
                            var pricingProfileId = quotaUpdateBatch.BaseQuota.FirstOrDefault(x => x.Key == "PricingProfileId");
                            int profileId;
                            // A value such as "12" sets profile 12 and refreshes the plan name
                            // from WAP. A missing or non-numeric value keeps the stored profile
                            // and plan name.
                            if (pricingProfileId != null && int.TryParse(pricingProfileId.Value, out profileId))
                            {
                                var planName = GetWAPPlanNameForSubscription(subscription.SubscriptionId);
                                subscription.PricingProfileId = profileId;
                                subscription.PlanName = planName;
                            }
                            // This opens its own repository and saves the plan settings before
                            // this repository's update. If the WAP lookup throws, the exception
                            // escapes the loop and the remaining ids are not processed.
                            AddOrUpdateSubscriptionProperties(subscription.SubscriptionId, DateTime.UtcNow);
                            result.UpdatedSubscriptionIds.Add(subscription.SubscriptionId);
                            repo.UpdateSubscription(subscription, false);
                            repo.SaveChanges();
                            // Value requires a pricing profile id on the subscription, either
                            // stored or parsed above; a null one throws InvalidOperationException.
                            repo.UpdateMinimumMonthlyFeeForSubscription(subscription.SubscriptionId, subscription.PricingProfileId.Value);
                            repo.SaveChanges();
                            repo.AddSubscriptionInMMFTable(subscription);
                            repo.SaveChanges();
                        }
                    }
                    else
                    {
                        result.FailedSubscriptionIds.Add(subId);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Resolves the subscription to its plan id and returns that plan's display name.
        /// </summary>
        public string GetWAPPlanNameForSubscription(string subscriptionId)
        {
            try
            {
                // Unlike GetSubQuotaSettings, a missing helper or client is not tolerated here;
                // the resulting exception is logged and rethrown as SelbeLixOpError.
                var adminClient = WAPAdminHelper.GetWAPHelper().GetAdminClient();
                var adminSubscription = adminClient.GetSubscriptionAsync(subscriptionId).Result;
                var plan = adminClient.GetPlanAsync(adminSubscription.PlanId).Result;
                return plan.DisplayName;
            }
            catch (Exception ex)
            {
                var errorMessage = "Error getting plan name for the subscription " + subscriptionId + ". Error: "
                                   + ex.Message;
                var exceptionMessage = errorMessage + "\nException:\n" + ex.ToString();
                Log.WriteError(LogSourceName, exceptionMessage);
                throw new SelbeLix.WAP.Common.SelbeLixOpError(errorMessage);
            }
        }

        public bool ValidateQuota(QuotaUpdateBatch quotaUpdateBatch)
        {
            // BaseQuota must not be null, because FirstOrDefault throws ArgumentNullException on a
            // null source.
            var pricingProfileId = quotaUpdateBatch.BaseQuota.FirstOrDefault(qs => qs.Key == "PricingProfileId");
            if (pricingProfileId == null)
            {
                return false;
            }

            int profileId;
            // Valid only when the PricingProfileId entry parses as an int. For example, "12"
            // passes, while "abc" or an empty value fails. This is the same test UpdateQuota uses
            // before changing the profile.
            if (!int.TryParse(pricingProfileId.Value, out profileId))
            {
                return false;
            }

            return true;
        }

        private ISelbeLixBillingRepository CreateRepo()
        {
            return _repositoryFactory.Create();
        }

        public List<Microsoft.WindowsAzure.Server.Management.Subscription> GetUAndBCoAdminSubscriptions(string coAdminId)
        {
            return GetCoAdminSubscriptionsFromWap(coAdminId);
        }

        /// <summary>
        /// Static, so it is usable without a repository factory. Outside a WAP deployment it
        /// returns an empty list without calling WAP.
        /// </summary>
        public static List<Microsoft.WindowsAzure.Server.Management.Subscription> GetCoAdminSubscriptionsFromWap(string coAdminId)
        {
            if (!RPSettingsService.IsWapDeployment())
            {
                return new List<Microsoft.WindowsAzure.Server.Management.Subscription>();
            }

            try
            {
                var listSubscriptionsAsync = WAPAdminHelper.GetWAPHelper().GetClient().ListSubscriptionsAsync(coAdminId);
                listSubscriptionsAsync.Wait(TimeSpan.FromSeconds(10));
                // Keeps subscriptions that include the registered service and whose co-admin names
                // contain coAdminId. Subscriptions with null Services are dropped.
                return listSubscriptionsAsync.Result.Where(sub => sub.Services != null &&
                                   sub.Services.Any(s => s.Type == Constants.RegisteredServiceName)).Where(sub => IsUserACoAdmin(coAdminId, sub.CoAdminNames)).ToList();
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so the caller receives an empty list rather
                // than an exception.
                var exceptionMessage = string.Format("Exception when fetching subscription details from WAP.\nException:\n{0}", e.Message);
                var message = string.Format("{0}\nFull Exception:\n{1}", exceptionMessage, e);
                Log.WriteError("Subscriptions Service", message);
            }

            return new List<Microsoft.WindowsAzure.Server.Management.Subscription>();
        }

        static bool IsUserACoAdmin(string userId, IList<string> coAdminIds)
        {
            if (coAdminIds == null)
            {
                return false;
            }
            // Matching ignores case, so "ADMIN1" matches "admin1". A null co-admin list means no
            // match.
            return coAdminIds.Any(coAdminId => String.Equals(coAdminId, userId, StringComparison.InvariantCultureIgnoreCase));
        }

        public List<Microsoft.WindowsAzure.Server.Management.Subscription> GetEligibleCoAdminSubsForTenant(List<Microsoft.WindowsAzure.Server.Management.Subscription> coAdminSubs)
        {
            // When the feature setting allows it, or outside a WAP deployment, the input list is
            // returned unfiltered.
            if (ShowAllCoAdminSubsToTenant())
            {
                return coAdminSubs;
            }
            var subscriptions = new List<Microsoft.WindowsAzure.Server.Management.Subscription>();
            foreach (var subscription in coAdminSubs)
            {
                // Each subscription must include the registered service, or service is null and
                // the next line throws. Lists from GetCoAdminSubscriptionsFromWap meet this
                // because that method keeps only such subscriptions.
                var service = subscription.Services.FirstOrDefault(ser =>
                                                                   ser.Type ==
                                                                   Constants.RegisteredServiceName);
                // A subscription whose registered service has null base quota settings is
                // excluded. If settings exist, it stays when the display key is absent or its
                // value passes TryParseBool.
                if (service.BaseQuotaSettings != null)
                {
                    var displayScreenForCoAdmins =
                        service.BaseQuotaSettings.FirstOrDefault(qs => qs.Key == "DisplayUsageAndBillingTabForCoAdmins") ?? null;
                    if (displayScreenForCoAdmins == null || displayScreenForCoAdmins.Value.TryParseBool())
                    {
                        subscriptions.Add(subscription);
                    }
                }
            }
            return subscriptions;
        }

        public List<string> GetEligibleCoAdminSubIdsForTenant(List<string> coAdminSubIds)
        {
            if (ShowAllCoAdminSubsToTenant())
            {
                return coAdminSubIds;
            }
            var listOfSubscriptions = new List<string>();
            // This applies the same eligibility rule as GetEligibleCoAdminSubsForTenant, but each
            // id is fetched from WAP one at a time with a blocking Result. A failed lookup
            // propagates as an AggregateException.
            var adminClient = WAPAdminHelper.GetWAPHelper().GetAdminClient();
            foreach (var subscriptionId in coAdminSubIds)
            {
                var service = adminClient.GetSubscriptionAsync(subscriptionId).Result.Services.FirstOrDefault(ser => ser.Type == Constants.RegisteredServiceName);
                if (service.BaseQuotaSettings != null)
                {
                    var displayScreenForCoAdmins =
                        service.BaseQuotaSettings.FirstOrDefault(qs => qs.Key == "DisplayUsageAndBillingTabForCoAdmins") ?? null;
                    if (displayScreenForCoAdmins == null || displayScreenForCoAdmins.Value.TryParseBool())
                    {
                        listOfSubscriptions.Add(subscriptionId);
                    }
                }
            }
            return listOfSubscriptions;
        }

        private bool ShowAllCoAdminSubsToTenant()
        {
            using (var repo = CreateRepo())
            {
                var isWapDeployment = RPSettingsService.IsWapDeployment();
                var showAllCoAdminSubsSetting = repo.GetAppSetting("Features", "ShouldShowCoAdminSubscriptionsToTenants");
                // True when the setting is absent, when its value passes TryParseBool, or when
                // this is not a WAP deployment. Outside WAP, co-admin subscriptions are therefore
                // never filtered.
                return (showAllCoAdminSubsSetting == null || showAllCoAdminSubsSetting.Value.TryParseBool()) || !isWapDeployment;
            }
        }

        public void AddSubscriptionMapping(SubscriptionMapperIn subMapIn)
        {
            using (var repo = CreateRepo())
            {
                // The mapper repository wraps the same repository instance, so the SaveChanges on
                // the outer repository commits the mapper's change. The other mapping methods
                // below follow the same pattern.
                var subMappingService = new SelbeLix.WAP.Billing.Persistence.Sql.Repositories.SubscriptionMapperRepository(repo);
                subMappingService.AddSubscriptionMapping(subMapIn);
                repo.SaveChanges();
            }
        }

        public void AddExternalSubscriptionId(string externlSubscriptionId)
        {
            using (var repo = CreateRepo())
            {
                var subMappingService = new SelbeLix.WAP.Billing.Persistence.Sql.Repositories.SubscriptionMapperRepository(repo);
                subMappingService.AddExternalSubscriptionId(externlSubscriptionId);
                repo.SaveChanges();
            }
        }

        public void UpdateRegisteredSubscriptionId(SubscriptionMapperIn subMapIn)
        {
            using (var repo = CreateRepo())
            {
                var subMappingService = new SelbeLix.WAP.Billing.Persistence.Sql.Repositories.SubscriptionMapperRepository(repo);
                subMappingService.UpdateRegisteredSubscriptionId(subMapIn);
                repo.SaveChanges();
            }
        }

        public void DeleteSubscriptionMapping(int id)
        {
            using (var repo = CreateRepo())
            {
                var subMappingService = new SelbeLix.WAP.Billing.Persistence.Sql.Repositories.SubscriptionMapperRepository(repo);
                subMappingService.DeleteSubscriptionMapping(id);
                repo.SaveChanges();
            }
        }

        public SubscriptionMapperOut GetAllSubscriptionMappingOut()
        {
            using (var repo = CreateRepo())
            {
                var subMappingService = new SelbeLix.WAP.Billing.Persistence.Sql.Repositories.SubscriptionMapperRepository(repo);
                return subMappingService.GetAllSubscriptionMappingOut();
            }
        }

        public List<SubscriptionInfo> GetSubscriptionSummaryForMonth(BillingCyclePeriodInput billingCycle)
        {
            // Creating the repository straight from the factory is equivalent to CreateRepo.
            using (var repo = _repositoryFactory.Create())
            {
                return repo.GetSubscriptionSummaryForMonth(billingCycle);
            }
        }

        public List<AddOnSummaryOut> GetAddOnSummaryForMonth(BillingCyclePeriodInput billingCycle)
        {
            using (var repo = _repositoryFactory.Create())
            {
                return repo.GetAddOnSummaryForMonth(billingCycle);
            }
        }
    }
}

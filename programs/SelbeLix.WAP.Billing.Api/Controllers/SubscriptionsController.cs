/*
 * Handles subscription add, update and delete calls, plus reads of the subscription list, a single
 * subscription and a usage summary. Each write first maps the incoming WapSubscription to a
 * SubscriptionInfo and validates the id and licence quotas. It then copies the pricing profile id,
 * and outside WAP deployments the quota id, from the quota settings, and persists through a
 * subscriptions service created for that call. When the "IsInvokeSubscriptionCrudTemplates"
 * feature setting parses as true, each write also queues a deployment record into the operations
 * database, built from a JSON template file and the SMTP settings. The usage summary returns three
 * cost figures, or an empty list when a tenant-site request asks about another admin's
 * subscription.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Api.Global;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using SelbeLix.Billing.Operations;
using SelbeLix.Csp.Provider.Api;
using SelbeLix.Csp.Provider.PartnerCenter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Microsoft.WindowsAzure.Server.Management;
using WebAPI.OutputCache;
using SelbeLix.Billing.WAP;
using SelbeLix.Infra.Common;
using Uri = System.Uri;
using ServiceUsageSummary = SelbeLix.WAP.Billing.Common.WAPContracts.ServiceUsageSummary;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Infra.Operations.Common;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class SubscriptionsController : BillingCommonApiController
    {
        /// <summary>
        /// Used as the log source when a plan-name lookup fails in TryGetPlanName.
        /// </summary>
        public static readonly string LogSourceName = "SelbeLix.WAP.Billing.Core";

        /// <summary>
        /// Only TryGetPlanName uses this instance. The actions build a fresh service per call
        /// through RPSettingsService.
        /// </summary>
        private SubscriptionsService _subscriptionService = null;
        /// <summary>
        /// Only DeleteSubscription uses this, through a null-conditional call, so CSP cleanup is
        /// skipped when Init failed to build it.
        /// </summary>
        private ICspServiceProvider _cspServiceProvider = null;

        public SubscriptionsController()
        {
            Init();
        }

        /// <summary>
        /// Any exception is swallowed and leaves the fields null. If the subscriptions service
        /// throws, the CSP provider is never attempted, because both are built in one try block.
        /// </summary>
        private void Init()
        {
            try
            {
                if (_subscriptionService == null)
                {
                    _subscriptionService = new SubscriptionsService(RepoFactory);
                }

                if (_cspServiceProvider == null)
                {
                    _cspServiceProvider = new ManagedApiServiceProvider(RepoFactory, RepoFactory);
                }
            }
            catch (Exception) { }
        }

        [HttpGet]
        public List<ISubscriptionData> GetSubscriptionList()
        {
            var subscriptionsService = RPSettingsService.CreateSubscriptionsService(RepoFactory);
            var subscriptions = subscriptionsService.GetSubscriptions(null);
            return subscriptions.ToList();
        }

        [HttpGet]
        public ISubscriptionData GetSubscription(string id)
        {
            var subscriptionsService = RPSettingsService.CreateSubscriptionsService(RepoFactory);
            // Returns null when no stored subscription has this exact id.
            var subscriptions = subscriptionsService.GetSubscriptions(s => s.SubscriptionId == id);
            return subscriptions.FirstOrDefault();
        }

        [HttpPut]
        [InvalidateCacheOutput("ListBillingHistory", typeof(TenantOverviewController))]
        [InvalidateCacheOutput("ListOverview", typeof(TenantOverviewController))]
        public void UpdateSubscription(WapSubscription subscription)
        {
            var subscriptionsService = RPSettingsService.CreateSubscriptionsService(RepoFactory);

            var isWap = RPSettingsService.IsWapDeployment();
            // Plan-name lookup is off for updates, so PlanName is always null here.
            var subscriptionInfo = GetSubscriptionInfo(subscription, isUpdatePlanName: false);
            // Besides the id checks, this runs the licence quota checks with one extra
            // subscription counted, the same as on add.
            ValidateSubscriptionId(subscriptionInfo);
            SetPricingProfile(subscriptionInfo);
            if (!isWap)
            {
                SetQuotaId(subscriptionInfo);
            }

            // The stored state has to be read before Update overwrites it; otherwise the move into
            // Deleted below could not be detected.
            var oldSubscriptionState = GetSubscriptionState(subscription);
            var updatedSubscription = subscriptionsService.Update(subscriptionInfo);

            // Properties are stamped only on a transition into Deleted. For example, stored
            // Registered and incoming Deleted gets UtcNow, while a subscription already stored as
            // Deleted is not restamped.
            if (oldSubscriptionState != updatedSubscription.State && updatedSubscription.State == (int)SubscriptionStates.Delete)
            {
                subscriptionsService.AddOrUpdateSubscriptionProperties(updatedSubscription.SubscriptionId, DateTime.UtcNow);
            }

            // The pricing profile comes from the updated record, and 0 is used when it has none.
            // No WapSubscription is passed, so the template carries no quota settings.
            if (IsRunSubscriptionCrudTemplates())
                QueueSubscriptionCrudOperationTemplate(updatedSubscription.PricingProfileId.GetValueOrDefault(), "Update", updatedSubscription);
        }

        /// <summary>
        /// When no row exists, Registered is returned, so an update for an unknown id is compared
        /// against Registered.
        /// </summary>
        private int GetSubscriptionState(WapSubscription subscription)
        {
            using (var db = RepoFactory.Create())
            {
                var currentSubscription = db.GetSubscriptionById(subscription.SubscriptionId);
                return currentSubscription?.State ?? (int)SubscriptionStates.Default;

            }
        }

        [HttpPost]
        [InvalidateCacheOutput("ListBillingHistory", typeof(TenantOverviewController))]
        [InvalidateCacheOutput("ListOverview", typeof(TenantOverviewController))]
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(AdminLicenseController))]
        public void AddSubscription(WapSubscription subscription)
        {
            var isCheckQuotaId = true;

            var isWap = RPSettingsService.IsWapDeployment();
            // The initial true is overwritten. The flag is passed as isUpdatePlanName, so the plan
            // name is looked up only in WAP deployments.
            isCheckQuotaId = isWap;

            var subscriptionInfo = GetSubscriptionInfo(subscription, isCheckQuotaId);

            var subscriptionsService = RPSettingsService.CreateSubscriptionsService(RepoFactory);
            ValidateSubscriptionId(subscriptionInfo);

            // The returned id is reused for the template. It is 0 when the PricingProfileId
            // setting is missing or not an integer.
            var pricingProfileId = SetPricingProfile(subscriptionInfo);
            if (!isWap)
            {
                SetQuotaId(subscriptionInfo);
            }

            var addedSubscription = subscriptionsService.Add(subscriptionInfo);
            // In WAP deployments the properties are stamped with the stored creation time rather
            // than the current time.
            if (isWap)
            {
                subscriptionsService.AddOrUpdateSubscriptionProperties(addedSubscription.SubscriptionId, addedSubscription.CreatedTime);
            }

            // The original WapSubscription is passed so the template gets the quota settings and
            // the VAC check can read EnableVac.
            if (IsRunSubscriptionCrudTemplates())
                QueueSubscriptionCrudOperationTemplate(pricingProfileId, "Add", addedSubscription, subscription);
        }

        [HttpDelete]
        [InvalidateCacheOutput("ListBillingHistory", typeof(TenantOverviewController))]
        [InvalidateCacheOutput("ListOverview", typeof(TenantOverviewController))]
        public void DeleteSubscription(string id)
        {
            // An id with no stored subscription makes the call do nothing and return without
            // error.
            ISubscriptionData subscriptionInfo = null;
            using (var db = RepoFactory.Create())
            {
                subscriptionInfo = db.GetSubscriptionById(id);
                if (subscriptionInfo != null)
                {
                    // The template is queued before the row is deleted, while its admin, name and
                    // state can still be read. For a delete, VAC is chosen only by an existing
                    // VacService property.
                    if (IsRunSubscriptionCrudTemplates())
                        QueueSubscriptionCrudOperationTemplate(subscriptionInfo.PricingProfileId.GetValueOrDefault(), "Delete", subscriptionInfo);
                    var subscriptionsService = RPSettingsService.CreateSubscriptionsService(RepoFactory);
                    subscriptionsService.DeleteSubscription(id);
                    _cspServiceProvider?.DeleteCustomerProfilesForSubscription(id);
                    // The notification uses the same open context, so it runs before the using
                    // block disposes it.
                    SubscriptionEmailNotificationHelper.SendDeleteSubscriptionEmailNotification(id, db);
                }
            }
        }

        /// <summary>
        /// Checks run in order: an empty or whitespace id gives 400, a non-GUID id such as "abc"
        /// gives 400 with the id in the message, and only then are the licence quotas checked.
        /// </summary>
        private void ValidateSubscriptionId(SubscriptionInfo subscription)
        {
            if (subscription == null || (string.IsNullOrWhiteSpace(subscription?.SubscriptionId)))
            {
                throw Utility.ThrowResponseException(Request, HttpStatusCode.BadRequest, ErrorMessages.EmptySubscription);
            }

            if (!Guid.TryParse(subscription.SubscriptionId, out Guid result))
            {
                var errorMessage = string.Format(CultureInfo.CurrentCulture, ErrorMessages.InvalidSubscriptionFormat, subscription.SubscriptionId);
                throw Utility.ThrowResponseException(Request, HttpStatusCode.BadRequest, errorMessage);
            }

            var subscriptionService = RPSettingsService.CreateSubscriptionsService(RepoFactory);
            ValidateSubscriptionLicenseQuota(subscriptionService);
            ValidateVacSubscriptionLicenseQuota(subscription, subscriptionService);
        }

        /// <summary>
        /// The active count plus the extra subscriptions is handed to the licence manager. For
        /// example, 9 active subscriptions with the default of 1 checks 10.
        /// </summary>
        private void ValidateSubscriptionLicenseQuota(SubscriptionsService ss, int additionalSubscripions = 1)
        {
            var checkAllSubscriptionsQuota = ss.GetActiveSubscriptionsCount() + additionalSubscripions;
            WAP.Billing.Common.License.BillingLicenseManager.CheckAllSubscriptionsQuota(checkAllSubscriptionsQuota);
        }

        private void ValidateVacSubscriptionLicenseQuota(SubscriptionInfo subscription, SubscriptionsService ss)
        {
            // A missing EnableVac key gives null, which the ?? turns into false, so no VAC quota
            // check runs.
            var isEnableVac = GetPlanSettingValue(subscription.QuotaSettings, "EnableVac")?.TryParseBool(false) ?? false;
            if (isEnableVac)
            {
                // The current VAC subscription count plus the new one, checked against the VAC
                // quota.
                var checkAllSubscriptionsQuota = ss.GetVacSubscriptionsCount() + 1;
                WAP.Billing.Common.License.BillingLicenseManager.CheckVacSubscriptionsQuota(checkAllSubscriptionsQuota);
            }
        }

        [HttpGet]
        public ServiceUsageSummary UsageSummary(string id)
        {
            // HttpHeaders.GetValues throws InvalidOperationException when the header is absent, so
            // both the principal and Referer headers are required.
            string adminIdPrincipal = Uri.UnescapeDataString(Request.Headers.GetValues("x-ms-principal-id").FirstOrDefault());
            var refererOrfeBaseUrl = Request.Headers.GetValues("Referer").FirstOrDefault();

            using (var db = GetBillingDbContext())
            {
                ISubscriptionData subscription = db.GetSubscriptionById(id);

                var summary = new ServiceUsageSummary()
                {
                    ServiceName = "SelbeLixBilling",
                    ServiceDisplayName = "SelbeLix Billing",
                    RetrievedSuccessfully = true,
                    Usages = new List<Usage>(),
                };

                // With no stored endpoint setting the value is an empty string, and Contains("")
                // is true, so every referer then skips the ownership check.
                var adminShowSettings = db.GetAppSetting("Core", "WAPAdminEndpointUrl");
                var wapAdminEndpoint = adminShowSettings?.Value ?? string.Empty;
                // Requests from the admin endpoint see any subscription. Others must match AdminId
                // exactly and case-sensitively, so a co-admin gets the empty summary.
                if (!refererOrfeBaseUrl.Contains(wapAdminEndpoint))
                {
                    if (!adminIdPrincipal.Equals(subscription.AdminId))
                    {
                        // A request coming from the tenant site for another admin's subscription
                        // should not query the usage data.
                        return summary;
                    }
                }

                // The summary is computed for the owning admin with an empty credits list, whoever
                // made the request.
                BillingSubscriptionUsageSummary usageSummary = db.GetCurrentSubscriptionSummary(subscription,
                    subscription.GetPricingProfile(), new List<UserCreditsInfo>(), subscription.AdminId);

                // These defaults of zero and an empty currency symbol are reported when no summary
                // exists.
                long totalCost = 0;
                long billableCost = 0;
                long totalIncludedCredits = 0;
                string currencySymbol = "";


                if (usageSummary != null)
                {
                    // The cast to long drops any fractional part, so a cost of 12.99 is reported
                    // as 12.
                    totalCost = (long)usageSummary.TotalCost;
                    billableCost = (long)usageSummary.BillableCostOnUI;
                    totalIncludedCredits = (long)usageSummary.TotalIncludedOfferCredits;
                    currencySymbol = usageSummary.ISOCurrencySymbol;
                }

                // All three usages share the "Cost" group and the summary's currency symbol.
                summary.Usages.Add(new Usage()
                {
                    CurrentValue = totalCost,
                    DisplayName = "Total Cost (before Credits)",
                    GroupDisplayName = "Cost",
                    UnitDisplayName = currencySymbol,
                    Limit = -1
                });
                summary.Usages.Add(new Usage()
                {
                    CurrentValue = billableCost,
                    DisplayName = "Billable Cost",
                    GroupDisplayName = "Cost",
                    UnitDisplayName = currencySymbol,
                    Limit = -1
                });
                summary.Usages.Add(new Usage()
                {
                    CurrentValue = totalIncludedCredits,
                    DisplayName = "Subscription Credits",
                    GroupDisplayName = "Cost",
                    UnitDisplayName = currencySymbol,
                    Limit = -1
                });
                return summary;
            }
        }


        /// <summary>
        /// Co-admin ids are joined with commas, so ["a","b"] becomes "a,b", and a null list stays
        /// null.
        /// </summary>
        private SubscriptionInfo GetSubscriptionInfo(WapSubscription subscription, bool isUpdatePlanName = true)
        {
            var planName = isUpdatePlanName ? TryGetPlanName(subscription.SubscriptionId) : null;
            var coAdmins = subscription.CoAdminIds != null ? string.Join(",", subscription.CoAdminIds) : null;

            return new SubscriptionInfo()
            {
                AdminId = subscription.AdminId,
                CoAdminIds = coAdmins,
                LastErrorMessage = subscription.LastErrorMessage,
                LifeCycleState = subscription.LifeCycleState,
                QuotaSettings = subscription.QuotaSettings,
                State = subscription.State,
                SubscriptionId = subscription.SubscriptionId,
                SubscriptionName = subscription.SubscriptionName,
                ExtensionData = subscription.ExtensionData,
                PlanName = planName,
            };
        }

        /// <summary>
        /// Any failure, including a null service left by Init, is logged and yields null, so the
        /// add continues without a plan name.
        /// </summary>
        private string TryGetPlanName(string subscriptionId)
        {
            try
            {
                return _subscriptionService.GetWAPPlanNameForSubscription(subscriptionId);
            }
            catch (Exception ex)
            {
                var errorMessage = $"{GetType().Name}.GetSubscriptionInfo: " +
                                   $"Error getting Plan Name of SubscriptionId: {subscriptionId}\n" +
                                   $"Exception:\n{ex}";

                Log.WriteError(LogSourceName, errorMessage);
            }
            return null;
        }

        /// <summary>
        /// Queues subscription crud operation templates to 
        /// appropriate work queue, based on serice plan.
        /// </summary>
        /// <param name="pricingProfileId"></param>
        /// <param name="subscriptionOperation"></param>
        /// <param name="added"></param>
        /// <param name="wapSubscription"></param>
        private void QueueSubscriptionCrudOperationTemplate(int pricingProfileId, string subscriptionOperation, ISubscriptionData added, WapSubscription wapSubscription = null)
        {
            // Folder names searched relative to the application base directory.
            var preferredBinLocations = new[] { "Templates", "bin\\Templates" };
            var executableLocation = AppDomain.CurrentDomain.BaseDirectory;
            // For example, "Add" with profile 5 looks for "AddSubscriptionTemplate.json" with plan
            // name "5".
            var templateFileName = subscriptionOperation.ToString() + "SubscriptionTemplate.json";
            var planName = pricingProfileId.ToString();

            // For VAC tenants the file becomes, for example, "AddVacTenantTemplate.json" and no
            // plan name is passed.
            if (IsVacServiceEnabled(wapSubscription, added.SubscriptionId, subscriptionOperation))
            {
                templateFileName = subscriptionOperation.ToString() + "VacTenantTemplate.json";
                planName = null;
            }

            var template = Utils.GetOperationTemplateFromFile(templateFileName, executableLocation, preferredBinLocations, planName);

            // When no template is found, the record is still queued, but with no file name or plan
            // name.
            if (template == null)
            {
                templateFileName = null;
                planName = null;
            }

            // Quota settings are set only when a WapSubscription is given, which only
            // AddSubscription does. ToDictionary throws ArgumentException if two settings share a
            // key.
            var SubscriptionOperationTemplate = new SubscriptionCrudTemplate(planName, templateFileName)
            {
                AdminId = added.AdminId,
                SubscriptionName = added.SubscriptionName,
                SubscriptionId = added.SubscriptionId,
                SubscriptionOperation = subscriptionOperation,
                CoAdminIds = added.CoAdminIds,
                LifeCycleState = added.LifeCycleState,
                PricingProfileId = pricingProfileId,
                State = added.State,
                QuotaSettings = wapSubscription?.QuotaSettings?.ToDictionary(k => k.Key, v => v.Value)
            };

            // SMTP settings are copied into the record, and mail is addressed to the
            // subscription's admin.
            var notificationsSettings = GetNotificationsSettings();
            SubscriptionOperationTemplate.EmailFrom = notificationsSettings.SMTPUser;
            SubscriptionOperationTemplate.EmailTo = added.AdminId;
            SubscriptionOperationTemplate.SmtpServer = notificationsSettings.SMTPHost;
            SubscriptionOperationTemplate.SmtpPassword = notificationsSettings.SMTPPassword;
            SubscriptionOperationTemplate.SmtpPort = notificationsSettings.SMTPPort;
            SubscriptionOperationTemplate.EnableSsl = notificationsSettings.SMTPIsSSL;

            var operationData = new DeploymentData(SubscriptionOperationTemplate.GetDeploymentData());

            // The cast throws InvalidCastException unless the factory also implements
            // IOperationsDBContextFactory. The record is saved in its own context.
            using (var context = ((IOperationsDBContextFactory)RepoFactory).Create())
            {
                context.Deployments.Add(operationData);
                context.SaveChanges();
            }
        }

        private NotificationsSettings GetNotificationsSettings()
        {
            using (var repo = RepoFactory.Create())
            {
                // The settings are materialised before the repository is disposed at the end of
                // the using block.
                var appSettings = repo.GetAppSettings().ToList();

                return new NotificationsSettings(new SelbeLix.Billing.WAP.Settings.SettingsReader(appSettings));
            }
        }

        /// <summary>
        /// Returns false when the setting is missing or does not parse. bool.TryParse accepts
        /// "true" in any letter case.
        /// </summary>
        private bool IsRunSubscriptionCrudTemplates()
        {
            bool flag = false;
            using (var repo = RepoFactory.Create())
            {
                var setting = repo.GetAppSetting("Features", "IsInvokeSubscriptionCrudTemplates");
                if (setting != null)
                {
                    bool.TryParse(setting.Value, out flag);
                }
            }
            return flag;
        }

        /// <summary>
        /// For "Add", this returns true only when no VacService property exists yet and EnableVac
        /// parses as true. For other operations, it returns true exactly when that property exists.
        /// </summary>
        private bool IsVacServiceEnabled(WapSubscription subscription, string subscriptionId, string subOperation)
        {
            var isAddSubscription = subOperation.Equals("Add");
            using (var repo = RepoFactory.Create())
            {
                var vacProperty = repo.GetSubscriptionProperties(s => s.SubscriptionId == subscriptionId && s.Key == "VacService").FirstOrDefault();
                if (isAddSubscription)
                {
                    if (vacProperty == null)
                    {
                        return GetPlanSettingValue(subscription.QuotaSettings, "EnableVac")?.TryParseBool(false) ?? false;
                    }
                    return false;
                }
                return vacProperty != null;
            }
        }

        /// <summary>
        /// A null list gives an empty string, and a missing key gives null.
        /// </summary>
        private static string GetPlanSettingValue(List<QuotaSetting> quotaSettings, string settingName)
        {
            if (quotaSettings == null) return string.Empty;
            return quotaSettings.FirstOrDefault(s => s.Key == settingName)?.Value;
        }

        /// <summary>
        /// A missing setting returns false. An unparsable value makes TryParse set flag to false,
        /// so the method returns true.
        /// </summary>
        private bool IsHideUsageInMyAccountSubscriptionSummary()
        {
            bool flag = true;
            using (var repo = RepoFactory.Create())
            {
                var setting = repo.GetAppSetting("Features", "ShouldShowCoAdminSubscriptionsToTenants");
                if (setting != null)
                {
                    bool.TryParse(setting.Value, out flag);
                }
            }
            return !flag;
        }

        /// <summary>
        /// PricingProfileId is set only when the setting parses. For example, "7" sets and returns
        /// 7, while "abc" returns 0 and leaves the field unchanged.
        /// </summary>
        private static int SetPricingProfile(SubscriptionInfo subscription)
        {
            if (subscription.QuotaSettings == null)
            {
                return 0;
            }

            var planIdSetting = subscription.QuotaSettings.FirstOrDefault(x => x.Key == "PricingProfileId");
            var planId = 0;

            if (planIdSetting != null && int.TryParse(planIdSetting.Value, out planId))
            {
                subscription.PricingProfileId = planId;
            }

            return planId;
        }

        /// <summary>
        /// Same rule as SetPricingProfile, but for the "QuotaId" key and the QuotaId field.
        /// </summary>
        private static int SetQuotaId(SubscriptionInfo subscription)
        {
            if (subscription.QuotaSettings == null)
            {
                return 0;
            }

            var quotaIdSetting = subscription.QuotaSettings.FirstOrDefault(x => x.Key == "QuotaId");
            var planId = 0;

            if (quotaIdSetting != null && int.TryParse(quotaIdSetting.Value, out planId))
            {
                subscription.QuotaId = planId;
            }

            return planId;
        }
    }
}

using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Common
{
    using System.Linq.Expressions;
    using SelbeLix.WAP.Billing.Common.Agent;
    using SelbeLix.WAP.Billing.Common.Alerts;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.Contracts.Repository;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.Payment.Contracts.Interfaces;

    using Microsoft.WindowsAzure.Server.Management;

    /// <summary>
    /// Single data store contract for billing; it also inherits the pricing, usage, agent, credits,
    /// alerts and tenant profile contracts, so an implementation must satisfy all of them.
    /// Disposable, so each instance from the factory should be disposed by whoever created it.
    /// </summary>
    public interface ISelbeLixBillingRepository : IDisposable, IBasePricingMappingRepository, IRepository, IPricingRepository, IUsageRepository, IStateManagerPersistenceProvider, IAgentRepository, IUsageCreditsRepository, IUsageAlertsAndNotifiationsRepository, ITenantProfileRepository
    {
        #region Public Properties

        /// <summary>
        /// Retrieves the database name this instance is connected to. 
        /// </summary>
        /// <returns>String containing the database name.</returns>
        string GetDbKey();

        /// <summary>
        /// Connection setting this instance works against; settable, so callers may point an
        /// instance at another database after creation.
        /// </summary>
        DatabaseSetting DbSetting { get; set; }

        #endregion

        #region Subscription

        /// <summary>
        /// When includePricingProfile is false the pricing profile of each returned subscription
        /// may not be loaded, so callers reading it must pass true.
        /// </summary>
        IEnumerable<ISubscriptionData> GetAllSubscriptionsForMonth(DateTime month, bool includePricingProfile);
        /// <summary>
        /// coAdminSubIds widens the lookup beyond the user's own subscriptions to those the user
        /// co-administers.
        /// </summary>
        IEnumerable<BillingCyclePeriod> GetBillingCyclesForUser(string userId, List<string> coAdminSubIds);
        List<SubscriptionInfo> GetSubscriptionSummaryForMonth(BillingCyclePeriodInput billingCycle);

        #endregion

        /// <summary>
        /// Both an ISO currency code and a currency value are stored with each daily cost, so
        /// callers must pass them consistently for the same currency.
        /// </summary>
        void AddBillingDailyCostData(DateTime startTime, DateTime endTime, decimal dailyCost, string isoCurrency, string currency);

        #region Tenant Profile

        /// <summary>
        /// subscriptionIds defaults to null; callers use null to mean no subscription filter.
        /// </summary>
        TenantAzureStackQuotaFilterOut GetTenantFiltersForAzureStackQuota(List<string> subscriptionIds = null);

        AdminAzureStackQuotaFilterOut GetFiltersForAzureStackQuota();

        IEnumerable<BillingResourceDailySummary> GetBillingResourceDailySummary(string subscriptionId, DateTime from, DateTime to);

        List<ResourceCountOut> GetAzureStackResourceCountForSubscriptions(DateTime from, DateTime to);

        #endregion

        #region Payment Profile
        ICreditCardPaymentMethod AddCreditCardPaymentMethod(ICreditCardPaymentMethod paymentMethod);

        void AddOrUpdateSubscriptionPromo(String subscriptionId, PromotionDetails promotionDetails, DateTime updatedTime);

        IPaymentGatewayConnectionData AddPaymentGatewayConnection(IPaymentGatewayConnectionData paymentGatewayConnectionData);

        IPaymentTransaction AddPaymentTransaction(IPaymentTransaction paymentTransaction);

        ITenantPaymentData AddTenantPayment(ITenantPaymentData tenantPayment);

        ITenantPaymentProfileData AddTenantPaymentProfile(ITenantPaymentProfileData tenantPaymentProfile);

        void CreateAppSettingIfNotExists(string group, string key, string value, bool isEncrypted = false);

        void DeleteAddOnByInstanceId(string subscriptionId, string addOnInstanceId);

        void DeleteAddOnRequestByInstanceId(string subscriptionId, string addOnInstanceId);

        void DeleteBillingProviderUserProduct(int id);

        void DeleteCreditCardPaymentMethod(long id);

        void DeletePaymentGatewayConnection(long id);

        void DeletePaymentMethod(long id);

        void DeleteTenantPaymentProfile(long tenantBasicProfileId);

        void DeleteTenantPayments(long paymentProfileId);

        bool DoesCustomerProfileExistForSubscription(string customerProfileId, string subscriptionId);

        /// <summary>
        /// Retrieves a alert rule definition by id.
        /// </summary>
        /// <param name="id">Alert def id.</param>
        /// <returns>Alert rule def if found else null.</returns>
        IAlertRuleData GetAlertRuleDef(long id);

        IEnumerable<ICreditCardPaymentMethod> GetCreditCardPaymentMethods();

        IEnumerable<string> GetCsvColumnOrder(bool isOverallUsage);

        string GetCustomerDomain(string customerProfileId);

        IEnumerable<IDashboardDailyCostSummary> GetDailyCostSummaryForDay(DateTime date);

        string GetDefaultCspCustomerDomainSuffix();

        DefaultCsvSettingsOut GetDefaultCsvSettings();

        DateTime? GetEarliestDateInBillingHistory();

        DateTime? GetEarliestDateInBillingHistory(string subscriptionId);

        DateTime? GetEarliestDateOfUserSubscription(string adminId);

        DateTime? GetEarliestSubscriptionCreatedDate();

        List<string> GetExistingOfferIdsForWapSubscription(string subscriptionId);

        /// <summary>
        /// ppId is a pricing profile id; the expiry is derived from that profile and the creation
        /// time, and null means no expiry applies.
        /// </summary>
        DateTime? GetExpiryDateForSubscription(int ppId, DateTime createdTime);

        /// <summary>
        /// maxRetryCount bounds which requests count as failed, so the same value should be used
        /// here and in the pending count.
        /// </summary>
        int GetFailedAddOnRequestsCount(string addOnId, string subscriptionId, int maxRetryCount);

        string GetAddOnName(string subscriptionId, string addOnId);

        void DeleteAddOnRequestsOfSubscription(string subscriptionId);

        bool GetGlobalTaxSetting();

        bool GetInvoiceLineItemSettingForTaxNotApplicable();

        /// <summary>
        /// Retrieves the date since which the csp license data is available.
        /// </summary>
        /// <returns>Start date</returns>
        DateTime? GetLastProcessedCspLicenseTime();

        DateTime? GetLastProcessedCommvaultBackupJobTime(string stateName);

        DateTime? GetLastProcessedResourceUtilizationTime();

        DateTime? GetLastProcessedDailySummaryTime();

        decimal GetMaxHourlyUnitPriceAllowedSetting();

        decimal GetMaxMonthlyUnitPriceAllowedSetting();

        /// <summary>
        /// Retrieves the currency wise minimum fee for the subscription depending on the pricing profile.
        /// If output is negative then it is subscription credit or else exclusive subscription credits.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <returns>Currency wise list</returns>
        decimal GetMinimumMonthlyFeeForSubscription(string subscriptionId, DateTime BillingCycle);

        /// <summary>
        /// Retrieves the subscription minimum monthly fee match based on the filter.
        /// </summary>
        /// <param name="filter">Filter expression.</param>
        /// <returns>Subscription minimum monthly fee row</returns>
        ISubscriptionMinimumMonthlyFeeData GetMinimumMonthlyFeeForSubscription(Expression<Func<ISubscriptionMinimumMonthlyFeeData, bool>> filter);

        /// <summary>
        /// Returns the most recently processed minimum fee row, which processing can use as its
        /// resume point.
        /// </summary>
        ISubscriptionMinimumMonthlyFeeData GetLastProcessedMinimumMonthlyFeeForSubscription();

        /// <summary>
        /// Gets list containing fixed fee item for current month's addons.
        /// </summary>
        BillingResourceDailySummary GetMinimumMonthlyFeeItemList(string subscriptionId, DateTime month);

        IPaymentGatewayConnectionData GetPaymentGatewayConnectionById(long id);

        IPaymentGatewayConnectionData GetPaymentGatewayConnectionByName(string name);

        IEnumerable<IPaymentGatewayConnectionData> GetPaymentGatewayConnections();

        IPaymentMethod GetPaymentMethodById(long id);

        IEnumerable<IPaymentMethod> GetPaymentMethods();

        IPaymentTransaction GetPaymentTransactionById(long id);

        /// <summary>
        /// Returned as IQueryable so callers can filter and page on the store side before items are
        /// loaded.
        /// </summary>
        IQueryable<IPaymentTransaction> GetPaymentTransactions();

        /// <summary>
        /// Uses the same maxRetryCount rule as the failed count, so a request falls in one count or
        /// the other by retry number.
        /// </summary>
        int GetPendingAddOnRequestsCount(string addOnId, string subscriptionId, int maxRetryCount);

        IPricingProfileData GetPricingProfileBySubscriptionId(string subscriptionId);

        int GetProvisionedAddOnsCount(string addOnId, string subscriptionId);

        List<BillingAddOnResourceSummary> GetSubscriptionAddOnFixedFeeForSubscription(string subscriptionId, DateTime month);

        List<BillingResourceDailySummary> GetSubscriptionAddOnSummary(string subscriptionId, DateTime from, DateTime to);

        ITenantPaymentData GetTenantPaymentById(long id);

        ITenantPaymentProfileData GetTenantPaymentProfileByBasicProfileId(long basicProfileId);

        ITenantPaymentProfileData GetTenantPaymentProfileById(long id);

        IQueryable<ITenantPaymentProfileData> GetTenantPaymentProfiles();

        IEnumerable<ITenantPaymentData> GetTenantPayments();

        /// <summary>
        /// Retrieves the minimum monthly payment for a given subscription's pricing profile.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <returns>Monthly minimum fee of user.</returns>
        CostPerCurrency GetUserMinimumMonthlyFee(string subscriptionId, DateTime end);

        string GetWapSubscriptionIdForCustomer(string customerTenantId);

        bool HasCustomerProfile(string subscriptionId, string userId);

        bool IsAddOnInstancePresent(string subscriptionId, string addOnId, string addOnInstanceId);

        bool IsInvoiceGeneratedForSubscription(string subscriptionId, DateTime invoiceStartTime, DateTime invoiceEndTime);

        bool IsUsageTrackerEnabled();

        bool IsUserAllowedToDeleteCustomerProfile(string subscriptionId, string userId);

        void MarkCustomerProfileAsDeleted(string customerTenantId);

        IAzurePackSubscriptionData UpdateBillingProviderUserProduct(IAzurePackSubscriptionData input);

        ICreditCardPaymentMethod UpdateCreditCardPaymentMethod(ICreditCardPaymentMethod paymentMethod);

        void UpdateLicenseLog(string customerId);

        /// <summary>
        /// Recomputes the subscription's minimum fee from the given pricing profile id, so call it
        /// after the profile changes.
        /// </summary>
        void UpdateMinimumMonthlyFeeForSubscription(string subscriptionId, int pricingProfileId);

        IPaymentGatewayConnectionData UpdatePaymentGatewayConnection(IPaymentGatewayConnectionData paymentGatewayConnectionData);

        ITenantPaymentData UpdateTenantPayment(ITenantPaymentData tenantPaymentProfile);

        ITenantPaymentProfileData UpdateTenantPaymentProfile(ITenantPaymentProfileData tenantPaymentProfile);

        void UpdateTransaction(IPaymentTransaction paymentTransaction);

        /// <summary>
        /// Updates the timestamp at which the repository last attempted to upload usage data 
        /// to the configured usage tracker endpoint.
        /// </summary>
        /// <param name="timestamp">Timestamp in UTC.</param>
        void UpdateUsageTrackerLastUploadAttemptedTimestamp(DateTime timestamp);

        DateTime UsageTrackerLastUploadAttemptedTimestamp();

        TimeSpan UsageTrackerUploadInterval();

        string UsageTrackerUrl();

        #endregion
        /// <summary>
        /// messageF is a format string filled from args, so braces in literal text must be escaped.
        /// </summary>
        void WriteLog(string componentId, LogLevel logLevel, string messageF, params object[] args);

        int GetPricingProfilesCount();

        int GetAlertRulesCount();

        /// <summary>
        /// Initialize must run before other calls; check IsFullyInitialized and
        /// InitializationErrorMessage afterwards because the return value alone does not give the
        /// reason.
        /// </summary>
        bool IsFullyInitialized { get; }
        bool DoesDBRequireUpgrade { get; }
        string InitializationErrorMessage { get; }
        /// <summary>
        /// isAutoMigrate allows schema upgrade when DoesDBRequireUpgrade is true; isSeedData
        /// controls inserting seed data.
        /// </summary>
        bool Initialize(bool isAutoMigrate, bool isSeedData);

        #region Admin Dashboard

        /// <summary>
        /// reportCount caps how many top entries are returned.
        /// </summary>
        IEnumerable<IBillingMonthlyResourceSummary> GetTopDiskUsedVM(BillingCyclePeriodInput billingCycle, int reportCount);

        IEnumerable<IBillingMonthlyResourceSummary> GetTopUsageByResourceType(BillingCyclePeriodInput billingCycle, string providerName, string resourceName, string resourceType, int reportCount);

        IEnumerable<IBillingMonthlyResourceSummary> GetTopNicUsage(BillingCyclePeriodInput billingCycle, int reportCount);

        #endregion

        /// <summary>
        /// Retrieves the list of application settings.
        /// </summary>
        /// <returns>List of application settings.</returns>
        IEnumerable<IAppSettingData> GetAppSettings();

        /// <summary>
        /// Retrieves the list of application setting groups.
        /// </summary>
        /// <returns>List of application setting group names.</returns>
        IEnumerable<string> GetAppSettingsGroups();

        /// <summary>
        /// Retrieves all settings for the given group.
        /// </summary>
        /// <param name="settingsGroup">Settings group.</param>
        /// <returns>List of setting objects.</returns>
        IEnumerable<IAppSettingData> GetAppSettings(string settingsGroup);

        /// <summary>
        /// Retrieves the group setting for the given settings group and key.
        /// </summary>
        /// <param name="settingsGroup">Settings group.</param>
        /// <param name="key">Settings key.</param>
        /// <returns>Setting object.</returns>
        IAppSettingData GetAppSetting(string settingsGroup, string key);

        /// <summary>
        /// Adds a new setting to the app settings.
        /// </summary>
        /// <param name="setting">Setting object.</param>
        void AddAppSetting(IAppSettingData setting);

        MFAParams GetMFASettings();

        /// <summary>
        /// Adds or updates an app setting.
        /// </summary>
        /// <param name="setting">App setting to be added or updated.</param>
        void AddOrUpdateAppSetting(IAppSettingData setting);

        IWapServerInfoOut GetWapServerInfo();

        /// <summary>
        /// Retrieves the Vac settings like Vac API, backupInterval, AnchorDate
        /// </summary>
        Dictionary<string, string> GetVacSettings();

        /// <summary>
        /// Retrieves the Publishable Key and Secret Key and IsUsedTestStripeKey settings.
        /// </summary>
        Dictionary<string, string> GetStripeSettings();

        IEnumerable<string> GetCsvColumnOrderForInvoice();

        Dictionary<long, List<CostEstimateOut>> CalculateCostEstimate(List<UsageRecordIn> input);

        /// <summary>
        /// providerName and serviceType default to null, which leaves them out of the match.
        /// </summary>
        bool IsMrpEnabled(string subscriptionId, List<string> meterNameList, string providerName = null, string serviceType = null);

        DateTime GetCurrentMonth();

        DateTime GetNextBillingCycle();

        /// <summary>
        /// Gets the current hour in UTC.
        /// </summary>
        DateTime GetNextHour();

        /// <summary>
        /// max defaults to 24, so at most two years of months are listed even when earliestDate is
        /// older.
        /// </summary>
        List<DateTime> GetMonthsTillCurrent(DateTime? earliestDate, int max = 24);

        int GetActiveUsersCount();

        int GetActiveSubscriptionsCount();

        IEnumerable<ISubscriptionData> GetActiveSubscriptionsList();

        int GetActiveSubscriptionsCountOfUser(string userId);

        IEnumerable<IPricingProfileData> GetPricingProfilesBySequenceNumber();

        List<BasePricingProfileDataOut> ShowEligiblePricingProfilesForId(int id);

        List<BasePricingProfileMappingDataOut> GetAllActivePricingProfilesWithMapping(bool includeSystemPricingProfiles = false);

        List<int> GetPricingProfileIds(Expression<Func<IPricingProfileData, bool>> filter);

        IEnumerable<ISubscriptionData> GetSubscriptions(Expression<Func<ISubscriptionData, bool>> filter);

        IEnumerable<ISubscriptionData> GetSubscriptions();

        IList<string> GetSubscriptionIdsOfUser(string adminId);

        ISubscriptionData AddSubscription(ISubscriptionData subscription);

        /// <summary>
        /// Pass false for shouldUpdateSubscriptionState to save other fields while leaving the
        /// stored state as it is.
        /// </summary>
        ISubscriptionData UpdateSubscription(ISubscriptionData subscription, bool shouldUpdateSubscriptionState = true);

        /// <summary>
        /// Adds an entry to the minimum monthly fee table for the given subscriptions.
        /// </summary>
        /// <param name="subscription">Subscription.</param>
        void AddSubscriptionInMMFTable(ISubscriptionData subscription);

        /// <summary>
        /// Expiry is derived from the subscription's pricing profile and creation time, so set it
        /// after both are known.
        /// </summary>
        void SetExpiryDateForSubscription(ISubscriptionData subscription);

        DateTime? GetExpiryDateForSubscriptionId(string subscriptionId);

        void AddSubscriptionPromo(string subscriptionId, int? pricingProfileId, DateTime createdTime);

        void UpdatePromoDetailsForExistingSubscriptions(int pricingProfileId, PromotionDetails promotionDetails);

        /// <summary>
        /// Retrieves a subscription by subscription id.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <returns>Subscription if found else null.</returns>
        ISubscriptionData GetSubscriptionById(string subscriptionId);

        /// <summary>
        /// Gets the billing quota setting for a billing subscription
        /// </summary>
        /// <param name="subscriptionId">Subscription Id of the Billing Subscription</param>
        BillingQuotaSettings GetBillingQuotaSettingsBySubscriptionId(string subscriptionId);

        /// <summary>
        /// Deletes the subscription.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        void DeleteSubscription(string subscriptionId);

        /// <summary>
        /// Only removes the owner's profiles when the conditions named by the method hold, unlike
        /// the per-user overload below.
        /// </summary>
        void DeleteUserProfileAndPaymentProfileOfUserIfApplicable(string subscriptionId);

        void DeleteUserProfileAndPaymentProfileOfUser(string tenantUserId);

        #region Email Dispatch Queue

        /// <summary>
        /// Retrieves email dispatch queue items
        /// </summary>
        /// <returns>Enumerable of items</returns>
        IEnumerable<IEmailDispatchQueueData> GetEmailDispatchQueueItems();

        /// <summary>
        /// Retrieves list of items to be dispatched taking into consideration message and subject template identifier.
        /// </summary>
        /// <returns>Enumerable of items</returns>
        IEnumerable<IEmailDispatchQueueData> GetItemsToDispatchFromEmailQueue();

        /// <summary>
        /// Retrieves a queue item.
        /// </summary>
        /// <param name="id">Notification id.</param>
        /// <returns>Notification if found else null.</returns>
        IEmailDispatchQueueData GetEmailDispatchQueueItem(long id);

        /// <summary>
        /// Adds a item to the email dispatch queue which can be later picked up for dispatch.
        /// </summary>
        /// <param name="queue">Queue data.</param>
        void AddItemToEmailDispatchQueue(IEmailDispatchQueueData queue);

        #endregion

        #region Billing Provider User Products

        /// <summary>
        /// Returns a subscriptnion from the internal mapping table.
        /// </summary>
        /// <param name="subscription">Subscription Id</param>
        /// <returns>Dto mapping MapBillingProviderUserProductSubscriptionMapping</returns>
        IAzurePackSubscriptionData GetBillingProviderUserProduct(string subscription);

        /// <summary>
        /// Returns a subscription mapping by it id.
        /// </summary>
        /// <param name="id">Subscription id.</param>
        /// <returns>Subscription mapping dto or null if not found.</returns>
        IAzurePackSubscriptionData GetBillingProviderUserProduct(int id);

        /// <summary>
        /// Retrieves a subscription for email and subscription combination.
        /// </summary>
        /// <param name="emailId">Email</param>
        /// <param name="subscriptionId">Subscription</param>
        /// <returns>Mapping data if present else null.</returns>
        IAzurePackSubscriptionData GetBillingProviderUserProduct(string emailId, string subscriptionId);

        List<IAzurePackSubscriptionData> GetBillingProviderUserProductsForEmail(string emailId);

        IAzurePackSubscriptionData AddBillingProviderUserProduct(IAzurePackSubscriptionInfo input);

        #endregion

        #region Subscription and AddOn

        void AddSubscriptionAddOnRef(string subscriptionId, PlanAddOnReference addOnRef, string addOnDisplayName);

        void DeleteAddOnRefsOfSubscription(string subscriptionId);

        void AddAddOnPurchaseRequests(List<IAddOnRequestStatusData> addOnPurchaseRequests);

        IEnumerable<IAddOnRequestStatusData> GetFailedAddOnPurchaseRequests(string subscriptionId, string addOnId);

        void UpdateAddOnRequestStatus(string subscriptionId, string addOnId);

        Dictionary<string, Dictionary<string, int>> GetSubscriptionAddOnsRequestStatus(string subscriptionId);

        bool IsAddOnRequestPresent(string subscriptionId, string addOnId, string addOnInstanceId);

        #endregion

        #region Monthly Minimum Fee

        /// <summary>
        /// Creates the fee row from the subscription's current pricing profile, so the subscription
        /// must already exist.
        /// </summary>
        void AddMinimumMonthlyFeeForSubscription(string subscriptionId);

        /// <summary>
        /// Marks the row instead of removing it, so fees up to deletedTime can still be billed.
        /// </summary>
        void MarkSubscriptionDeletedInMinimumMonthlyFee(string subscriptionId, DateTime deletedTime);

        void AddOrUpdateMinimumMonthlyFeeForSubscriptions(IPricingProfileData pricingProfileData);

        void MigrateFPPSubscriptions();

        /// <summary>
        /// shouldProrate decides whether a change in the current cycle is charged pro rata.
        /// </summary>
        void UpdateMonthlyFeeForSubscriptionsInCurrentBillingCycle(bool shouldProrate);

        int GetAddOnsForSubscription(string subscriptionId, string addOnId);

        #endregion

        #region Subscription Properties

        /// <summary>
        /// Retrieves all the subscription properties for a given subscription id.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <returns>List of subscription properties.</returns>
        IEnumerable<ISubscriptionPropertiesData> GetSubscriptionProperties(string subscriptionId);

        /// <summary>
        /// Retrieves all the subscription properties for a given filter expression
        /// </summary>
        /// <param name="filter">Filter expression</param>
        /// <returns>List of subscription properties.</returns>
        IEnumerable<ISubscriptionPropertiesData> GetSubscriptionProperties(Expression<Func<ISubscriptionPropertiesData, bool>> filter);

        /// <summary>
        /// Retrieves all the subscription properties for a given property key.
        /// </summary>
        /// <param name="key">Property key.</param>
        /// <returns>List of subscription properties.</returns>
        IEnumerable<ISubscriptionPropertiesData> GetSubscriptionPropertiesByKey(string key);

        /// <summary>
        /// Adds a new subscription property for the given subscription id.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <param name="key">Property key.</param>
        /// <param name="value">Property value.</param>
        /// <param name="lastUpdatedTime">Last updated time of the subscription</param>
        void AddSubscriptionProperties(string subscriptionId, string key, string value, DateTime lastUpdatedTime);

        /// <summary>
        /// Adds a new subscription property if not already present, else updates the existing one with the given subscription id.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <param name="key">Property key.</param>
        /// <param name="value">Property value.</param>
        /// <param name="lastUpdatedTime">Last updated time of the subscription</param>
        void AddOrUpdateSubscriptionProperties(string subscriptionId, string key, string value, DateTime lastUpdatedTime);

        /// <summary>
        /// Adds plan settings to subscription properties.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="caQuotaSettings">Plan quota settings</param>
        /// <param name="createdTime">created time of subscription</param>
        void AddPlanSettingsToSubscriptionProperties(string subscriptionId, List<ServiceQuotaSetting> caQuotaSettings, DateTime createdTime);

        /// <summary>
        /// Updates plan settings of subscription properties.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="noOfDays">Number of days</param>
        void UpdatePlanSettingsSubscriptionProperties(string subscriptionId, int noOfDays);

        /// <summary>
        /// Deletes the subscription property.
        /// </summary>
        /// <param name="removePropery">Subscription property.</param>
        void DeleteSubscriptionProperty(ISubscriptionPropertiesData removePropery);

        /// <summary>
        /// Deletes the subscription property by id.
        /// </summary>
        /// <param name="id">Id of Subscription property.</param>
        void DeleteSubscriptionPropertyById(int id);

        /// <summary>
        /// Deletes the subscription property by property key.
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="key">Property key.</param>
        void DeleteSubscriptionPropertyByKey(string subscriptionId, string key);

        /// <summary>
        /// Gets the subscription properties.
        /// </summary> 
        List<SubscriptionPropertiesOut> GetSubscriptionPropertiesWithExclusiveCredits(string subscriptionId);

        #endregion

        /// <summary>
        /// Counts subscriptions tied to the Vac settings.
        /// </summary>
        int GetVacSubscriptionsCount();

        #region One Time Fee

        BillingResourceDailySummary GetOneTimeFeeItems(string subscriptionId, DateTime month);

        void UpdateOneTimeFeeForSubscriptions(IPricingProfileData pricingProfileData);

        void UpdateOneTimeFeeForSubscription(string subscriptionId, IPricingProfileData pricingProfileData);

        void AddExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsin);

        /// <summary>
        /// Removes only credits of the given promotion type for this subscription.
        /// </summary>
        void DeleteExclusiveSubscriptionCredits(string subscriptionId, PromotionTypeEnum promoType);

        void DeleteExclusiveSubscriptionCreditsById(int id);

        void UpdateExclusiveSubscriptionCredits(int id, ExclusiveSubscriptionCreditsIn promoIn);

        /// <summary>
        /// Changes only the amount and type, unlike the full update above.
        /// </summary>
        void UpdateExclusiveSubscriptionCreditAmount(int id, PromotionTypeEnum promoType, decimal creditAmount);

        /// <summary>
        /// Call when a subscription is deleted so its exclusive credits reflect that state.
        /// </summary>
        void UpdateDeletedSubscriptionsInExclusiveCredits(string subscriptionId);

        IEnumerable<IExclusiveSubscriptionCreditsData> GetExclusiveSubscriptionCredits(string subscriptionId);

        List<string> GetProviderNames();

        #endregion

        /// <summary>
        /// All these month queries take the billing month as the period key.
        /// </summary>
        List<AddOnSummaryOut> GetAddOnSummaryForMonth(BillingCyclePeriodInput billingCycle);
        IEnumerable<ISubscriptionData> GetManagedSubscriptionsOfUserForMonth(DateTime month, string userId, bool includePricingProfile);
        List<string> GetManagedSubscriptionIdsOfUserForMonth(DateTime month, string userId);
        /// <summary>
        /// Maps provider names to display names.
        /// </summary>
        IDictionary<string, string> GetFriendlyProviderNames();
    }
}

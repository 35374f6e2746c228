/*
 * Gathers the string keys under which the billing program's configuration settings are stored and
 * read. They are public const fields of one static class, with no methods, no instances and no
 * mutable state. Callers pass a field to whatever settings store they read from, so a key's
 * meaning comes from that store and its group, not from the field name. Most keys repeat their
 * field name, but many drop a group prefix such as RP, UserProfile_, Payment_ or SpfServer_, so
 * searching stored data by field name can miss them. The #region blocks only fold the file in an
 * editor and leave the compiled keys unchanged.
 */
namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Names of stored configuration settings. Each constant is the lookup key, not the value, so
    /// changing a string breaks reading of settings already saved under the old key.
    /// </summary>
    public static class Constants
    {
        /// <summary>The billing resource provider's name in WAP (its invoice line items' provider).</summary>
        public const string RegisteredServiceName = "selbelix-billing";

        #region Database settings
        /// <summary>
        /// Because these are const fields, the C# compiler copies each string into every assembly
        /// that uses it at build time. A changed key reaches another assembly only after that
        /// assembly is rebuilt, so a partial redeploy can leave old and new keys in use side by
        /// side.
        /// </summary>
        public const string DatabaseVersionSetting = "DatabaseVersion";

        /// <summary>
        /// The key strings here are not unique across the class: "Password", "Domain",
        /// "ResourceUrl", "AadAppId", "TenantAuthority", "NumberOfDaysOfUsage" and
        /// "NumberOfHoursOfNoUsage" appear more than once, so entries sharing a key can only be
        /// told apart by the store or group they are read from.
        /// </summary>
        public const string RPPassphrase = "Passphrase";

        /// <summary>
        /// The RP prefix lives only in the field names. The stored keys in this group start with
        /// Database or describe an outcome, as DatabaseServer and IsDBConfigurationSuccess do.
        /// </summary>
        public const string RPDatabaseServer = "DatabaseServer";

        public const string RPDatabaseName = "DatabaseName";

        /// <summary>
        /// The field and its key differ here: the field ends in UserName, while the key is
        /// DatabaseUser, with no Name suffix.
        /// </summary>
        public const string RPDatabaseUserName = "DatabaseUser";

        public const string RPDatabasePassword = "DatabasePassword";

        public const string RPDatabaseUseIntegratedSecurity = "DatabaseUseIntegratedSecurity";

        /// <summary>
        /// IsDBConfigurationSuccess, DoesDBRequireUpgrade and DBErrorMessage use the short DB form,
        /// while the keys above spell Database out, so search for the exact form.
        /// </summary>
        public const string RPIsDBConfigurationSuccess = "IsDBConfigurationSuccess";

        public const string RPDoesDBRequireUpgrade = "DoesDBRequireUpgrade";

        public const string RPDBErrorMessage = "DBErrorMessage"; 
        #endregion Database settings

        #region Various Thresholds
        /// <summary>
        /// The monthly and hourly limits are two separate keys. Only the key text is defined here,
        /// so nothing in this class sets a default for either or ties one to the other.
        /// </summary>
        public const string MaxMonthlyUnitPriceAllowed = "MaxMonthlyUnitPriceAllowed";

        public const string MaxHourlyUnitPriceAllowed = "MaxHourlyUnitPriceAllowed"; 
        #endregion Various Thresholds

        #region General configurations

        public const string CatchupHoursForRawUsage = "CatchupHoursForRawUsage";

        public const string IncludeExtendedResourcePropeties = "IncludeExtendedResourcePropeties";

        public const string NextDueDayOnProductActivation = "NextDueDayOnProductActivation";

        public const string IsSkipSSLCertificateValidation = "IsSkipSSLCertificateValidation";

        /// <summary>
        /// The key drops the "Usage" prefix that the constant name carries, so search stored
        /// settings for "EndpointBaseAddress".
        /// </summary>
        public const string UsageEndpointBaseAddress = "EndpointBaseAddress";

        /// <summary>
        /// EndpointUsername and EndpointPassword also drop the Usage prefix, like the base address
        /// key above them, so all three appear in the store as generic endpoint keys.
        /// </summary>
        public const string UsageEndpointUsername = "EndpointUsername";

        public const string UsageEndpointPassword = "EndpointPassword";

        public const string SMTPIsAuthenticate = "SMTPIsAuthenticate";

        public const string IsAllowOnlyWhiteListedIPs = "IsAllowOnlyWhiteListedIPs";

        public const string WhiteListedIPsCSV = "WhiteListedIPsCSV";

        public const string IncludeTagProperterties = "IncludeTagProperterties";

        /// <summary>
        /// The key strings for this group carry no WHMCS prefix; "Password" is also the key of
        /// SpfServer_Password.
        /// </summary>
        public const string WHMCSTenantLoginUrl = "TenantLoginUrl";

        /// <summary>
        /// Because WHMCSPassword and SpfServer_Password have equal values, a switch statement
        /// cannot list both as case labels. C# rejects duplicate case label values at compile time.
        /// </summary>
        public const string WHMCSPassword = "Password";

        /// <summary>
        /// AutoAuthKey also lacks the WHMCS prefix. Unlike the Password key just before it, it is
        /// unique across the class.
        /// </summary>
        public const string WHMCSAutoAuthKey = "AutoAuthKey";

        public const string IsPromotionsFeatureEnabled = "IsPromotionsFeatureEnabled";

        public const string IsNotificationsFeatureEnabledForTenant = "IsNotificationsFeatureEnabledForTenant";

        public const string IsInvoicesFeatureEnabledForTenant = "IsInvoicesFeatureEnabledForTenant";

        public const string CanTenantDownloadInvoicePDF = "CanTenantDownloadInvoicePDF";

        public const string ShouldShowCoAdminSubscriptionsToTenants = "ShouldShowCoAdminSubscriptionsToTenants";

        public const string IsPricingCatalogFeatureEnabled = "IsPricingCatalogFeatureEnabled";

        /// <summary>
        /// The constant name and its key differ: the key has no "Feature" suffix.
        /// </summary>
        public const string IsInvokeSubscriptionCrudTemplatesFeature = "IsInvokeSubscriptionCrudTemplates";

        /// <summary>
        /// Same key text as ShouldShowCoAdminSubscriptionsToTenants minus the "Should" prefix, so
        /// the two are separate settings.
        /// </summary>
        public const string ShowCoAdminSubscriptionsToTenantsFeature = "ShowCoAdminSubscriptionsToTenants";

        /// <summary>
        /// The key omits the "MonthlyAggregator" prefix.
        /// </summary>
        public const string MonthlyAggregatorDailyUsageCatchupDays = "DailyUsageCatchupDays";

        public const string IsShowOnlyUsageHistory = "IsShowOnlyUsageHistory";
        
        /// <summary>
        /// The UsageTracker keys are their field names without the Setting suffix; for example,
        /// UsageTrackerUrlSetting holds UsageTrackerUrl. The same holds for DatabaseVersionSetting,
        /// PriceCatalogsThemeSetting and PriceCatalogsViewOptionsSetting.
        /// </summary>
        public const string UsageTrackerEnabledSetting = "UsageTrackerEnabled";

        public const string UsageTrackerUrlSetting = "UsageTrackerUrl";

        public const string UsageTrackerLastUploadAttemptedTimeSetting = "UsageTrackerLastUploadAttemptedTime";

        public const string UsageTrackerUploadIntervalMinutesSetting = "UsageTrackerUploadIntervalMinutes";

        /// <summary>
        /// PricingCatalogSettings keeps its Settings suffix in the key, unlike the Setting-suffixed
        /// fields around it, which drop theirs.
        /// </summary>
        public const string PricingCatalogSettings = "PricingCatalogSettings";

        public const string PriceCatalogsThemeSetting = "PriceCatalogsTheme";

        public const string PriceCatalogsViewOptionsSetting = "PriceCatalogsViewOptions";

        public const string MaximumPurchaseLimitForAddOnAtAnInstance = "MaximumPurchaseLimitForAddOnAtAnInstance";

        #endregion General configurations

        #region Tenant profiles configuration

        /// <summary>
        /// Each UserProfile_ field stores under the text after its underscore; for example,
        /// UserProfile_CompanyName holds CompanyName. The keys themselves carry no marker of the
        /// profile group.
        /// </summary>
        public const string UserProfile_CompanyName = "CompanyName";

        public const string UserProfile_AddressLine1 = "AddressLine1";

        public const string UserProfile_AddressLine2 = "AddressLine2";

        public const string UserProfile_City = "City";

        public const string UserProfile_Country = "Country";

        public const string UserProfile_PostalCode = "PostalCode";

        public const string UserProfile_PhoneNumber = "PhoneNumber";

        public const string UserProfile_FaxNumber = "FaxNumber";

        public const string UserProfile_EmailId = "EmailId";

        public const string UserProfile_IsAutoApproveSignupRequestsWithValidPaymentProfile = "IsAutoApproveSignupRequestsWithValidPaymentProfile";

        public const string UserProfile_SignupPendingNotification = "SignupPendingNotification";

        public const string UserProfile_SignupApprovalNotification = "SignupApprovalNotification";

        public const string UserProfile_SignupRejectionNotification = "SignupRejectionNotification";

        public const string UserProfile_SignupDefaultNotification = "SignupDefaultNotification";

        public const string UserProfile_DefaultCurrencyCode = "DefaultCurrencyCode";

        public const string UserProfile_ApplyCurrencyCode = "ApplyCurrencyCode";

        #endregion

        #region GeneralTasksProcessor settings

        /// <summary>
        /// The same key text as PollingIntervalSeconds under Compute settings.
        /// </summary>
        public const string GeneralTasksProcessor_PollingIntervalSeconds = "PollingIntervalSeconds";

        /// <summary>
        /// The GeneralTasksProcessor_ prefix is dropped from all three keys in this group, as it is
        /// from PollingIntervalSeconds above.
        /// </summary>
        public const string GeneralTasksProcessor_ErrorBackoffIntervalSeconds = "ErrorBackoffIntervalSeconds";

        public const string GeneralTasksProcessor_IsMasterExpirationInSeconds = "IsMasterExpirationInSeconds";

        #endregion GeneralTasksProcessor settings
        
        #region Purge Configurations

        /// <summary>
        /// This sits under the purge region but names a subscription name sync flag.
        /// </summary>
        public const string IsSyncingSubscriptionNameEnabled = "IsSyncingSubscriptionNameEnabled";         

        /// <summary>
        /// The purge keys match their field names exactly, so IsPurgeOldRecordsEnabled,
        /// PurgeRecordsOlderThanMonths and LastPurgedOn can be found in stored data by name.
        /// </summary>
        public const string IsPurgeOldRecordsEnabled = "IsPurgeOldRecordsEnabled";

        public const string PurgeRecordsOlderThanMonths = "PurgeRecordsOlderThanMonths";

        public const string LastPurgedOn = "LastPurgedOn"; 

        #endregion

        #region Background Sync Process Configurations

        public const string UpdateBillingHistoryForMonths = "UpdateBillingHistoryForMonths";

        #endregion

        #region UpdateAzSSubscription task

        /// <summary>
        /// The key matches its field name. The region title names a task, but nothing in this class
        /// links the key to that task.
        /// </summary>
        public const string IsSyncingAzsSubscriptionsEnabled = "IsSyncingAzsSubscriptionsEnabled";

        #endregion

        #region Tax configurations

        /// <summary>
        /// The tax keys match their field names exactly.
        /// </summary>
        public const string StandardTaxRate = "StandardTaxRate";

        public const string ApplyTax = "ApplyTax";

        public const string AddInvoiceLineItemForPricesDoNotIncludeTax = "AddInvoiceLineItemForPricesDoNotIncludeTax";

        #endregion

        #region Payment Configurations

        /// <summary>
        /// Payment_ is dropped from both postback keys, which are stored as PostbackUrlForAdmins
        /// and PostbackUrlForTenants.
        /// </summary>
        public const string Payment_PostbackUrlForAdmins = "PostbackUrlForAdmins";

        public const string Payment_PostbackUrlForTenants = "PostbackUrlForTenants";

        /// <summary>
        /// The constant names say API key while the keys end in "Key" only.
        /// </summary>
        public const string Stripe_PublishableAPIKey = "StripePublishableKey";

        public const string Stripe_SecretAPIKey = "StripeSecretKey";

        public const string Stripe_ZeroDecimalCurrencies = "StripeZeroDecimalCurrencies";

        /// <summary>
        /// The field has Stripe both at its start and at its end, while the key
        /// AllowTenantsToPayViaStripe keeps only the Stripe at the end.
        /// </summary>
        public const string Stripe_AllowTenantsToPayViaStripe = "AllowTenantsToPayViaStripe";

        /// <summary>
        /// The key BillingTenantExtUrl drops both Stripe_ and Azs from the field name.
        /// </summary>
        public const string Stripe_AzsBillingTenantExtUrl = "BillingTenantExtUrl";

        /// <summary>
        /// The key AllowTenantsToPayViaPayUMoney ends in ViaPayUMoney, which the field name lacks,
        /// so the field and key match neither by prefix nor by suffix.
        /// </summary>
        public const string PayUMoney_AllowTenantsToPay = "AllowTenantsToPayViaPayUMoney";

        #endregion Payment Configurations

        #region SPF Server Configurations

        /// <summary>
        /// SpfServer_ is dropped from these keys. UserName is unique across the class, while
        /// Password and Domain below are shared with other groups.
        /// </summary>
        public const string SpfServer_SpfBaseUrl = "SpfBaseUrl";

        public const string SpfServer_UserName = "UserName";

        /// <summary>
        /// Same key as WHMCSPassword; both read "Password".
        /// </summary>
        public const string SpfServer_Password = "Password";

        /// <summary>
        /// Same key as the CSP Domain setting.
        /// </summary>
        public const string SpfServer_Domain = "Domain";

        #endregion SPF Server Configurations

        #region WAP Server Configurations

        /// <summary>
        /// WapServer is both a field name and a key. It differs from the WapServerUserName and
        /// WapServerPassword keys only by their suffix.
        /// </summary>
        public const string WapServer = "WapServer";

        /// <summary>
        /// IsIntegratedSecurity is a different key from DatabaseUseIntegratedSecurity, so the WAP
        /// server and database integrated security flags are stored as two separate entries.
        /// </summary>
        public const string IsIntegratedSecurity = "IsIntegratedSecurity";

        public const string WapServerUserName = "WapServerUserName";

        public const string WapServerPassword = "WapServerPassword";

        #endregion WAP Server Configurations

        #region TenantUI Configurations
        public const string IsAutoSuspendSubscriptionOnLowCredit = "IsAutoSuspendSubscriptionOnLowCredit";

        public const string InvoiceDueDate = "InvoiceDueDate";

        public const string NotificationEmailDate = "NotificationEmailDate";

        public const string ShowRemainingDaysInOverviewTile = "ShowRemainingDaysInOverviewTile";

        public const string ShowOverviewTileText = "ShowOverviewTileText";

        public const string TenantOverviewTileText = "TenantOverviewTileText";

        public const string ShowEstimatedTotalBillInOverviewTab = "ShowEstimatedTotalBillInOverviewTab";

        public const string HideTaxInUI = "HideTaxInUI";
        #endregion TenantUI Configurations

        #region Csv Settings
        
        /// <summary>
        /// Each CsvColumnOrderFor key matches its field name, giving one stored column order per
        /// export kind in this region.
        /// </summary>
        public const string CsvColumnOrderForSubscription = "CsvColumnOrderForSubscription";
        
        public const string CsvColumnOrderForAllUsers = "CsvColumnOrderForAllUsers";

        public const string CsvColumnOrderForAllInvoices = "CsvColumnOrderForAllInvoices";

        public const string CsvColumnOrderForVMSummary = "CsvColumnOrderForVMSummary";
        
        public const string DefaultDateFormatInCsv = "DefaultDateFormatInCsv";

        public const string DefaultDecimalRoundOffInCsv = "DefaultDecimalRoundOffInCsv";

        public const string DefaultDateFormatForCsvFileName = "DefaultDateFormatForCsvFileName";

        public const string RemoveQuotesForDecimalsInCsv = "RemoveQuotesForDecimalsInCsv";
        
        public const string DownloadUsageCsvGranularity = "DownloadUsageCsvGranularity";

        public const string DateTimeFormatCsv = "DateTimeFormatCsv";

        public const string CsvColumnOrderForAzSMonthlySummary = "CsvColumnOrderForAzSMonthlySummary";

        public const string CsvColumnOrderForAzSTrend = "CsvColumnOrderForAzSTrend";

        public const string CsvColumnOrderForSubscriptionSummary = "CsvColumnOrderForSubscriptionSummary";

        public const string CsvColumnOrderForAddOnSummary = "CsvColumnOrderForAddOnSummary";

        public const string CsvColumnOrderForResourceUsage = "CsvColumnOrderForResourceUsage";

        #endregion Csv Settings

        #region Compute settings
        /// <summary>
        /// TimeoutIntervalSeconds and MaxAutoRetry are unique keys, unlike PollingIntervalSeconds
        /// between them.
        /// </summary>
        public const string TimeoutIntervalSeconds = "TimeoutIntervalSeconds";

        /// <summary>
        /// Same key as GeneralTasksProcessor_PollingIntervalSeconds.
        /// </summary>
        public const string PollingIntervalSeconds = "PollingIntervalSeconds";

        public const string MaxAutoRetry = "MaxAutoRetry"; 
        #endregion

        #region CSP Settings

        public const string DefaultCustomerDomainSuffix = "DefaultCustomerDomainSuffix";

        public const string DefaultAuthenticationType = "DefaultAuthenticationType";

        /// <summary>
        /// The key drops Feature from the field name, just as
        /// IsInvokeSubscriptionCrudTemplatesFeature does earlier.
        /// </summary>
        public const string IsInvokeCspSubscriptionCrudTemplatesFeature = "IsInvokeCspSubscriptionCrudTemplates";

        public const string AzureRateCardUpdatedTime = "AzureRateCardUpdatedTime";

        public const string CSPOffersUpdatedTime = "CSPOffersUpdatedTime";

        /// <summary>
        /// Three of the refresh token keys begin with CSPMfaRefreshToken and one begins with
        /// IsCSPMfaRefreshToken. A prefix search on CSPMfaRefreshToken therefore finds three and
        /// misses IsCSPMfaRefreshTokenActive.
        /// </summary>
        public const string CSPMfaRefreshToken = "CSPMfaRefreshToken";

        public const string CSPMfaRefreshTokenExpiryDate = "CSPMfaRefreshTokenExpiryDate";

        public const string IsCSPMfaRefreshTokenActive = "IsCSPMfaRefreshTokenActive";

        public const string CSPMfaRefreshTokenSessionState = "CSPMfaRefreshTokenSessionState";

        public const string IsMFAEnabled = "IsMFAEnabled";

        public const string ApplicationSecret = "ApplicationSecret";

        public const string AuthenticationAuthorityEndpoint = "AuthenticationAuthorityEndpoint";

        public const string AuthenticationApplicationId = "AuthenticationApplicationId";

        /// <summary>
        /// This field carries no group prefix while AzureResourceUrl and CSPResourceUrl do, yet all
        /// three hold the same key text.
        /// </summary>
        public const string ResourceUrl = "ResourceUrl";

        /// <summary>
        /// Same key as SpfServer_Domain.
        /// </summary>
        public const string Domain = "Domain";
        /// <summary>
        /// RedirectUrl follows the shared Domain key, but it is itself unique in this class.
        /// </summary>
        public const string RedirectUrl = "RedirectUrl"; 
        #endregion CSP Settings

        #region Add on settings

        /// <summary>
        /// The add-on keys match their field names exactly.
        /// </summary>
        public const string UpdateCspAddonQuantityOnLicenseIncrease = "UpdateCspAddonQuantityOnLicenseIncrease";

        public const string ProrateMonthlyFeeInPricingProfiles = "ProrateMonthlyFeeInPricingProfiles";

        public const string ProrateFixedFeeAddOns = "ProrateFixedFeeAddOns"; 
        #endregion

        #region License Settings
        /// <summary>
        /// This region has the same title, License Settings, as a later region. Region names need
        /// not be unique and do not group the constants in any compiled form.
        /// </summary>
        public const string LicenseExpiryInDays = "LicenseExpiryInDays";

        public const string LicenseInvalidatedDate = "LicenseInvalidatedDate";

        #endregion

        #region Usage Processing Extension Info Settings

        public const string UsageExtensionsCount = "UsageExtensionsCount";

        public const string RecordTypesPerExtensionCount = "RecordTypesPerExtensionCount";
        
        #endregion

        #region Hybrid settings

        /// <summary>
        /// The Hybr prefix is kept in both the field names and the keys, so HybrApiEndpoint,
        /// HybrApiUsername and HybrApiPassword can be searched as written.
        /// </summary>
        public const string ServiceNotificationQueueSasUri = "ServiceNotificationQueueSasUri";

        public const string HybrApiEndpoint = "HybrApiEndpoint";

        public const string HybrApiUsername = "HybrApiUsername";

        public const string HybrApiPassword = "HybrApiPassword";

        public const string HybrServiceNotificationEventSource = "HybrServiceNotificationEventSource";

        #endregion

        #region Pricing Profile Settings

        public const string DefaultPricingProfileName = "DefaultPricingProfileName";
        #endregion

        #region Invoice Generation Settings

        /// <summary>
        /// InvoiceGeneration is a key by itself, and none of the other keys in this region start
        /// with it.
        /// </summary>
        public const string InvoiceGeneration = "InvoiceGeneration";

        public const string IsPreviousBalanceAndLatePaymentFeeApplicable = "IsPreviousBalanceAndLatePaymentFeeApplicable";

        public const string LatePaymentChargePercentage = "LatePaymentChargePercentage";

        public const string IsInvoiceLineItemsGroupedPerRP = "IsInvoiceLineItemsGroupedPerRP";

        public const string IsGroupInvoiceLineItemForBilling = "IsGroupInvoiceLineItemForBilling";

        public const string ShouldIncludeSubscriptionIdInInvoiceLineItems = "ShouldIncludeSubscriptionIdInInvoiceLineItems";
        #endregion

        #region Subscription Expiry Settings

        public const string IsSubscriptionExpiryFeatureEnabled = "IsSubscriptionExpiryFeatureEnabled";

        #endregion

        #region Invoice Notification Settings

        public const string IsEmailNotificationEnabledForInvoices = "IsEmailNotificationEnabledForInvoices";

        public const string BlackListedUsersForInvoiceEmail = "BlackListedUsersForInvoiceEmail";

        public const string ShouldSendEmailNotificationToAdminAlone = "ShouldSendEmailNotificationToAdminAlone";
        #endregion

        #region Usage Data Settings

        public const string IsRunResetUsageAllowedForPreviousBillingMonths = "IsRunResetUsageAllowedForPreviousBillingMonths";

        #endregion

        #region VConnect Settings

        /// <summary>
        /// The VConnect keys match their field names exactly.
        /// </summary>
        public const string VConnectApiEndpoint = "VConnectApiEndpoint";

        public const string VConnectApiUsername = "VConnectApiUsername";

        public const string VConnectApiPassword = "VConnectApiPassword";

        #endregion

        #region Pricing Engine

        public const string MaxBaseProfileLinks = "MaxBaseProfileLinks";

        public const string IsComputeValidDaysForTierDiscount = "IsComputeValidDaysForTierDiscount";

        public const string IsProrateMrpUnitPriceForValidDays = "IsProrateMrpUnitPriceForValidDays";

        public const string IsTierDiscountShownInMRP = "IsTierDiscountShownInMRP"; 
        #endregion

        #region Usage related information - Free use
        /// <summary>
        /// This key sits in a usage region while the Veeam keys follow in the VAC region. Which
        /// region a constant sits in has no effect on how it is stored.
        /// </summary>
        public const string IsVacServiceEnabled = "IsVacServiceEnabled";
      
        #endregion

        #region VAC configurations

        /// <summary>
        /// The Veeam keys repeat their field names, with the one exception noted below.
        /// </summary>
        public const string VeeamServerName = "VeeamServerName";

        public const string VeeamUserName = "VeeamUserName";

        public const string VeeamPassword = "VeeamPassword";

        public const string IsVeeamUseSSL = "IsVeeamUseSSL";

        public const string RemotePortForVeeam = "RemotePortForVeeam";

        public const string IsVeeamUse32BitShell = "IsVeeamUse32BitShell";

        /// <summary>
        /// The key drops "Tenant" from the constant name.
        /// </summary>
        public const string ShouldSendVacTenantCredentialsToAdmin = "ShouldSendVacCredentialsToAdmin";

        public const string IsVmSummaryCsvDownloadable = "IsVmSummaryCsvDownloadable";

        #endregion

        #region SettingsVerificationManager Settings

        public const string ShouldSendEmailAlertForAgentServiceHealthStatus = "ShouldSendEmailAlertForAgentServiceHealthStatus";

        public const string ShouldSendEmailAlertForJobProcessorHealthStatus = "ShouldSendEmailAlertForJobProcessorHealthStatus";

        public const string AgentServiceHealthScheduledTaskLastProcessedTime = "AgentServiceHealthScheduledTaskLastProcessedTime";

        public const string AgentServiceHealthNotificationCatchupHours = "AgentServiceHealthNotificationCatchupHours";

        /// <summary>
        /// Each EmailCatchupHours key names one processor, so five processors get five separate
        /// settings: UsageRecordProcessor, BillingDailyAggregator, AzureStackUsageRecordProcessor,
        /// UsageExtensionProcessor and InvoiceProcessorForWHMCS.
        /// AgentServiceHealthNotificationCatchupHours follows another pattern.
        /// </summary>
        public const string UsageRecordProcessorEmailCatchupHours = "UsageRecordProcessorEmailCatchupHours";

        public const string BillingDailyAggregatorEmailCatchupHours = "BillingDailyAggregatorEmailCatchupHours";

        public const string AzureStackUsageRecordProcessorEmailCatchupHours = "AzureStackUsageRecordProcessorEmailCatchupHours";

        public const string UsageExtensionProcessorEmailCatchupHours = "UsageExtensionProcessorEmailCatchupHours";

        public const string InvoiceProcessorForWHMCSEmailCatchupHours = "InvoiceProcessorForWHMCSEmailCatchupHours";

        public const string RetentionPeriodForDeployments = "RetentionPeriodForDeployments";

        #endregion

        #region Aggregator Settings

        public const string IsLastProcessedIdUpdatedForAggregators = "IsLastProcessedIdUpdatedForAggregators";

        /// <summary>
        /// These three aggregator keys match their field names. They also form the start of longer
        /// keys elsewhere; for example, BillingDailyAggregatorEmailCatchupHours begins with
        /// BillingDailyAggregator, so a substring search will find both.
        /// </summary>
        public const string BillingDailyAggregator = "BillingDailyAggregator";

        public const string BillingMonthlyAggregator = "BillingMonthlyAggregator";

        public const string BillingMonthlySummaryAggregator = "BillingMonthlySummaryAggregator";

        #endregion

        #region AD Settings
        /// <summary>
        /// The AD keys keep Domain but drop the underscores; for example, Domain_User_Password is
        /// stored as DomainUserPassword. DomainName is a different key from the shared Domain key.
        /// </summary>
        public const string Domain_Name = "DomainName";

        public const string Domain_UserName = "DomainUserName";

        public const string Domain_User_Password = "DomainUserPassword"; 
        #endregion

        #region AzureStack

        /// <summary>
        /// The keys for this group are generic, so "TenantId" and "ApplicationId" carry no
        /// AzureStack prefix.
        /// </summary>
        public const string AzureStackDefaultProviderSubscriptionId = "AdminSubscriptionId";

        /// <summary>
        /// The key here is TenantId, while AzureTenantDirecoryId below holds AzureTenantId. The
        /// AzureStack and Azure tenant entries therefore have different keys despite their similar
        /// field names.
        /// </summary>
        public const string AzureStackTenantDirecoryId = "TenantId";

        public const string AzureStackApplicationId = "ApplicationId";

        public const string AzureStackCertificateThumbprint = "CertificateThumbprint";

        public const string AzureStackAdminArmEndpointUrl = "AzureStackAdminArmEndpointUrl";

        public const string AzureStackTokenRequestResourceUrl = "AzureStackTokenRequestResourceUrl";

        public const string AzureStackAuthorityEndpointUrl = "AzureStackAuthorityEndpointUrl";

        public const string IsAdfs = "IsAdfs";

        /// <summary>
        /// These two keys are shared with the Azure, CSP offer and AWS groups.
        /// </summary>
        public const string AzureStackNumberOfDaysOfUsage = "NumberOfDaysOfUsage";

        /// <summary>
        /// Worked count: NumberOfDaysOfUsage is held by five fields (AzureStack, Azure, CSP,
        /// CSPLicense_ and AWS). NumberOfHoursOfNoUsage is held by four, because CSPLicense_ has no
        /// hours field.
        /// </summary>
        public const string AzureStackNumberOfHoursOfNoUsage = "NumberOfHoursOfNoUsage"; 
        #endregion

        #region Azure Settings
        public const string AzureSubscriptionIdCsv = "AzureSubscriptionIdCsv";

        /// <summary>
        /// The Azure group mixes prefixes: AzureTenantId and AzureSubscriptionIdCsv keep Azure,
        /// while AadAppId, AadAppPassword, ARMBillingServiceURL, ResourceUrl and TenantAuthority do
        /// not.
        /// </summary>
        public const string AzureTenantDirecoryId = "AzureTenantId";

        /// <summary>
        /// Shares "AadAppId" with CSPAadAppId.
        /// </summary>
        public const string AzureApplicationId = "AadAppId";

        /// <summary>
        /// AadAppPassword differs from the CSP offer key AadPassword, so the Azure and CSP offer
        /// groups share the application id key but not the password key.
        /// </summary>
        public const string AzureAppPassword = "AadAppPassword";

        public const string AzureARMBillingServiceURL = "ARMBillingServiceURL";

        /// <summary>
        /// Shares "ResourceUrl" with the CSP settings and CSPResourceUrl.
        /// </summary>
        public const string AzureResourceUrl = "ResourceUrl";

        public const string AzureTenantAuthorityUrl = "TenantAuthority";

        public const string AzureNumberOfDaysOfUsage = "NumberOfDaysOfUsage";

        public const string AzureNumberOfHoursOfNoUsage = "NumberOfHoursOfNoUsage"; 
        #endregion

        #region CSP Offer Settings
        /// <summary>
        /// CSP offer keys; several match Azure keys exactly, as listed above.
        /// </summary>
        public const string CSPCustomerId = "CustomerId";
        /// <summary>
        /// AzureSubscriptionId differs from the Azure group's AzureSubscriptionIdCsv, so the two
        /// are separate entries.
        /// </summary>
        public const string CSPAzureSubscriptionId = "AzureSubscriptionId";
        public const string CSPAadAppId = "AadAppId";
        /// <summary>
        /// AadUsername has no Azure counterpart in this class, while the AadAppId key on the line
        /// above is shared with AzureApplicationId.
        /// </summary>
        public const string CSPAadAppUsername = "AadUsername";
        public const string CSPAadAppPassword = "AadPassword";
        public const string CSPCommonDomain = "CommonDomain";
        public const string CSPResourceUrl = "ResourceUrl";
        public const string CSPTenantAuthorityUrl = "TenantAuthority";
        public const string CSPNumberOfDaysOfUsage = "NumberOfDaysOfUsage";
        public const string CSPNumberOfHoursOfNoUsage = "NumberOfHoursOfNoUsage";
              
        #endregion
        #region License Settings
        /// <summary>
        /// Same key as the other NumberOfDaysOfUsage constants.
        /// </summary>
        public const string CSPLicense_NumberOfDaysOfUsage = "NumberOfDaysOfUsage"; 
        #endregion

        #region AWS Settings

        /// <summary>
        /// AWSConnectionString, AWSAccessKey, AWSAccessSecretKey and AWSDatabase keep the AWS
        /// prefix in their keys. RegionEndPoint, OutputLocation and the usage day and hour keys do
        /// not.
        /// </summary>
        public const string AWSConnectionString = "AWSConnectionString";

        public const string AWSAccessKey = "AWSAccessKey";

        public const string AWSAccessSecretKey = "AWSAccessSecretKey";

        /// <summary>
        /// The key has no AWS prefix.
        /// </summary>
        public const string AWSRegionEndPoint = "RegionEndPoint";

        public const string AWSNumberOfDaysOfUsage = "NumberOfDaysOfUsage";

        public const string AWSNumberOfHoursOfNoUsage = "NumberOfHoursOfNoUsage";

        public const string AWSOutputLocation = "OutputLocation";

        public const string AWSDatabase = "AWSDatabase"; 

        #endregion

        #region Commvault Settings

        /// <summary>
        /// The Commvault keys match their field names exactly.
        /// </summary>
        public const string CommvaultEndpointUrl = "CommvaultEndpointUrl";

        public const string CommvaultUser = "CommvaultUser";

        public const string CommvaultPassword = "CommvaultPassword";

        #endregion

        #region QuotaCollector Settings

        /// <summary>
        /// The warning and critical thresholds are separate keys, and nothing in this class checks
        /// that one is below the other.
        /// </summary>
        public const string AzureStackQuotaWarningThreshold = "AzureStackQuotaWarningThreshold";

        public const string AzureStackQuotaCriticalThreshold = "AzureStackQuotaCriticalThreshold";

        public const string IsAzureStackQuotaCollectorAvailable = "IsAzureStackQuotaCollectorAvailable";

        /// <summary>
        /// ShowOnlyAzureStackQuotaBlades lacks the Is prefix that
        /// IsAzureStackQuotaCollectorAvailable uses, so keys that read as flags in this class do
        /// not all start with Is.
        /// </summary>
        public const string ShowOnlyAzureStackQuotaBlades = "ShowOnlyAzureStackQuotaBlades";

        #endregion
    }
}

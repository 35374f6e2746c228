/*
 * Defines a single data-context contract for billing persistence. It joins many repository
 * interfaces with IDisposable and exposes the billing, payment, tenant, partner, agent and usage
 * tables as Entity Framework DbSets. One object implements all of it, so a caller holding this
 * interface can use the sets and the inherited repository methods on the same instance. That
 * caller also owns the instance's disposal.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;
    using System.Data.Entity;
    using SelbeLix.Csp.Persistence.Sql.Data;
    using SelbeLix.Infra.Operations.Persistence.Sql;
    using SelbeLix.Payment.Persistence.Sql.Data;    
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Agent;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.Contracts.Repository;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data.Agent;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;

    /// <summary>
    /// An implementer must satisfy every listed repository interface as well as every DbSet member
    /// below. Because of IDisposable, callers should release the context when done, for example
    /// with a using block.
    /// </summary>
    public interface IBillingDbContext : ISelbeLixBillingRepository, IDisposable, IBasePricingMappingRepository, IRepository, IPricingRepository, IUsageRepository, IStateManagerPersistenceProvider, IAgentRepository, IUsageCreditsRepository, IUsageAlertsAndNotifiationsRepository, ITenantProfileRepository
    {
        /// <summary>
        /// Each set has a setter, so an implementer or a test double can assign it. Callers reach
        /// tables by the property name, which does not always follow the entity type name.
        /// </summary>
        DbSet<AddOnRequestStatusData> AddOnRequestStatus { get; set; }
        DbSet<AgentCommandData> AgentCommands { get; set; }
        DbSet<AgentComponentHeartbeatData> AgentHeartbeats { get; set; }
        DbSet<AgentLogData> AgentLogs { get; set; }
        DbSet<AgentData> Agents { get; set; }
        DbSet<AlertRuleData> AlertRules { get; set; }
        DbSet<AppSettingData> AppSettings { get; set; }
        DbSet<AzurePackSubscriptionData> AzurePackSubscriptions { get; set; }
        DbSet<BasePricingProfileMappingData> BasePricingProfileMapping { get; set; }
        DbSet<BillingDailyData> BillingDailyRecords { get; set; }
        DbSet<BillingHourlyData> BillingHourlyRecords { get; set; }
        DbSet<BillingInvoiceData> BillingInvoices { get; set; }
        DbSet<BillingInvoiceSendData> BillingInvoiceSendInfos { get; set; }
        DbSet<BillingMonthlyData> BillingMonthlyRecords { get; set; }
        DbSet<BillingMonthlyResourceSummaryData> BillingMonthlyResourceSummaries { get; set; }
        DbSet<BillingMonthlyRunningSummaryData> BillingMonthlyRunningSummaries { get; set; }
        DbSet<BillingSubscriptionData> BillingSubscriptions { get; set; }
        DbSet<CountryData> Countries { get; set; }
        DbSet<CreditCardPaymentMethodData> CreditCardPaymentMethods { get; set; }
        DbSet<CustomerProfileData> CustomerProfile { get; set; }
        DbSet<DashboardDailyCostSummary> DailySummaryCostData { get; set; }
        DbSet<DeploymentData> Deployments { get; set; }
        DbSet<EmailDispatchQueueData> EmailDispatchQueue { get; set; }
        DbSet<BillingInvoiceLineItemData> InvoiceLineItems { get; set; }   
        /// <summary>
        /// This is the only member here that is not a DbSet. It is get-only, so callers can read
        /// IsInitCalled, but only the implementation can change it.
        /// </summary>
        bool IsInitCalled { get; }     
        DbSet<LicensePurchaseLogData> LicensePurchaseLog { get; set; }
        DbSet<MasterDetailsData> MasterDetails { get; set; }
        DbSet<MeteredResourcePricingData> MeteredResourcePricing { get; set; }
        DbSet<NotificationEventData> Notifications { get; set; }
        DbSet<OperationData> Operations { get; set; }
        DbSet<PartnerConfigurationData> PartnerConfigurations { get; set; }
        DbSet<PartnerData> Partners { get; set; }
        DbSet<PaymentGatewayConnectionData> PaymentGatewayConnections { get; set; }
        DbSet<PaymentMethodData> PaymentMethods { get; set; }
        DbSet<PaymentTransactionData> PaymentTransactions { get; set; }
        DbSet<PricingProfileData> PricingProfiles { get; set; }
        /// <summary>
        /// Usage rows are reached through RawUsageRecords, whose name differs from its
        /// UsageRecordData type. Search by the type when tracing where usage records are read or
        /// written.
        /// </summary>
        DbSet<UsageRecordData> RawUsageRecords { get; set; }
        /// <summary>
        /// The property named State holds UsageProcessingStateData rows, not a general context
        /// state.
        /// </summary>
        DbSet<UsageProcessingStateData> State { get; set; }
        DbSet<SubscriptionAddOnReferenceData> SubscriptionAddOnReferences { get; set; }
        DbSet<SubscriptionAddOnData> SubscriptionAddOns { get; set; }
        DbSet<SubscriptionCreditsAppliedData> SubscriptionCreditsApplied { get; set; }
        /// <summary>
        /// This property has the same name as its entity type, which C# allows. Inside an
        /// implementer the bare name may resolve to the property, so the type may need its
        /// namespace.
        /// </summary>
        DbSet<SubscriptionMinimumMonthlyFeeData> SubscriptionMinimumMonthlyFeeData { get; set; }
        DbSet<SubscriptionPromotionData> SubscriptionPromotions { get; set; }
        DbSet<SubscriptionData> Subscriptions { get; set; }
        DbSet<SubscriptionPropertiesData> SubscriptionsProperties { get; set; }
        DbSet<TenantPaymentProfileData> TenantPaymentProfiles { get; set; }
        DbSet<TenantPaymentData> TenantPayments { get; set; }
        DbSet<TenantBasicProfileData> TenantProfiles { get; set; }
        DbSet<UsageExtensionProcessingData> UsageExtensionProcessingStatuses { get; set; }
        DbSet<UserCreditsData> UserCredits { get; set; }
        DbSet<UserCreditsLogData> UserCreditsLog { get; set; }
    }
}

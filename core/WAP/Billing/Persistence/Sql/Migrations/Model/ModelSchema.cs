/*
 * Builds and tears down the full billing database schema in one migration: Up creates every table
 * across the dbo, Csp, API and Payment schemas with its keys, indexes and foreign keys, and Down
 * removes them all. Money columns use fixed-point decimals at three sizes, Decimal(18,2),
 * Decimal(19,10) and Decimal(22,10), while usage quantities are mostly Double. Many tables store
 * an integer status beside a matching ...String text column, and nothing in the schema keeps the
 * two in step. Down first drops all foreign keys, then all indexes, then all tables, so no DROP
 * TABLE meets a constraint from a table that still exists.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations.Model
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ModelSchema : DbMigration
    {
        /// <summary>
        /// Referencing columns match the type of the key they point to, because SQL Server rejects
        /// a foreign key whose column type differs: columns referencing dbo.Subscriptions are
        /// nvarchar(128) like its SubscriptionId, and PricingProfileId columns are Int like
        /// PricingProfiles.Id. Strings declared without maxLength have no length limit and cannot
        /// be index key columns, which is why every indexed string here carries a maxLength.
        /// Foreign keys without cascadeDelete make a delete of the referenced row fail while
        /// referencing rows remain.
        /// </summary>
        public override void Up()
        {
            // SubscriptionId is a nullable foreign key to dbo.Subscriptions without cascade, so a
            // request row may exist with no subscription, and deleting a subscription fails while
            // any request row still points at it. DeletedTime is non-null, so rows that are not
            // deleted still need some value there, and RetryCount is a required integer.
            CreateTable(
                "dbo.AddOnRequestStatus",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        AdminId = c.String(maxLength: 128),
                        AddOnName = c.String(maxLength: 600),
                        AddOnId = c.String(maxLength: 128),
                        AddOnInstanceId = c.String(maxLength: 128),
                        RequestStatus = c.Int(nullable: false),
                        RequestStatusString = c.String(),
                        RetryCount = c.Int(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        ErrorMessage = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // Keyed by a caller-supplied nvarchar(128) SubscriptionId that many tables reference.
            // QuotaId and PricingProfileId are nullable foreign keys without cascade, so a
            // subscription may lack either, and a quota or pricing profile cannot be deleted while
            // a subscription uses it. The nullable times such as CommitmentExpiryDate and
            // SuspendedTime use NULL for "not set", whereas non-null ones such as DeletedTime and
            // OneTimeFeeExpiryDate need a value on every row. RowVersion is rewritten by SQL
            // Server on each update, letting writers detect concurrent edits.
            CreateTable(
                "dbo.Subscriptions",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        PlanName = c.String(),
                        SubscriptionName = c.String(),
                        State = c.Int(nullable: false),
                        LifeCycleState = c.Int(nullable: false),
                        LastErrorMessage = c.String(),
                        AdminId = c.String(),
                        CoAdminIds = c.String(),
                        IsDeleted = c.Boolean(nullable: false),
                        QuotaId = c.Int(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        QuotaUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                        LastProcessedCspLicenseTime = c.DateTime(precision: 6),
                        LastProcessedResourceUtilizationTime = c.DateTime(precision: 6),
                        IsCleanupCompletedAfterDelete = c.Boolean(nullable: false),
                        PricingProfileId = c.Int(),
                        CommitmentExpiryDate = c.DateTime(precision: 6),
                        ShouldApplyOneTimeFee = c.Boolean(nullable: false),
                        OneTimeFeeExpiryDate = c.DateTime(nullable: false, precision: 6),
                        SuspendedBy = c.String(maxLength: 100),
                        SuspendedTime = c.DateTime(precision: 6),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.SubscriptionId)
                .ForeignKey("dbo.PricingProfiles", t => t.PricingProfileId)
                .ForeignKey("dbo.Quota", t => t.QuotaId)
                .Index(t => t.QuotaId)
                .Index(t => t.PricingProfileId);
            
            // Money amounts are Decimal(18,2), which keeps 16 integer and 2 fractional digits, up
            // to 9,999,999,999,999,999.99. Promo percent, period and commitment duration are
            // Double and so approximate. Each integer classifier (PaymentFrequency, PlanType,
            // PricingProfileType) has a ...String companion capped at 128 characters that the
            // schema does not tie to it. Id is an Int identity, which is why every
            // PricingProfileId reference in this migration is Int.
            CreateTable(
                "dbo.PricingProfiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ProfileName = c.String(maxLength: 128),
                        CatalogName = c.String(maxLength: 128),
                        CatalogSequenceNumber = c.Double(nullable: false),
                        CatalogAmount = c.String(maxLength: 128),
                        Advertisement = c.String(),
                        Region = c.String(maxLength: 128),
                        MonthlyFee = c.Decimal(nullable: false, precision: 18, scale: 2),
                        OneTimeFee = c.Decimal(nullable: false, precision: 18, scale: 2),
                        IncludedMonthlyCreditAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromoCredit = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromoPercent = c.Double(nullable: false),
                        PromoPeriod = c.Double(nullable: false),
                        IsMonthlyPromoPeriod = c.Boolean(nullable: false),
                        MinimumCommitmentDuration = c.Double(nullable: false),
                        PromotionTypeString = c.String(maxLength: 128),
                        PaymentFrequency = c.Int(nullable: false),
                        PaymentFrequencyString = c.String(maxLength: 128),
                        ISOCurrencySymbol = c.String(maxLength: 20),
                        CurrencySymbol = c.String(maxLength: 10),
                        Terms = c.String(),
                        IsShowOnlyTerms = c.Boolean(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        IsStandardTaxRateApplicable = c.Boolean(nullable: false),
                        IsMinimumMonthlyFeeApplicable = c.Boolean(nullable: false),
                        MarkupPercent = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ApplyMarkupOnlyToBasePP = c.Boolean(nullable: false),
                        IsAggregateBaseMarkups = c.Boolean(nullable: false),
                        PromoCreditInPercentage = c.Boolean(nullable: false),
                        PlanType = c.Int(nullable: false),
                        PlanTypeString = c.String(maxLength: 128),
                        PricingProfileType = c.Int(nullable: false),
                        PricingProfileTypeString = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.Id);
            
            // PricingProfileId is a nullable Int foreign key without cascade: a pricing row may
            // stand alone, and a profile cannot be deleted while pricing rows reference it.
            // MonthlyUnitPrice and MinimumMonthlyFee are Decimal(19,10), holding at most
            // 999,999,999.9999999999, while unit multipliers and credits are Double.
            // FilterPropertiesJson and TierDiscountJson are capped at 4000 characters, so longer
            // JSON fails to save; ConditionsExpression and the formulas have no limit.
            CreateTable(
                "dbo.MeteredResourcePricing",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        PricingProfileId = c.Int(),
                        ProviderName = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        MeteredResourceName = c.String(maxLength: 128),
                        MeteredResourceDisplayName = c.String(maxLength: 500),
                        MonthlyUnitPrice = c.Decimal(nullable: false, precision: 19, scale: 10),
                        MinimumMonthlyFee = c.Decimal(nullable: false, precision: 19, scale: 10),
                        UnitDisplayName = c.String(maxLength: 500),
                        UnitMultiplier = c.Double(nullable: false),
                        UnitMultiplierFormula = c.String(),
                        CustomFormula = c.String(),
                        MonthlyUnitCredits = c.Double(nullable: false),
                        PromoUnitCredits = c.Double(nullable: false),
                        PromoPeriod = c.Double(nullable: false),
                        FilterPropertiesJson = c.String(maxLength: 4000),
                        ConditionsExpression = c.String(),
                        Region = c.String(maxLength: 128),
                        TierDiscountJson = c.String(maxLength: 4000),
                        EffectiveStartDate = c.DateTime(nullable: false, precision: 6),
                        EffectiveEndDate = c.DateTime(nullable: false, precision: 6),
                        IsCollectionEnabled = c.Boolean(nullable: false),
                        RecordType = c.Int(nullable: false),
                        RecordTypeString = c.String(maxLength: 400),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PricingProfiles", t => t.PricingProfileId)
                .Index(t => t.PricingProfileId);
            
            // A nullable SubscriptionId foreign key without cascade ties promotions to
            // dbo.Subscriptions. StartTime and EndTime are nullable, so a promotion may have no
            // bounds. PromotionPeriod is an integer while PromotionAmount is Decimal(18,2).
            // dbo.ExclusiveSubscriptionCredits references this table through its Int Id, so a
            // promotion cannot be deleted while credits point at it.
            CreateTable(
                "dbo.SubscriptionPromotions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        PromotionTypeString = c.String(maxLength: 128),
                        PromotionAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PromotionPeriod = c.Int(nullable: false),
                        StartTime = c.DateTime(precision: 6),
                        EndTime = c.DateTime(precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // Each quota is a name plus one unbounded JSON settings string;
            // dbo.Subscriptions.QuotaId references this Int key, so a quota in use cannot be
            // deleted.
            CreateTable(
                "dbo.Quota",
                c => new
                    {
                        QuotaId = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 128),
                        SettingsJson = c.String(),
                    })
                .PrimaryKey(t => t.QuotaId);
            
            // Only the identity key is indexed, so finding commands by Status or AgentComputerName
            // scans the table. CompletedTime is non-null, so a row that has not completed still
            // carries some time value, and ParametersJson and Result have no length limit.
            CreateTable(
                "dbo.AgentCommands",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(),
                        ParametersJson = c.String(),
                        Type = c.String(),
                        AgentComputerName = c.String(),
                        Status = c.Int(nullable: false),
                        Result = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        CompletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // The unique index on (ComputerName, ComponentId) allows one heartbeat row per
            // computer and component: a second insert for the same pair fails, so a newer
            // heartbeat must update the existing row. Both columns are required, so the unique
            // check never has to compare NULLs.
            CreateTable(
                "dbo.AgentHeartbeats",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ComputerName = c.String(nullable: false, maxLength: 128),
                        ComponentId = c.String(nullable: false, maxLength: 128),
                        Timestamp = c.DateTime(nullable: false, precision: 6),
                        IsMaster = c.Boolean(nullable: false),
                        Message = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.ComputerName, t.ComponentId }, unique: true, name: "IX_ComputerNameComponentId");
            
            // Only the identity key is indexed; ComputerName and ComponentId are unbounded text,
            // so they would need a maxLength before they could be indexed. LogLevel is stored as
            // an integer beside its LogLevelString text.
            CreateTable(
                "dbo.AgentLogs",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ComputerName = c.String(),
                        ComponentId = c.String(),
                        Timestamp = c.DateTime(nullable: false, precision: 6),
                        Message = c.String(),
                        LogLevel = c.Int(nullable: false),
                        LogLevelString = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Keyed by ComputerName itself (nvarchar(128), not an identity), so there is one row
            // per computer and inserting a name that already exists violates the key; AgentVersion
            // is a required integer.
            CreateTable(
                "dbo.Agents",
                c => new
                    {
                        ComputerName = c.String(nullable: false, maxLength: 128),
                        IpAddress = c.String(),
                        Status = c.Int(nullable: false),
                        StatusString = c.String(),
                        AgentVersion = c.Int(nullable: false),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        AgentType = c.String(),
                    })
                .PrimaryKey(t => t.ComputerName);
            
            // Four indexes support lookups by applicability, user, subscription and NextCheck. The
            // SubscriptionID index is named IX_SubscriptionId explicitly; SQL Server only requires
            // index names to be unique per table, so dbo.NotificationEvents and
            // dbo.BillingOffenceRecord can reuse the same name. NextCheck and LastTriggerAt are
            // non-null, so a rule that has never triggered still holds a value in LastTriggerAt.
            // NotificationEmails has no length limit.
            CreateTable(
                "dbo.AlertRules",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        AlertApplicability = c.String(maxLength: 100),
                        UserId = c.String(maxLength: 400),
                        SubscriptionID = c.String(maxLength: 128),
                        DisplayName = c.String(),
                        RuleProviderId = c.String(),
                        NextCheck = c.DateTime(nullable: false, precision: 6),
                        ConditionsJson = c.String(),
                        LastTriggerAt = c.DateTime(nullable: false, precision: 6),
                        DeliveryMethod = c.Int(nullable: false),
                        DeliveryMethodString = c.String(maxLength: 50),
                        NotificationEmails = c.String(),
                        IsEnabled = c.Boolean(nullable: false),
                        IsSendAlertToAccountAdmin = c.Boolean(nullable: false),
                        IsSendAlertToAllCoAdmins = c.Boolean(nullable: false),
                        IsCreatedByAdmin = c.Boolean(nullable: false),
                        CreatedByUser = c.String(maxLength: 400),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.AlertApplicability, name: "IX_Applicability")
                .Index(t => t.UserId)
                .Index(t => t.SubscriptionID, name: "IX_SubscriptionId")
                .Index(t => t.NextCheck);
            
            // The unique index on (Group, Key) makes a key unique within its group, so the same
            // Key may appear in several groups but not twice in one; both columns are required.
            // Value is capped at 4000 characters, and IsEncrypted is a flag stored beside it that
            // the schema does not act on.
            CreateTable(
                "dbo.AppSettings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Key = c.String(nullable: false, maxLength: 128),
                        Version = c.String(maxLength: 40),
                        IsEncrypted = c.Boolean(nullable: false),
                        Value = c.String(maxLength: 4000),
                        Group = c.String(nullable: false, maxLength: 128),
                        UpdatedByUser = c.String(),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.Group, t.Key }, unique: true, name: "IX_SettingGroup_Key");
            
            // Lives in the API schema. SubscriptionId is indexed but neither unique nor a foreign
            // key, so several rows may share a subscription and rows may name subscriptions that
            // do not exist. UpdatedTime and DeletedTime are nullable, unlike CreatedTime.
            CreateTable(
                "API.AzurePackSubscriptionsInfo",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        EmailId = c.String(maxLength: 254),
                        ProviderName = c.String(maxLength: 128),
                        AdditionalInfoJson = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(precision: 6),
                        DeletedTime = c.DateTime(precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // MaxQuota and ConsumedQuota are Decimal(18,2), so quota figures keep two fractional
            // digits. No index exists beyond the key and SubscriptionId is not a foreign key, so
            // filtering by subscription or IsProcessed scans the table.
            CreateTable(
                "dbo.AzureStackQuotaDailyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        UserId = c.String(maxLength: 128),
                        ServiceProvider = c.String(maxLength: 128),
                        ResourceName = c.String(maxLength: 256),
                        ResourceDisplayName = c.String(maxLength: 256),
                        MaxQuota = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ConsumedQuota = c.Decimal(nullable: false, precision: 18, scale: 2),
                        UnitDisplayName = c.String(maxLength: 128),
                        IsProcessed = c.Boolean(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Has exactly the daily table's columns; the three quota tables are defined
            // independently, so a column added to one is not added to the others.
            CreateTable(
                "dbo.AzureStackQuotaHourlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        UserId = c.String(maxLength: 128),
                        ServiceProvider = c.String(maxLength: 128),
                        ResourceName = c.String(maxLength: 256),
                        ResourceDisplayName = c.String(maxLength: 256),
                        MaxQuota = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ConsumedQuota = c.Decimal(nullable: false, precision: 18, scale: 2),
                        UnitDisplayName = c.String(maxLength: 128),
                        IsProcessed = c.Boolean(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Third copy of the quota column set; like the other two it has no index on StartTime,
            // so selecting a period scans the table.
            CreateTable(
                "dbo.AzureStackQuotaMonthlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        UserId = c.String(maxLength: 128),
                        ServiceProvider = c.String(maxLength: 128),
                        ResourceName = c.String(maxLength: 256),
                        ResourceDisplayName = c.String(maxLength: 256),
                        MaxQuota = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ConsumedQuota = c.Decimal(nullable: false, precision: 18, scale: 2),
                        UnitDisplayName = c.String(maxLength: 128),
                        IsProcessed = c.Boolean(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Keyed by a caller-supplied OfferId string of up to 128 characters. Five Csp tables
            // (category, links, product, prerequisite and upgrade target) reference it without
            // cascade, so an offer cannot be deleted while any of them still points at it.
            // IsDeleted and DeletedTime are separate columns, and DeletedTime is non-null even for
            // rows not marked deleted.
            CreateTable(
                "Csp.BaseOffer",
                c => new
                    {
                        OfferId = c.String(nullable: false, maxLength: 128),
                        Name = c.String(),
                        Description = c.String(),
                        MinimumQuantity = c.Int(nullable: false),
                        MaximumQuantity = c.Int(nullable: false),
                        Rank = c.Int(nullable: false),
                        Uri = c.String(),
                        Locale = c.String(),
                        Country = c.String(),
                        IsAddOn = c.Boolean(nullable: false),
                        IsAvailableForPurchase = c.Boolean(nullable: false),
                        Billing = c.String(),
                        IsAutoRenewable = c.Boolean(nullable: false),
                        UnitType = c.String(),
                        ThumbnailImageUri = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.OfferId);
            
            // OfferId is a nullable foreign key to Csp.BaseOffer without cascade. CategoryId is
            // unbounded text with no index, so nothing prevents the same category appearing twice
            // for one offer.
            CreateTable(
                "Csp.BaseOfferCategory",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OfferId = c.String(maxLength: 128),
                        CategoryId = c.String(),
                        Name = c.String(),
                        Rank = c.Int(nullable: false),
                        Locale = c.String(),
                        Country = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Csp.BaseOffer", t => t.OfferId)
                .Index(t => t.OfferId);
            
            // LinkId is a required foreign key to Csp.BaseOfferLinks with cascade delete, the only
            // cascade among the offer tables: removing a link row removes its header rows with it.
            CreateTable(
                "Csp.BaseOfferLinkHeader",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        LinkId = c.Int(nullable: false),
                        Key = c.String(),
                        Value = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Csp.BaseOfferLinks", t => t.LinkId, cascadeDelete: true)
                .Index(t => t.LinkId);
            
            // Links hang off an offer through a nullable OfferId without cascade and own their
            // headers through the cascading LinkId key, so deleting an offer requires deleting its
            // links first, and each link deletion then removes its headers.
            CreateTable(
                "Csp.BaseOfferLinks",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OfferId = c.String(maxLength: 128),
                        Uri = c.String(),
                        Method = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Csp.BaseOffer", t => t.OfferId)
                .Index(t => t.OfferId);
            
            // Same shape as the category table: nullable OfferId foreign key without cascade, and
            // ProductId is free text with no uniqueness per offer.
            CreateTable(
                "Csp.BaseOfferProduct",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OfferId = c.String(maxLength: 128),
                        ProductId = c.String(),
                        Name = c.String(),
                        Unit = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Csp.BaseOffer", t => t.OfferId)
                .Index(t => t.OfferId);
            
            // Only ProfileId is a foreign key, with cascade, so deleting a pricing profile deletes
            // the mappings where it is ProfileId, while mappings that name it as BaseProfileId
            // stay behind still holding its Id. Nothing forbids the same (ProfileId,
            // BaseProfileId) pair twice.
            CreateTable(
                "dbo.BasePricingProfileMapping",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ProfileId = c.Int(nullable: false),
                        BaseProfileId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PricingProfiles", t => t.ProfileId, cascadeDelete: true)
                .Index(t => t.ProfileId);
            
            // MeteredResourcePricingDataId is a required Long with no foreign key, so it is not
            // checked against dbo.MeteredResourcePricing. Cost and BillableCost are
            // Decimal(19,10), at most 999,999,999.9999999999, while Units and BillableUnits are
            // Double. The StartTime, IsProcessed and IsError indexes let queries seek rows by
            // period or by state; nothing is unique, so the same resource and period may appear
            // twice.
            CreateTable(
                "dbo.BillingDailyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        MeteredResourceDisplayName = c.String(maxLength: 500),
                        Count = c.Int(nullable: false),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ProviderName = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 500),
                        MeteredResourceName = c.String(maxLength: 500),
                        MeteredResourcePricingDataId = c.Long(nullable: false),
                        PropertiesJson = c.String(),
                        Units = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        BillableUnits = c.Double(nullable: false),
                        BillableCost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        IsProcessed = c.Boolean(nullable: false),
                        IsError = c.Boolean(nullable: false),
                        ErrorText = c.String(),
                        PricingProfileHierarchy = c.String(),
                        MarkupPercent = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.StartTime)
                .Index(t => t.IsProcessed)
                .Index(t => t.IsError);
            
            // EventId is the identity key. SubscriptionId, ProviderName, ResourceType and
            // ResourceId each have their own single-column index, so a filter on any one of them
            // can seek. EventType and Status are integers with unbounded ...String companions.
            // CustomPropertiesJson is capped at 4000 characters, Notes at 1000, and ProcessedTime
            // is nullable, unlike CreatedTime.
            CreateTable(
                "dbo.BillingEvents",
                c => new
                    {
                        EventId = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        ProviderName = c.String(maxLength: 128),
                        ResourceType = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 128),
                        EventType = c.Int(nullable: false),
                        EventTypeString = c.String(),
                        Status = c.Int(nullable: false),
                        StatusString = c.String(),
                        CustomPropertiesJson = c.String(maxLength: 4000),
                        CreatedBy = c.String(maxLength: 100),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        ProcessedTime = c.DateTime(precision: 6),
                        ProcessedBy = c.String(maxLength: 100),
                        Notes = c.String(maxLength: 1000),
                    })
                .PrimaryKey(t => t.EventId)
                .Index(t => t.SubscriptionId)
                .Index(t => t.ProviderName)
                .Index(t => t.ResourceType)
                .Index(t => t.ResourceId);
            
            // Each row holds history as one unbounded JSON string with its period bounds; there is
            // no index, so lookups by StartTime scan the table.
            CreateTable(
                "dbo.BillingHistory",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        BillingHistoryJson = c.String(),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Same cost columns as the daily records plus UsageEventId, UsageSource,
            // AggregatedUnits and IsNotReadyForProcessing; UsageEventId is the only nullable
            // number. Cost uses Decimal(19,10) here but Decimal(22,10) in
            // dbo.BillingMonthlyRecords, so the monthly columns hold values up to
            // 999,999,999,999.9999999999 where these stop at 999,999,999.9999999999.
            // IsNotReadyForProcessing gets its own index next to StartTime, IsProcessed and
            // IsError.
            CreateTable(
                "dbo.BillingHourlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UsageEventId = c.Long(),
                        UsageSource = c.String(maxLength: 50),
                        IsNotReadyForProcessing = c.Boolean(nullable: false),
                        AggregatedUnits = c.Double(nullable: false),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ProviderName = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 500),
                        MeteredResourceName = c.String(maxLength: 500),
                        MeteredResourcePricingDataId = c.Long(nullable: false),
                        PropertiesJson = c.String(),
                        Count = c.Int(nullable: false),
                        Units = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        BillableUnits = c.Double(nullable: false),
                        BillableCost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        IsProcessed = c.Boolean(nullable: false),
                        IsError = c.Boolean(nullable: false),
                        ErrorText = c.String(),
                        PricingProfileHierarchy = c.String(),
                        MarkupPercent = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.IsNotReadyForProcessing)
                .Index(t => t.StartTime)
                .Index(t => t.IsProcessed)
                .Index(t => t.IsError);
            
            // SubscriptionId is required and indexed but not a foreign key. Each status
            // (processing, FTP, payment, notification) is stored as an integer and as a ...String
            // text of up to 128 characters. PreviousBalance and LatePaymentFee are Decimal(22,10).
            // RowVersion is rewritten on every update, so concurrent status changes can be
            // detected. Line items and send info reference this table without cascade, so an
            // invoice cannot be deleted while they exist.
            CreateTable(
                "dbo.BillingInvoices",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        AccountUserId = c.String(maxLength: 400),
                        SubscriptionName = c.String(maxLength: 128),
                        InvoiceStartTime = c.DateTime(nullable: false, precision: 6),
                        InvoiceEndTime = c.DateTime(nullable: false, precision: 6),
                        InvoiceCreatedTime = c.DateTime(nullable: false, precision: 6),
                        IsUserInvoicesGrouped = c.Boolean(nullable: false),
                        ProcessingStatus = c.Int(nullable: false),
                        ProcessingToFtpServerStatus = c.Int(nullable: false),
                        PaymentStatus = c.Int(nullable: false),
                        NotificationStatus = c.Int(nullable: false),
                        Messages = c.String(),
                        PreviousBalance = c.Decimal(nullable: false, precision: 22, scale: 10),
                        LatePaymentFee = c.Decimal(nullable: false, precision: 22, scale: 10),
                        IsNotifiedToUser = c.Boolean(nullable: false),
                        ISOCurrencySymbol = c.String(maxLength: 20),
                        CurrencySymbol = c.String(maxLength: 10),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ProcessingStatusString = c.String(maxLength: 128),
                        ProcessingToFtpServerStatusString = c.String(maxLength: 128),
                        PaymentStatusString = c.String(maxLength: 128),
                        NotificationStatusString = c.String(maxLength: 128),
                        ReportedLineItemsJson = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // InvoiceId is a nullable foreign key to dbo.BillingInvoices, so a line item can exist
            // with no invoice, and InvoiceAssociationTime is nullable alongside it. Quantity,
            // UnitPrice and Amount are Decimal(22,10), and nothing in the schema ties Amount to
            // Quantity times UnitPrice. MeteredResourcePricingDataId is a nullable Long without a
            // foreign key.
            CreateTable(
                "dbo.BillingInvoiceLineItems",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        InvoiceId = c.Long(),
                        Description = c.String(),
                        Quantity = c.Decimal(nullable: false, precision: 22, scale: 10),
                        Units = c.String(maxLength: 400),
                        UnitPrice = c.Decimal(nullable: false, precision: 22, scale: 10),
                        Amount = c.Decimal(nullable: false, precision: 22, scale: 10),
                        ServiceType = c.String(),
                        Provider = c.String(),
                        MeteredResourcePricingDataId = c.Long(),
                        StartTime = c.DateTime(precision: 6),
                        EndTime = c.DateTime(precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(precision: 6),
                        InvoiceAssociationTime = c.DateTime(precision: 6),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BillingInvoices", t => t.InvoiceId)
                .Index(t => t.InvoiceId);
            
            // InvoiceId is both the primary key and a foreign key to dbo.BillingInvoices and is
            // not an identity, so each invoice has at most one send-info row, and that row must
            // use an existing invoice Id or the insert fails. The external provider, client and
            // result ids are capped at 1000, 128 and 128 characters. dbo.BillingUserInvoices
            // references this table by the same key.
            CreateTable(
                "dbo.BillingInvoiceSendInfos",
                c => new
                    {
                        InvoiceId = c.Long(nullable: false),
                        SendStatus = c.Int(nullable: false),
                        InvoiceSendCreatedTime = c.DateTime(nullable: false, precision: 6),
                        SendAttemptedTime = c.DateTime(nullable: false, precision: 6),
                        SendCompletedTime = c.DateTime(nullable: false, precision: 6),
                        SendResultMessages = c.String(),
                        Exception = c.String(),
                        ExternalInvoiceProvider = c.String(maxLength: 1000),
                        ExternalClientId = c.String(maxLength: 128),
                        ExternalInvoiceResultId = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.InvoiceId)
                .ForeignKey("dbo.BillingInvoices", t => t.InvoiceId)
                .Index(t => t.InvoiceId);
            
            // Monthly counterpart of the daily and hourly records, with wider Decimal(22,10) costs
            // plus UsageCost and IsMinimumMonthlyFeeApplied. It shares their StartTime,
            // IsProcessed and IsError indexes and, like them, has no foreign key on
            // MeteredResourcePricingDataId.
            CreateTable(
                "dbo.BillingMonthlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Count = c.Int(nullable: false),
                        UsageCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        IsMinimumMonthlyFeeApplied = c.Boolean(nullable: false),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ProviderName = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 500),
                        MeteredResourceName = c.String(maxLength: 500),
                        MeteredResourcePricingDataId = c.Long(nullable: false),
                        PropertiesJson = c.String(),
                        Units = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        BillableUnits = c.Double(nullable: false),
                        BillableCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        IsProcessed = c.Boolean(nullable: false),
                        IsError = c.Boolean(nullable: false),
                        ErrorText = c.String(),
                        PricingProfileHierarchy = c.String(),
                        MarkupPercent = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.StartTime)
                .Index(t => t.IsProcessed)
                .Index(t => t.IsError);
            
            // The index on (SubscriptionId, MeteredResourcePricingDataId) is not unique, so
            // several summaries may exist for one subscription and resource, for example one per
            // period. Count is Double here, unlike the integer Count of the record tables, and
            // ProcessedTime is non-null.
            CreateTable(
                "dbo.BillingMonthlyResourceSummaries",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ProviderName = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        MeteredResourceName = c.String(maxLength: 128),
                        MeteredResourceDisplayName = c.String(maxLength: 500),
                        MeteredResourcePricingDataId = c.Long(nullable: false),
                        Units = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        BillableUnits = c.Double(nullable: false),
                        BillableCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        UsageCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        IsMinimumMonthlyFeeApplied = c.Boolean(nullable: false),
                        Count = c.Double(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        IsProcessed = c.Boolean(nullable: false),
                        IsError = c.Boolean(nullable: false),
                        ErrorText = c.String(),
                        ProcessedTime = c.DateTime(nullable: false, precision: 6),
                        PricingProfileHierarchy = c.String(),
                        MarkupPercent = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingDataId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // The unique index on (SubscriptionId, MeteredResourcePricingDataId, StartTime) allows
            // one running row per subscription, resource and start time: inserting a second row
            // for the same subscription, resource id 7 and the same StartTime fails, so later
            // totals must update the existing row. RowVersion is rewritten on each update, letting
            // concurrent updaters detect each other.
            CreateTable(
                "dbo.BillingMonthlyRunningSummary",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ProviderName = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        MeteredResourceName = c.String(maxLength: 128),
                        MeteredResourceDisplayName = c.String(maxLength: 500),
                        MeteredResourcePricingDataId = c.Long(nullable: false),
                        Units = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        BillableUnits = c.Double(nullable: false),
                        BillableCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        UsageCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        IsMinimumMonthlyFeeApplied = c.Boolean(nullable: false),
                        Count = c.Double(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        IsProcessed = c.Boolean(nullable: false),
                        IsError = c.Boolean(nullable: false),
                        ErrorText = c.String(),
                        ProcessedTime = c.DateTime(nullable: false, precision: 6),
                        PricingProfileHierarchy = c.String(),
                        MarkupPercent = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingDataId, t.StartTime }, unique: true, name: "IX_SubscriptionId_MeteredResourceId_StartTime");
            
            // BillingProfileId is a required Long foreign key to dbo.TenantBasicProfiles with
            // cascade delete, so removing a tenant profile removes its subscription links. The
            // unique (SubscriptionId, BillingProfileId) index forbids linking the same
            // subscription to the same profile twice but lets one subscription link to several
            // profiles.
            CreateTable(
                "dbo.BillingAccountTenantProfiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        SubscriptionName = c.String(),
                        BillingProfileId = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TenantBasicProfiles", t => t.BillingProfileId, cascadeDelete: true)
                .Index(t => new { t.SubscriptionId, t.BillingProfileId }, unique: true);
            
            // UserId and BillingEmailAddress are each unique, so two profiles cannot share a user
            // or a billing email. BillingCountryId is a required and ShippingCountryId a nullable
            // foreign key to dbo.Countries, both without cascade, so a country in use cannot be
            // deleted. Billing fields are required with tight limits, e.g. BillingPostalCode 10
            // and phone and fax 15 characters, so longer values fail to save; shipping fields are
            // all optional.
            CreateTable(
                "dbo.TenantBasicProfiles",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UserId = c.String(nullable: false, maxLength: 255),
                        IsInvoiceManual = c.Boolean(nullable: false),
                        BillingFirstName = c.String(nullable: false, maxLength: 60),
                        BillingLastName = c.String(nullable: false, maxLength: 60),
                        BillingCompany = c.String(maxLength: 40),
                        BillingAddress1 = c.String(nullable: false, maxLength: 60),
                        BillingAddress2 = c.String(maxLength: 60),
                        BillingCity = c.String(nullable: false, maxLength: 50),
                        BillingState = c.String(nullable: false, maxLength: 60),
                        BillingPostalCode = c.String(nullable: false, maxLength: 10),
                        BillingCountryId = c.Long(nullable: false),
                        BillingPhoneNumber = c.String(nullable: false, maxLength: 15),
                        BillingFaxNumber = c.String(nullable: false, maxLength: 15),
                        BillingEmailAddress = c.String(nullable: false, maxLength: 255),
                        CurrencyCode = c.String(nullable: false, maxLength: 15),
                        ShippingFirstName = c.String(maxLength: 60),
                        ShippingLastName = c.String(maxLength: 60),
                        ShippingCompany = c.String(maxLength: 40),
                        ShippingAddress1 = c.String(maxLength: 60),
                        ShippingAddress2 = c.String(maxLength: 60),
                        ShippingCity = c.String(maxLength: 50),
                        ShippingState = c.String(maxLength: 60),
                        ShippingPostalCode = c.String(maxLength: 10),
                        ShippingCountryId = c.Long(),
                        ShippingPhoneNumber = c.String(maxLength: 15),
                        ShippingEmailAddress = c.String(maxLength: 255),
                        ReferredBy = c.String(),
                        SignupState = c.Int(nullable: false),
                        SignupStateString = c.String(maxLength: 128),
                        SignupDate = c.DateTime(precision: 6),
                        Created = c.DateTime(nullable: false, precision: 6),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastUpdated = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedBy = c.String(nullable: false, maxLength: 400),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Countries", t => t.BillingCountryId)
                .ForeignKey("dbo.Countries", t => t.ShippingCountryId)
                .Index(t => t.UserId, unique: true)
                .Index(t => t.BillingCountryId)
                .Index(t => t.BillingEmailAddress, unique: true)
                .Index(t => t.ShippingCountryId);
            
            // Code is required, at most 2 characters and unique, so each code maps to one row. Id
            // is a Long identity, matching the Long country columns of dbo.TenantBasicProfiles.
            CreateTable(
                "dbo.Countries",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Code = c.String(nullable: false, maxLength: 2),
                        Name = c.String(nullable: false, maxLength: 150),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Code, unique: true);
            
            // Keyed by a caller-supplied SubscriptionID and independent of dbo.Subscriptions; only
            // dbo.SubscriptionAddOnReferences references it. States are integers without text
            // companions, and DeletedTime is non-null.
            CreateTable(
                "dbo.BillingSubscriptions",
                c => new
                    {
                        SubscriptionID = c.String(nullable: false, maxLength: 128),
                        SubscriptionName = c.String(),
                        AccountAdminLiveEmailId = c.String(),
                        PlanId = c.String(),
                        State = c.Int(nullable: false),
                        ActivationSyncState = c.Int(nullable: false),
                        Created = c.DateTime(nullable: false, precision: 6),
                        LastErrorMessage = c.String(),
                        OfferCategory = c.String(),
                        OfferFriendlyName = c.String(),
                        QuotaSyncState = c.Int(nullable: false),
                        RegisteredServices = c.String(),
                        ServiceAdminLiveEmailId = c.String(),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.SubscriptionID);
            
            // References dbo.BillingSubscriptions, not dbo.Subscriptions, through a nullable
            // SubscriptionID without cascade. AddOnId and AddOnInstanceId are unbounded text
            // without uniqueness, unlike the unique triple enforced in dbo.SubscriptionAddOns.
            CreateTable(
                "dbo.SubscriptionAddOnReferences",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionID = c.String(maxLength: 128),
                        AddOnId = c.String(),
                        AcquisitionTime = c.DateTime(precision: 6),
                        AddOnInstanceId = c.String(),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BillingSubscriptions", t => t.SubscriptionID)
                .Index(t => t.SubscriptionID);
            
            // AccountUserId is indexed under the custom name AccountUserId, which Down must use
            // when dropping it. SendData_InvoiceId is a nullable foreign key to
            // dbo.BillingInvoiceSendInfos, whose key is an invoice Id, so a user invoice can point
            // at one invoice's send-info row. Status columns, balances and RowVersion mirror
            // dbo.BillingInvoices.
            CreateTable(
                "dbo.BillingUserInvoices",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        AccountUserId = c.String(maxLength: 400),
                        InvoiceStartTime = c.DateTime(nullable: false, precision: 6),
                        InvoiceEndTime = c.DateTime(nullable: false, precision: 6),
                        InvoiceCreatedTime = c.DateTime(nullable: false, precision: 6),
                        ProcessingStatus = c.Int(nullable: false),
                        ProcessingToFtpServerStatus = c.Int(nullable: false),
                        PaymentStatus = c.Int(nullable: false),
                        NotificationStatus = c.Int(nullable: false),
                        IsNotifiedToUser = c.Boolean(nullable: false),
                        Messages = c.String(),
                        ISOCurrencySymbol = c.String(maxLength: 20),
                        CurrencySymbol = c.String(maxLength: 10),
                        PreviousBalance = c.Decimal(nullable: false, precision: 22, scale: 10),
                        LatePaymentFee = c.Decimal(nullable: false, precision: 22, scale: 10),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        ProcessingStatusString = c.String(maxLength: 128),
                        ProcessingToFtpServerStatusString = c.String(maxLength: 128),
                        PaymentStatusString = c.String(maxLength: 128),
                        NotificationStatusString = c.String(maxLength: 128),
                        SendData_InvoiceId = c.Long(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BillingInvoiceSendInfos", t => t.SendData_InvoiceId)
                .Index(t => t.AccountUserId, name: "AccountUserId")
                .Index(t => t.SendData_InvoiceId);
            
            // UserInvoiceId is a nullable foreign key without cascade, so a user invoice cannot be
            // deleted while line items reference it. The columns mirror
            // dbo.BillingInvoiceLineItems, without InvoiceAssociationTime.
            CreateTable(
                "dbo.BillingUserInvoiceLineItems",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UserInvoiceId = c.Long(),
                        Description = c.String(),
                        Quantity = c.Decimal(nullable: false, precision: 22, scale: 10),
                        Units = c.String(maxLength: 400),
                        UnitPrice = c.Decimal(nullable: false, precision: 22, scale: 10),
                        Amount = c.Decimal(nullable: false, precision: 22, scale: 10),
                        ServiceType = c.String(),
                        Provider = c.String(),
                        MeteredResourcePricingDataId = c.Long(),
                        StartTime = c.DateTime(precision: 6),
                        EndTime = c.DateTime(precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(precision: 6),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BillingUserInvoices", t => t.UserInvoiceId)
                .Index(t => t.UserInvoiceId);
            
            // Base row for a payment method; AccountNumberMask is required, capped at 20
            // characters and indexed but not unique. Payment.CreditCardPaymentMethods reuses this
            // Id as its own key without cascade, and Payment.TenantPaymentProfiles references it
            // with cascade, so deleting a method removes the profiles using it but fails while a
            // credit-card row with the same Id remains.
            CreateTable(
                "Payment.PaymentMethods",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        AccountNumberMask = c.String(nullable: false, maxLength: 20),
                        IsDisabled = c.Boolean(nullable: false),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        Created = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedBy = c.String(nullable: false, maxLength: 400),
                        LastUpdated = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.AccountNumberMask);
            
            // The unique (SubscriptionId, CustomerId) index allows one profile per subscription
            // and customer. Both columns are nullable, and because SQL Server treats NULLs as
            // equal in a unique index, only one row may have both null, and only one row per
            // customer may have a null SubscriptionId. Address lines are capped at 60 characters
            // and EmailId at 254.
            CreateTable(
                "Csp.CustomerProfile",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        CustomerId = c.String(maxLength: 400),
                        WapUserId = c.String(maxLength: 254),
                        FirstName = c.String(),
                        LastName = c.String(),
                        CompanyName = c.String(),
                        EmailId = c.String(maxLength: 254),
                        TenantId = c.String(maxLength: 400),
                        AddressLine1 = c.String(maxLength: 60),
                        AddressLine2 = c.String(maxLength: 60),
                        City = c.String(),
                        Region = c.String(),
                        State = c.String(),
                        PostalCode = c.String(),
                        Country = c.String(),
                        PhoneNumber = c.String(),
                        Language = c.String(),
                        Culture = c.String(),
                        Domain = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        Status = c.String(),
                        SignupState = c.Int(nullable: false),
                        SignupStateString = c.String(maxLength: 128),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.CustomerId }, unique: true);
            
            // No index or foreign key beyond the identity Id, so the same OfferSubscriptionId can
            // be stored twice and lookups by CustomerId scan the table. Status and BillingType are
            // free text, Quantity a required integer.
            CreateTable(
                "Csp.CustomerSubscriptions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.String(maxLength: 400),
                        CustomerName = c.String(),
                        OfferSubscriptionId = c.String(),
                        OfferId = c.String(),
                        OfferName = c.String(),
                        FriendlyName = c.String(),
                        UnitType = c.String(),
                        Quantity = c.Int(nullable: false),
                        Status = c.String(),
                        BillingType = c.String(),
                        PartnerId = c.String(),
                        CreatedDate = c.DateTime(nullable: false, precision: 6),
                        CommitmentEndDate = c.DateTime(nullable: false, precision: 6),
                        EffectiveStartDate = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Each row holds one cost figure for a StartTime to EndTime span; CostPerDay is
            // Decimal(22,10), and no unique index prevents two rows for the same span.
            CreateTable(
                "dbo.DashboardDailyCostSummary",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CurrencySymbol = c.String(),
                        ISOCurrencySymbol = c.String(),
                        CostPerDay = c.Decimal(nullable: false, precision: 22, scale: 10),
                    })
                .PrimaryKey(t => t.Id);
            
            // ScopeType and ScopeId identify what each row reports on. No unique index exists, so
            // nothing stops two rows for the same scope and period. All amounts are
            // Decimal(19,10), up to 999,999,999.9999999999.
            CreateTable(
                "dbo.DailyTenantCostReport",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        ScopeType = c.String(maxLength: 128),
                        ScopeId = c.String(maxLength: 128),
                        ISOCurrencyCode = c.String(),
                        CurrencySymbol = c.String(),
                        ActualTotalCost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        TotalCredits = c.Decimal(nullable: false, precision: 19, scale: 10),
                        TaxAmount = c.Decimal(nullable: false, precision: 19, scale: 10),
                        UserCredits = c.Decimal(nullable: false, precision: 19, scale: 10),
                        BillableCost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // DeploymentId is a Long identity. The composite index on (ResourceId, ResourceType)
            // supports lookups by resource and is not unique, so a resource may have many
            // deployments. RowVersion is rewritten on every update, so concurrent status writers
            // can detect a stale row.
            CreateTable(
                "dbo.Deployments",
                c => new
                    {
                        DeploymentId = c.Long(nullable: false, identity: true),
                        DeploymentName = c.String(maxLength: 128),
                        OwnerId = c.String(maxLength: 128),
                        OwnerEmailId = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 128),
                        ResourceType = c.String(maxLength: 128),
                        ResourceName = c.String(maxLength: 128),
                        OperationTemplateJson = c.String(),
                        InputParametersJson = c.String(),
                        StatusString = c.String(maxLength: 50),
                        Status = c.Int(nullable: false),
                        Message = c.String(),
                        Exception = c.String(),
                        CreatedOn = c.DateTime(nullable: false, precision: 6),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        CompletedTime = c.DateTime(nullable: false, precision: 6),
                        AssignedAgentId = c.String(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.DeploymentId)
                .Index(t => new { t.ResourceId, t.ResourceType });
            
            // DeploymentId is a required foreign key with cascade delete, so deleting a deployment
            // deletes all its operations. Order is an integer without uniqueness, so two
            // operations of one deployment may share an order value. Retry state, PercentComplete
            // and result fields live on the row, and RowVersion guards concurrent updates; the
            // name, label and description are each capped at 2048 characters.
            CreateTable(
                "dbo.Operations",
                c => new
                    {
                        OperationId = c.Long(nullable: false, identity: true),
                        OperationName = c.String(maxLength: 2048),
                        OperationLabel = c.String(maxLength: 2048),
                        OperationDesc = c.String(maxLength: 2048),
                        Order = c.Int(nullable: false),
                        DeploymentId = c.Long(nullable: false),
                        ExecutionStatus = c.Int(nullable: false),
                        ExecutionStatusString = c.String(maxLength: 50),
                        OperationProviderName = c.String(maxLength: 1000),
                        AssignedAgentId = c.String(),
                        InputParametersJson = c.String(),
                        CreatedOn = c.DateTime(nullable: false, precision: 6),
                        LastOperationTime = c.DateTime(nullable: false, precision: 6),
                        LastOperationMessage = c.String(),
                        LastOperationId = c.Long(nullable: false),
                        TimeoutSeconds = c.Int(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        CompletedTime = c.DateTime(nullable: false, precision: 6),
                        AsyncStateJson = c.String(),
                        ResultStatus = c.Int(nullable: false),
                        ResultStatusString = c.String(maxLength: 50),
                        ResultException = c.String(),
                        ResultMessage = c.String(),
                        ResultDataJson = c.String(),
                        PercentComplete = c.Double(nullable: false),
                        ResultTimestamp = c.DateTime(nullable: false, precision: 6),
                        MaxRetryAttempts = c.Int(nullable: false),
                        RetryCount = c.Int(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        IsSkip = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.OperationId)
                .ForeignKey("dbo.Deployments", t => t.DeploymentId, cascadeDelete: true)
                .Index(t => t.DeploymentId);
            
            // EventId and DeploymentId are required Longs without foreign keys or indexes, so
            // neither is checked against dbo.BillingEvents or dbo.Deployments, and deleting a
            // deployment leaves its trigger rows in place.
            CreateTable(
                "dbo.DeploymentTriggers",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        EventId = c.Long(nullable: false),
                        DeploymentId = c.Long(nullable: false),
                        CreatedBy = c.String(maxLength: 100),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Each row holds a full message, with attachments as one unbounded binary column and
            // recipients as unbounded text. DispatchTimestamp and LastUpdatedTimestamp are
            // nullable, unlike CreatedTimestamp. No index covers Status, so selecting rows by
            // status scans the table.
            CreateTable(
                "dbo.EmailDispatchQueue",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        From = c.String(),
                        To = c.String(),
                        AdditionalTos = c.String(),
                        CC = c.String(),
                        BCC = c.String(),
                        ReplyTo = c.String(),
                        Subject = c.String(),
                        EmailBody = c.String(),
                        ContentType = c.String(),
                        DispatchErrorMessage = c.String(),
                        Attachments = c.Binary(),
                        AttachmentsFileName = c.String(),
                        Status = c.Int(nullable: false),
                        StatusString = c.String(maxLength: 50),
                        CreatedTimestamp = c.DateTime(nullable: false, precision: 6),
                        DispatchTimestamp = c.DateTime(precision: 6),
                        LastUpdatedTimestamp = c.DateTime(precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Keyed by an Int identity with no index on SubscriptionId or CustomerTenantId. Event
            // is capped at 400 characters, Errored is a required flag, and RowVersion lets
            // concurrent updates be detected.
            CreateTable(
                "Csp.EventsLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        CustomerTenantId = c.String(maxLength: 128),
                        Event = c.String(maxLength: 400),
                        Errored = c.Boolean(nullable: false),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedBy = c.String(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id);
            
            // Two nullable foreign keys without cascade: SubscriptionId to dbo.Subscriptions and
            // SubscriptionPromotion_Id, an Int matching SubscriptionPromotions.Id, to
            // dbo.SubscriptionPromotions. Neither parent can be deleted while credits reference
            // it. Credits and PlanCreditsAmount are Decimal(18,2), and ExpiryDate is nullable.
            CreateTable(
                "dbo.ExclusiveSubscriptionCredits",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        PromotionType = c.Int(nullable: false),
                        PromotionTypeString = c.String(maxLength: 128),
                        Credits = c.Decimal(nullable: false, precision: 18, scale: 2),
                        IsDeleted = c.Boolean(nullable: false),
                        HasPlanLevelCredits = c.Boolean(nullable: false),
                        PlanCreditsAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ExpiryDate = c.DateTime(precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        SubscriptionPromotion_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .ForeignKey("dbo.SubscriptionPromotions", t => t.SubscriptionPromotion_Id)
                .Index(t => t.SubscriptionId)
                .Index(t => t.SubscriptionPromotion_Id);
            
            // The unique index IX_SubscriptionId_CustomerId_OfferId_LicenseStartTime covers
            // SubscriptionId, CustomerTenantId, OfferId and LicenseStartTime, so a second row with
            // the same four values fails and a changed quantity for the same start must update the
            // existing row. LicenseEndTime is nullable, and the JSON columns are capped at 4000
            // characters.
            CreateTable(
                "Csp.LicensePurchaseLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        AdminId = c.String(),
                        CustomerTenantId = c.String(maxLength: 128),
                        CspSubscriptionId = c.String(maxLength: 128),
                        OfferId = c.String(maxLength: 128),
                        OfferName = c.String(maxLength: 400),
                        Quantity = c.Int(nullable: false),
                        LicenseStartTime = c.DateTime(nullable: false, precision: 6),
                        LicenseEndTime = c.DateTime(precision: 6),
                        PropertiesJson = c.String(maxLength: 4000),
                        ResourcesJson = c.String(maxLength: 4000),
                        UpdatedByUser = c.String(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.CustomerTenantId, t.OfferId, t.LicenseStartTime }, unique: true, name: "IX_SubscriptionId_CustomerId_OfferId_LicenseStartTime");
            
            // Keyed by Type itself, so there is one row per Type value; inserting an existing Type
            // violates the key, so the row must be updated instead. ExpirationTime is required and
            // Identifier is nullable, unbounded text.
            CreateTable(
                "dbo.MasterSlaveDetails",
                c => new
                    {
                        Type = c.String(nullable: false, maxLength: 128),
                        Identifier = c.String(),
                        ExpirationTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Type);
            
            // Indexed by UserId and by SubscriptionID, the latter under the custom name
            // IX_SubscriptionId also used in dbo.AlertRules, which is allowed because index names
            // are per table. Level and Trigger are integers; only Level has a text companion.
            // Title is capped at 128 characters.
            CreateTable(
                "dbo.NotificationEvents",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UserId = c.String(maxLength: 400),
                        SubscriptionID = c.String(maxLength: 128),
                        Timestamp = c.DateTime(nullable: false, precision: 6),
                        Title = c.String(maxLength: 128),
                        Description = c.String(),
                        EmailBody = c.String(),
                        SMSText = c.String(),
                        Level = c.Int(nullable: false),
                        LevelString = c.String(maxLength: 50),
                        ReferenceId = c.String(),
                        Trigger = c.Int(nullable: false),
                        TriggeredBy = c.String(),
                        IsDismissed = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.UserId)
                .Index(t => t.SubscriptionID, name: "IX_SubscriptionId");
            
            // PartnerId is a required foreign key to Csp.Partners with cascade delete, so removing
            // a partner removes its configuration rows; PartnerId is not unique here, so one
            // partner may have several configurations. AuthenticationType is capped at 10
            // characters, and both price margins are Decimal(18,2).
            CreateTable(
                "Csp.PartnerConfiguration",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PartnerId = c.Int(nullable: false),
                        AuthenticationType = c.String(maxLength: 10),
                        PartnerServiceApiEndpoint = c.String(),
                        AuthenticationAuthorityEndpoint = c.String(),
                        AzureActiveDirectoryGraphApiEndpoint = c.String(),
                        AppUserAuthApplicationId = c.String(),
                        CommonDomain = c.String(),
                        ResourceUrl = c.String(),
                        RedirectUrl = c.String(),
                        UserName = c.String(),
                        SecurePassword = c.String(),
                        ResellerMarket = c.String(),
                        LicenseOfferPriceMargin = c.Decimal(nullable: false, precision: 18, scale: 2),
                        UsageOfferPriceMargin = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Csp.Partners", t => t.PartnerId, cascadeDelete: true)
                .Index(t => t.PartnerId);
            
            // PartnerId is an Int identity, matching the Int PartnerId in
            // Csp.PartnerConfiguration; Name and MpnId are capped at 128 and 20 characters and
            // neither is unique.
            CreateTable(
                "Csp.Partners",
                c => new
                    {
                        PartnerId = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 128),
                        MpnId = c.String(maxLength: 20),
                    })
                .PrimaryKey(t => t.PartnerId);
            
            // Name is required and unique, so each connection name appears once. The
            // implementation type name and assembly path are required strings of up to 500 and
            // 1000 characters. Payment.TenantPaymentProfiles references this table with cascade
            // delete, so deleting a connection removes those profiles and, through their own
            // cascade, their payments.
            CreateTable(
                "Payment.PaymentGatewayConnections",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128),
                        PaymentGatewayImplTypeName = c.String(nullable: false, maxLength: 500),
                        PaymentGatewayAssemblyPath = c.String(nullable: false, maxLength: 1000),
                        IsDisabled = c.Boolean(nullable: false),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        Created = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedBy = c.String(nullable: false, maxLength: 400),
                        LastUpdated = c.DateTime(nullable: false, precision: 6),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
            // PaymentGatewayConnectionId and TenantPaymentProfileId are indexed Longs but not
            // foreign keys, so transactions remain after the profile or connection they name is
            // deleted. TransactionUniqueId is a required Guid without a unique index, so the
            // database does not reject a repeated value. Amount is Decimal(18,2), Payload is
            // required unbounded text, and the response fields are capped between 25 and 255
            // characters.
            CreateTable(
                "Payment.PaymentTransactions",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        PaymentGatewayConnectionId = c.Long(nullable: false),
                        CommunicationType = c.Int(nullable: false),
                        TenantPaymentProfileId = c.Long(nullable: false),
                        TransactionType = c.String(nullable: false, maxLength: 50),
                        GatewayTransactionType = c.String(nullable: false, maxLength: 50),
                        ReferenceNumber = c.String(nullable: false, maxLength: 50),
                        TransactionUniqueId = c.Guid(nullable: false),
                        Amount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ResponseCode = c.String(maxLength: 25),
                        ResponseDecision = c.String(maxLength: 50),
                        ResponseMessage = c.String(maxLength: 255),
                        Payload = c.String(nullable: false),
                        IsProcessedSuccessfully = c.Boolean(nullable: false),
                        ProcessedMessage = c.String(maxLength: 255),
                        Created = c.DateTime(nullable: false, precision: 6),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastUpdated = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedBy = c.String(nullable: false, maxLength: 400),
                        CreatedBySource = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.PaymentGatewayConnectionId)
                .Index(t => t.TenantPaymentProfileId);
            
            // Nullable OfferId foreign key to Csp.BaseOffer without cascade; PrerequisiteOffers is
            // a single unbounded text column per row rather than rows of its own.
            CreateTable(
                "Csp.PrerequisiteOffer",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OfferId = c.String(maxLength: 128),
                        PrerequisiteOffers = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Csp.BaseOffer", t => t.OfferId)
                .Index(t => t.OfferId);
            
            // Only SubscriptionId is indexed; EventId is required but neither unique nor a foreign
            // key. ProcessedTime is non-null, so rows with IsProcessed false still carry a value
            // there. RowVersion lets concurrent processors detect that a row changed since they
            // read it.
            CreateTable(
                "dbo.RawUsageRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UsageSource = c.String(maxLength: 50),
                        EventId = c.Long(nullable: false),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ExternalRecordId = c.String(maxLength: 128),
                        ProviderName = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        ResourceId = c.String(maxLength: 128),
                        PropertiesJson = c.String(),
                        ResourcesJson = c.String(),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        ProcessedTime = c.DateTime(nullable: false, precision: 6),
                        IsProcessed = c.Boolean(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // RemainingCredit and AppliedCredit are Decimal(19,10). The StartDate index is named
            // IX_StartTime, so dropping it needs that name, not one derived from the column;
            // CreditType, EndDate and SubscriptionId get default-named indexes.
            // ResourceCreditDefinitionId is a required Long without a foreign key.
            CreateTable(
                "dbo.ResourceCreditAllocations",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        ResourceCreditDefinitionId = c.Long(nullable: false),
                        CreditType = c.Int(nullable: false),
                        CreditTypeString = c.String(),
                        RemainingCredit = c.Decimal(nullable: false, precision: 19, scale: 10),
                        AppliedCredit = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartDate = c.DateTime(nullable: false, precision: 6),
                        EndDate = c.DateTime(nullable: false, precision: 6),
                        UpdatedBy = c.String(maxLength: 200),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId)
                .Index(t => t.CreditType)
                .Index(t => t.StartDate, name: "IX_StartTime")
                .Index(t => t.EndDate);
            
            // Carries both a single-column SubscriptionId index and a composite (SubscriptionId,
            // MeteredResourcePricingName) index, plus indexes on CreditFrequency, EndDate and
            // StartDate. The StartDate index again uses the name IX_StartTime, allowed because
            // names only need to be unique per table. StartDate and EndDate are nullable, so a
            // definition may have no date bounds, and Credit is Decimal(19,10).
            CreateTable(
                "dbo.ResourceCreditDefinitions",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        ProviderName = c.String(),
                        ServiceType = c.String(),
                        MeteredResourcePricingName = c.String(maxLength: 128),
                        CreditType = c.Int(nullable: false),
                        CreditTypeString = c.String(),
                        CreditFrequency = c.Int(nullable: false),
                        CreditFrequencyString = c.String(),
                        FilterPropertiesJson = c.String(maxLength: 4000),
                        Credit = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartDate = c.DateTime(precision: 6),
                        EndDate = c.DateTime(precision: 6),
                        CreatedBy = c.String(maxLength: 200),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedBy = c.String(maxLength: 200),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingName })
                .Index(t => t.CreditFrequency)
                .Index(t => t.StartDate, name: "IX_StartTime")
                .Index(t => t.EndDate);
            
            // BeforeApplyCredit and AfterApplyCredit are Decimal(18,2) while the allocation
            // credits are Decimal(19,10), so a value such as 12.3456789 stored here keeps only two
            // fractional digits. The definition and allocation ids are required Longs without
            // foreign keys; only SubscriptionId is indexed.
            CreateTable(
                "dbo.ResourceCreditOperations",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        ResourceCreditDefinitionId = c.Long(nullable: false),
                        ResourceCreditAllocationId = c.Long(nullable: false),
                        CreditTypeString = c.String(),
                        BeforeApplyCredit = c.Decimal(nullable: false, precision: 18, scale: 2),
                        AfterApplyCredit = c.Decimal(nullable: false, precision: 18, scale: 2),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedBy = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // Each row holds required Long CurrentValue, MaxValue, MinValue and Limit figures for
            // one resource. SubscriptionId is up to 400 characters and, like every other column,
            // not indexed, so lookups by subscription scan the table.
            CreateTable(
                "dbo.ResourceUtilization",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 400),
                        AdminId = c.String(),
                        Provider = c.String(),
                        ResourceName = c.String(),
                        ResourceUnitDisplayName = c.String(),
                        CurrentValue = c.Long(nullable: false),
                        MaxValue = c.Long(nullable: false),
                        MinValue = c.Long(nullable: false),
                        Limit = c.Long(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedBy = c.String(maxLength: 200),
                    })
                .PrimaryKey(t => t.Id);
            
            // SubscriptionId is a nullable foreign key to dbo.Subscriptions without cascade;
            // BillableAmount is Decimal(18,2). DeletedTime and ProcessedTime are non-null, so rows
            // that are neither deleted nor processed still need values there.
            CreateTable(
                "dbo.ServiceCatalogTransactionLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        AdminId = c.String(),
                        OfferId = c.String(),
                        OfferName = c.String(),
                        Description = c.String(),
                        BillableAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        IsProcessed = c.Boolean(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                        ProcessedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // Keyed by StateName itself, so each state name holds exactly one row with LastUsageId
            // and the processing times; LastSeenTime is the only nullable time. Inserting an
            // existing name fails, so progress must be updated in place.
            CreateTable(
                "dbo.UsageProcessingStates",
                c => new
                    {
                        StateName = c.String(nullable: false, maxLength: 128),
                        LastUsageId = c.Long(nullable: false),
                        LastUsageIdData = c.String(),
                        LastProcessedTime = c.DateTime(nullable: false, precision: 6),
                        LastSeenTime = c.DateTime(precision: 6),
                    })
                .PrimaryKey(t => t.StateName);
            
            // The unique index on (SubscriptionId, AddOnId, AddOnInstanceId) stops the same add-on
            // instance being recorded twice for one subscription. All three columns are nullable,
            // and NULLs count as equal in the unique check, so only one row may carry a given
            // combination even with NULLs in it. A separate non-unique SubscriptionId index also
            // exists, and Down drops both.
            CreateTable(
                "dbo.SubscriptionAddOns",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        AddOnId = c.String(maxLength: 128),
                        AddOnInstanceId = c.String(maxLength: 128),
                        IsDeleted = c.Boolean(nullable: false),
                        AddOnName = c.String(maxLength: 600),
                        AdminId = c.String(maxLength: 128),
                        MonthlyAddOnFee = c.Decimal(nullable: false, precision: 18, scale: 2),
                        AcquisitionTime = c.DateTime(precision: 6),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId)
                .Index(t => new { t.SubscriptionId, t.AddOnId, t.AddOnInstanceId }, unique: true, name: "IX_SubscriptionId_AddOnId_InstanceId");
            
            // Nullable SubscriptionId foreign key without cascade; CreditAmount is Decimal(18,2)
            // and CreditSourceString is unbounded free text.
            CreateTable(
                "dbo.SubscriptionCreditsApplied",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        CreditAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CreditSourceString = c.String(),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // ExternalSubscriptionId is required but unbounded, so it cannot be indexed and
            // nothing keeps it unique; RegisteredSubscriptionId is nullable. Lookups in either
            // direction scan the table.
            CreateTable(
                "dbo.SubscriptionMapper",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ExternalSubscriptionId = c.String(nullable: false),
                        RegisteredSubscriptionId = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // The two foreign keys behave differently: PricingProfileId is required with cascade
            // delete, so deleting a pricing profile deletes these log rows, while SubscriptionId
            // is nullable without cascade, so a subscription cannot be deleted while rows point at
            // it. Both fee columns are Decimal(22,10), and SubscriptionDeletedTime is non-null
            // even when IsSubscriptionDeleted is false.
            CreateTable(
                "dbo.SubscriptionMinimumMonthlyFeeLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AdminId = c.String(),
                        PricingProfileId = c.Int(nullable: false),
                        SubscriptionId = c.String(maxLength: 128),
                        SubscriptionUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        MinimumMonthlyFee = c.Decimal(nullable: false, precision: 22, scale: 10),
                        IsProcessed = c.Boolean(nullable: false),
                        IsSubscriptionDeleted = c.Boolean(nullable: false),
                        SubscriptionDeletedTime = c.DateTime(nullable: false, precision: 6),
                        StartTime = c.DateTime(nullable: false, precision: 6),
                        EndTime = c.DateTime(nullable: false, precision: 6),
                        BillableMinimumMonthlyFee = c.Decimal(nullable: false, precision: 22, scale: 10),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PricingProfiles", t => t.PricingProfileId, cascadeDelete: true)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.PricingProfileId)
                .Index(t => t.SubscriptionId);
            
            // Holds key and value pairs per subscription through a nullable foreign key without
            // cascade. Key is unbounded text with no unique index, so the same key may appear
            // twice for one subscription.
            CreateTable(
                "dbo.SubscriptionProperties",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        Key = c.String(),
                        Value = c.String(),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
            // Both foreign keys cascade: deleting a payment gateway connection or a payment method
            // deletes the profiles that use it, and then their Payment.TenantPayments rows. The
            // unique (TenantBasicProfileId, PaymentMethodId) index lets a tenant attach each
            // payment method once, and PaymentGatewayUserProfileIdentifier is unique across all
            // profiles. TenantBasicProfileId has no foreign key. CurrencyCode is capped at 3
            // characters.
            CreateTable(
                "Payment.TenantPaymentProfiles",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        TenantBasicProfileId = c.Long(nullable: false),
                        PaymentGatewayConnectionId = c.Long(nullable: false),
                        CurrencyCode = c.String(nullable: false, maxLength: 3),
                        PaymentMethodId = c.Long(nullable: false),
                        PaymentGatewayUserProfileIdentifier = c.String(nullable: false, maxLength: 1000),
                        PaymentGatewayImplTypeName = c.String(nullable: false, maxLength: 1000),
                        PaymentGatewayAssemblyPath = c.String(nullable: false, maxLength: 1000),
                        IsDefault = c.Boolean(nullable: false),
                        Created = c.DateTime(nullable: false, precision: 6),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        LastUpdated = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedBy = c.String(nullable: false, maxLength: 400),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Payment.PaymentGatewayConnections", t => t.PaymentGatewayConnectionId, cascadeDelete: true)
                .ForeignKey("Payment.PaymentMethods", t => t.PaymentMethodId, cascadeDelete: true)
                .Index(t => new { t.TenantBasicProfileId, t.PaymentMethodId }, unique: true, name: "IX_TenantProfileId_PaymentMethodId")
                .Index(t => t.PaymentGatewayConnectionId)
                .Index(t => t.PaymentGatewayUserProfileIdentifier, unique: true);
            
            // TenantPaymentProfileId is a required foreign key with cascade delete, the last link
            // of the chain from connections and methods through profiles, so a payment row
            // disappears together with its profile. Amount is Decimal(18,2), and CreatedSource is
            // capped at 25 characters.
            CreateTable(
                "Payment.TenantPayments",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        TenantPaymentProfileId = c.Long(nullable: false),
                        Amount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        PaymentGatewayImplTypeName = c.String(nullable: false, maxLength: 500),
                        PaymentGatewayAssemblyPath = c.String(nullable: false, maxLength: 1000),
                        Created = c.DateTime(nullable: false, precision: 6),
                        CreatedBy = c.String(nullable: false, maxLength: 400),
                        CreatedSource = c.String(nullable: false, maxLength: 25),
                        CustomPropertiesString = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Payment.TenantPaymentProfiles", t => t.TenantPaymentProfileId, cascadeDelete: true)
                .Index(t => t.TenantPaymentProfileId);
            
            // Same pattern as Csp.PrerequisiteOffer: a nullable OfferId foreign key to
            // Csp.BaseOffer without cascade and one unbounded text column for the targets.
            CreateTable(
                "Csp.UpgradeTargetOffer",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OfferId = c.String(maxLength: 128),
                        UpgradeTargetOffer = c.String(),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsDeleted = c.Boolean(nullable: false),
                        DeletedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Csp.BaseOffer", t => t.OfferId)
                .Index(t => t.OfferId);
            
            // ExtensionId is required, but no index or unique key covers it, so the same extension
            // and Time may be recorded twice and lookups scan the table; RetryCount, IsProcessed
            // and IsError are required.
            CreateTable(
                "dbo.UsageExtensionProcessingStatus",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        ExtensionId = c.String(nullable: false, maxLength: 128),
                        UserId = c.String(maxLength: 400),
                        SubscriptionId = c.String(maxLength: 128),
                        Time = c.DateTime(nullable: false, precision: 6),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        UpdatedTime = c.DateTime(nullable: false, precision: 6),
                        IsProcessed = c.Boolean(nullable: false),
                        IsError = c.Boolean(nullable: false),
                        RetryCount = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // The index on (UserId, ISOCurrencySymbol) is not unique, so the database allows two
            // balance rows for one user and currency. CreditBalance is Decimal(18,2), up to
            // 9,999,999,999,999,999.99, and LastNotifiedAlertRuleId is a required Long without a
            // foreign key.
            CreateTable(
                "dbo.UserCredits",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UserId = c.String(maxLength: 300),
                        ISOCurrencySymbol = c.String(maxLength: 20),
                        CreditBalance = c.Decimal(nullable: false, precision: 18, scale: 2),
                        IsLowCreditsCheckerEnabled = c.Boolean(nullable: false),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                        LastUpdatedTime = c.DateTime(nullable: false, precision: 6),
                        LastNotifiedTime = c.DateTime(precision: 6),
                        LastNotifiedAlertRuleId = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.UserId, t.ISOCurrencySymbol });
            
            // Each row records one Amount for a user and currency with who added it and a comment
            // of up to 1000 characters; there is no index, so reading one user's entries scans the
            // table.
            CreateTable(
                "dbo.UserCreditsLog",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UserId = c.String(maxLength: 200),
                        ISOCurrencySymbol = c.String(maxLength: 20),
                        Amount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        AddedBy = c.String(maxLength: 200),
                        Comments = c.String(maxLength: 1000),
                        CreatedTime = c.DateTime(nullable: false, precision: 6),
                    })
                .PrimaryKey(t => t.Id);
            
            // Id is not an identity: it is both the primary key and a foreign key to
            // Payment.PaymentMethods.Id, so a credit-card row extends exactly one payment method
            // and must be inserted after that method, reusing its Id. The foreign key has no
            // cascade, so the method row cannot be deleted while this row exists. ExpiryDate is
            // text of at most seven characters and CardType of at most three.
            CreateTable(
                "Payment.CreditCardPaymentMethods",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        CardType = c.String(nullable: false, maxLength: 3),
                        CardTypeString = c.String(nullable: false, maxLength: 50),
                        CardScheme = c.String(maxLength: 50),
                        ExpiryDate = c.String(nullable: false, maxLength: 7),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Payment.PaymentMethods", t => t.Id)
                .Index(t => t.Id);
            
        }
        
        /// <summary>
        /// Undoes Up and destroys all data in these tables. It drops every foreign key first, then
        /// every index, then every table; once no foreign key remains, tables can be dropped in any
        /// order, which is why, for example, Csp.Partners can go before Csp.PartnerConfiguration.
        /// </summary>
        public override void Down()
        {
            // Each foreign key is identified by dependent table, column and principal table,
            // exactly as declared in Up; all 34 keys are removed here because SQL Server refuses
            // to drop a table that a foreign key still references.
            DropForeignKey("Payment.CreditCardPaymentMethods", "Id", "Payment.PaymentMethods");
            DropForeignKey("Csp.UpgradeTargetOffer", "OfferId", "Csp.BaseOffer");
            DropForeignKey("Payment.TenantPayments", "TenantPaymentProfileId", "Payment.TenantPaymentProfiles");
            DropForeignKey("Payment.TenantPaymentProfiles", "PaymentMethodId", "Payment.PaymentMethods");
            DropForeignKey("Payment.TenantPaymentProfiles", "PaymentGatewayConnectionId", "Payment.PaymentGatewayConnections");
            DropForeignKey("dbo.SubscriptionProperties", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionMinimumMonthlyFeeLog", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionMinimumMonthlyFeeLog", "PricingProfileId", "dbo.PricingProfiles");
            DropForeignKey("dbo.SubscriptionCreditsApplied", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionAddOns", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.ServiceCatalogTransactionLog", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("Csp.PrerequisiteOffer", "OfferId", "Csp.BaseOffer");
            DropForeignKey("Csp.PartnerConfiguration", "PartnerId", "Csp.Partners");
            DropForeignKey("dbo.ExclusiveSubscriptionCredits", "SubscriptionPromotion_Id", "dbo.SubscriptionPromotions");
            DropForeignKey("dbo.ExclusiveSubscriptionCredits", "SubscriptionId", "dbo.Subscriptions");
            // Removing this cascading key means the later drop of dbo.Deployments no longer
            // deletes Operations rows through it; both tables are dropped anyway.
            DropForeignKey("dbo.Operations", "DeploymentId", "dbo.Deployments");
            DropForeignKey("dbo.BillingUserInvoiceLineItems", "UserInvoiceId", "dbo.BillingUserInvoices");
            DropForeignKey("dbo.BillingUserInvoices", "SendData_InvoiceId", "dbo.BillingInvoiceSendInfos");
            DropForeignKey("dbo.SubscriptionAddOnReferences", "SubscriptionID", "dbo.BillingSubscriptions");
            DropForeignKey("dbo.BillingAccountTenantProfiles", "BillingProfileId", "dbo.TenantBasicProfiles");
            DropForeignKey("dbo.TenantBasicProfiles", "ShippingCountryId", "dbo.Countries");
            DropForeignKey("dbo.TenantBasicProfiles", "BillingCountryId", "dbo.Countries");
            // Removes the shared-key link between send infos and invoices; the link from
            // dbo.BillingUserInvoices to send infos was removed a few calls earlier, so neither
            // table is referenced any more.
            DropForeignKey("dbo.BillingInvoiceSendInfos", "InvoiceId", "dbo.BillingInvoices");
            DropForeignKey("dbo.BillingInvoiceLineItems", "InvoiceId", "dbo.BillingInvoices");
            DropForeignKey("dbo.BasePricingProfileMapping", "ProfileId", "dbo.PricingProfiles");
            DropForeignKey("Csp.BaseOfferProduct", "OfferId", "Csp.BaseOffer");
            DropForeignKey("Csp.BaseOfferLinkHeader", "LinkId", "Csp.BaseOfferLinks");
            DropForeignKey("Csp.BaseOfferLinks", "OfferId", "Csp.BaseOffer");
            DropForeignKey("Csp.BaseOfferCategory", "OfferId", "Csp.BaseOffer");
            DropForeignKey("dbo.AddOnRequestStatus", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.Subscriptions", "QuotaId", "dbo.Quota");
            DropForeignKey("dbo.SubscriptionPromotions", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.Subscriptions", "PricingProfileId", "dbo.PricingProfiles");
            DropForeignKey("dbo.MeteredResourcePricing", "PricingProfileId", "dbo.PricingProfiles");
            // Indexes created from a column list are dropped by the same list, from which EF
            // derives the default name IX_ followed by the columns joined with underscores; here
            // that gives IX_Id.
            DropIndex("Payment.CreditCardPaymentMethods", new[] { "Id" });
            // The column list derives the name IX_UserId_ISOCurrencySymbol, matching the unnamed
            // composite index created in Up.
            DropIndex("dbo.UserCredits", new[] { "UserId", "ISOCurrencySymbol" });
            DropIndex("Csp.UpgradeTargetOffer", new[] { "OfferId" });
            DropIndex("Payment.TenantPayments", new[] { "TenantPaymentProfileId" });
            DropIndex("Payment.TenantPaymentProfiles", new[] { "PaymentGatewayUserProfileIdentifier" });
            DropIndex("Payment.TenantPaymentProfiles", new[] { "PaymentGatewayConnectionId" });
            // This index was created with a custom name, so it is dropped by name; passing its
            // columns would derive IX_TenantBasicProfileId_PaymentMethodId, and the drop would
            // fail.
            DropIndex("Payment.TenantPaymentProfiles", "IX_TenantProfileId_PaymentMethodId");
            DropIndex("dbo.SubscriptionProperties", new[] { "SubscriptionId" });
            DropIndex("dbo.SubscriptionMinimumMonthlyFeeLog", new[] { "SubscriptionId" });
            DropIndex("dbo.SubscriptionMinimumMonthlyFeeLog", new[] { "PricingProfileId" });
            DropIndex("dbo.SubscriptionCreditsApplied", new[] { "SubscriptionId" });
            // Both SubscriptionAddOns indexes are dropped: the custom-named unique triple here,
            // and the default-named IX_SubscriptionId on the next call.
            DropIndex("dbo.SubscriptionAddOns", "IX_SubscriptionId_AddOnId_InstanceId");
            DropIndex("dbo.SubscriptionAddOns", new[] { "SubscriptionId" });
            DropIndex("dbo.ServiceCatalogTransactionLog", new[] { "SubscriptionId" });
            DropIndex("dbo.ResourceCreditOperations", new[] { "SubscriptionId" });
            DropIndex("dbo.ResourceCreditDefinitions", new[] { "EndDate" });
            // The StartDate index was named IX_StartTime in Up, so that name is used here; the
            // index of the same name on dbo.ResourceCreditAllocations is a separate object dropped
            // by its own call.
            DropIndex("dbo.ResourceCreditDefinitions", "IX_StartTime");
            DropIndex("dbo.ResourceCreditDefinitions", new[] { "CreditFrequency" });
            DropIndex("dbo.ResourceCreditDefinitions", new[] { "SubscriptionId", "MeteredResourcePricingName" });
            DropIndex("dbo.ResourceCreditDefinitions", new[] { "SubscriptionId" });
            DropIndex("dbo.ResourceCreditAllocations", new[] { "EndDate" });
            DropIndex("dbo.ResourceCreditAllocations", "IX_StartTime");
            DropIndex("dbo.ResourceCreditAllocations", new[] { "CreditType" });
            DropIndex("dbo.ResourceCreditAllocations", new[] { "SubscriptionId" });
            DropIndex("dbo.RawUsageRecords", new[] { "SubscriptionId" });
            DropIndex("Csp.PrerequisiteOffer", new[] { "OfferId" });
            DropIndex("Payment.PaymentTransactions", new[] { "TenantPaymentProfileId" });
            DropIndex("Payment.PaymentTransactions", new[] { "PaymentGatewayConnectionId" });
            DropIndex("Payment.PaymentGatewayConnections", new[] { "Name" });
            DropIndex("Csp.PartnerConfiguration", new[] { "PartnerId" });
            // dbo.NotificationEvents' SubscriptionID index carries the custom name
            // IX_SubscriptionId; dbo.AlertRules has its own index of that name, dropped
            // separately.
            DropIndex("dbo.NotificationEvents", "IX_SubscriptionId");
            DropIndex("dbo.NotificationEvents", new[] { "UserId" });
            // Dropped by its custom name; the column list would derive
            // IX_SubscriptionId_CustomerTenantId_OfferId_LicenseStartTime, which does not exist.
            DropIndex("Csp.LicensePurchaseLog", "IX_SubscriptionId_CustomerId_OfferId_LicenseStartTime");
            DropIndex("dbo.ExclusiveSubscriptionCredits", new[] { "SubscriptionPromotion_Id" });
            DropIndex("dbo.ExclusiveSubscriptionCredits", new[] { "SubscriptionId" });
            DropIndex("dbo.Operations", new[] { "DeploymentId" });
            DropIndex("dbo.Deployments", new[] { "ResourceId", "ResourceType" });
            DropIndex("Csp.CustomerProfile", new[] { "SubscriptionId", "CustomerId" });
            DropIndex("Payment.PaymentMethods", new[] { "AccountNumberMask" });
            DropIndex("dbo.BillingUserInvoiceLineItems", new[] { "UserInvoiceId" });
            DropIndex("dbo.BillingUserInvoices", new[] { "SendData_InvoiceId" });
            // The custom index name is just AccountUserId, without the IX_ prefix, so it must be
            // passed exactly.
            DropIndex("dbo.BillingUserInvoices", "AccountUserId");
            DropIndex("dbo.SubscriptionAddOnReferences", new[] { "SubscriptionID" });
            DropIndex("dbo.Countries", new[] { "Code" });
            DropIndex("dbo.TenantBasicProfiles", new[] { "ShippingCountryId" });
            DropIndex("dbo.TenantBasicProfiles", new[] { "BillingEmailAddress" });
            DropIndex("dbo.TenantBasicProfiles", new[] { "BillingCountryId" });
            DropIndex("dbo.TenantBasicProfiles", new[] { "UserId" });
            DropIndex("dbo.BillingAccountTenantProfiles", new[] { "SubscriptionId", "BillingProfileId" });
            // Dropping this unique index lifts the one-row-per-subscription, resource and
            // StartTime rule for the moment before its table is dropped.
            DropIndex("dbo.BillingMonthlyRunningSummary", "IX_SubscriptionId_MeteredResourceId_StartTime");
            DropIndex("dbo.BillingMonthlyResourceSummaries", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingMonthlyRecords", new[] { "IsError" });
            DropIndex("dbo.BillingMonthlyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.BillingMonthlyRecords", new[] { "StartTime" });
            DropIndex("dbo.BillingInvoiceSendInfos", new[] { "InvoiceId" });
            DropIndex("dbo.BillingInvoiceLineItems", new[] { "InvoiceId" });
            DropIndex("dbo.BillingInvoices", new[] { "SubscriptionId" });
            DropIndex("dbo.BillingHourlyRecords", new[] { "IsError" });
            DropIndex("dbo.BillingHourlyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.BillingHourlyRecords", new[] { "StartTime" });
            DropIndex("dbo.BillingHourlyRecords", new[] { "IsNotReadyForProcessing" });
            DropIndex("dbo.BillingEvents", new[] { "ResourceId" });
            DropIndex("dbo.BillingEvents", new[] { "ResourceType" });
            DropIndex("dbo.BillingEvents", new[] { "ProviderName" });
            DropIndex("dbo.BillingEvents", new[] { "SubscriptionId" });
            DropIndex("dbo.BillingDailyRecords", new[] { "IsError" });
            DropIndex("dbo.BillingDailyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.BillingDailyRecords", new[] { "StartTime" });
            DropIndex("dbo.BasePricingProfileMapping", new[] { "ProfileId" });
            DropIndex("Csp.BaseOfferProduct", new[] { "OfferId" });
            DropIndex("Csp.BaseOfferLinks", new[] { "OfferId" });
            DropIndex("Csp.BaseOfferLinkHeader", new[] { "LinkId" });
            DropIndex("Csp.BaseOfferCategory", new[] { "OfferId" });
            DropIndex("API.AzurePackSubscriptionsInfo", new[] { "SubscriptionId" });
            // The AppSettings index was named IX_SettingGroup_Key, so the derived name
            // IX_Group_Key would not find it.
            DropIndex("dbo.AppSettings", "IX_SettingGroup_Key");
            DropIndex("dbo.AlertRules", new[] { "NextCheck" });
            DropIndex("dbo.AlertRules", "IX_SubscriptionId");
            DropIndex("dbo.AlertRules", new[] { "UserId" });
            DropIndex("dbo.AlertRules", "IX_Applicability");
            // Dropped by its custom name IX_ComputerNameComponentId rather than the derived
            // IX_ComputerName_ComponentId.
            DropIndex("dbo.AgentHeartbeats", "IX_ComputerNameComponentId");
            DropIndex("dbo.SubscriptionPromotions", new[] { "SubscriptionId" });
            DropIndex("dbo.MeteredResourcePricing", new[] { "PricingProfileId" });
            DropIndex("dbo.Subscriptions", new[] { "PricingProfileId" });
            DropIndex("dbo.Subscriptions", new[] { "QuotaId" });
            DropIndex("dbo.AddOnRequestStatus", new[] { "SubscriptionId" });
            // Tables go after all constraints; Payment.CreditCardPaymentMethods is listed first,
            // but since no foreign key remains, the listed order is not required for the drops to
            // succeed.
            DropTable("Payment.CreditCardPaymentMethods");
            DropTable("dbo.UserCreditsLog");
            DropTable("dbo.UserCredits");
            DropTable("dbo.UsageExtensionProcessingStatus");
            DropTable("Csp.UpgradeTargetOffer");
            DropTable("Payment.TenantPayments");
            DropTable("Payment.TenantPaymentProfiles");
            DropTable("dbo.SubscriptionProperties");
            DropTable("dbo.SubscriptionMinimumMonthlyFeeLog");
            DropTable("dbo.SubscriptionMapper");
            DropTable("dbo.SubscriptionCreditsApplied");
            DropTable("dbo.SubscriptionAddOns");
            DropTable("dbo.UsageProcessingStates");
            DropTable("dbo.ServiceCatalogTransactionLog");
            DropTable("dbo.ResourceUtilization");
            DropTable("dbo.ResourceCreditOperations");
            DropTable("dbo.ResourceCreditDefinitions");
            DropTable("dbo.ResourceCreditAllocations");
            DropTable("dbo.RawUsageRecords");
            DropTable("Csp.PrerequisiteOffer");
            DropTable("Payment.PaymentTransactions");
            DropTable("Payment.PaymentGatewayConnections");
            // Csp.Partners can go before Csp.PartnerConfiguration only because the cascading
            // foreign key between them was removed in the first block.
            DropTable("Csp.Partners");
            DropTable("Csp.PartnerConfiguration");
            DropTable("dbo.NotificationEvents");
            DropTable("dbo.MasterSlaveDetails");
            DropTable("Csp.LicensePurchaseLog");
            DropTable("dbo.ExclusiveSubscriptionCredits");
            DropTable("Csp.EventsLog");
            DropTable("dbo.EmailDispatchQueue");
            DropTable("dbo.DeploymentTriggers");
            DropTable("dbo.Operations");
            DropTable("dbo.Deployments");
            DropTable("dbo.DailyTenantCostReport");
            DropTable("dbo.DashboardDailyCostSummary");
            DropTable("Csp.CustomerSubscriptions");
            DropTable("Csp.CustomerProfile");
            // Payment.PaymentMethods is dropped after both tables that referenced it, though with
            // their foreign keys already gone it would succeed earlier too.
            DropTable("Payment.PaymentMethods");
            DropTable("dbo.BillingUserInvoiceLineItems");
            DropTable("dbo.BillingUserInvoices");
            DropTable("dbo.SubscriptionAddOnReferences");
            DropTable("dbo.BillingSubscriptions");
            // dbo.Countries is dropped while dbo.TenantBasicProfiles still exists, which works
            // because both country foreign keys were removed earlier.
            DropTable("dbo.Countries");
            DropTable("dbo.TenantBasicProfiles");
            DropTable("dbo.BillingAccountTenantProfiles");
            DropTable("dbo.BillingMonthlyRunningSummary");
            DropTable("dbo.BillingMonthlyResourceSummaries");
            DropTable("dbo.BillingMonthlyRecords");
            DropTable("dbo.BillingInvoiceSendInfos");
            DropTable("dbo.BillingInvoiceLineItems");
            DropTable("dbo.BillingInvoices");
            DropTable("dbo.BillingHourlyRecords");
            DropTable("dbo.BillingHistory");
            DropTable("dbo.BillingEvents");
            DropTable("dbo.BillingDailyRecords");
            DropTable("dbo.BasePricingProfileMapping");
            DropTable("Csp.BaseOfferProduct");
            DropTable("Csp.BaseOfferLinks");
            DropTable("Csp.BaseOfferLinkHeader");
            DropTable("Csp.BaseOfferCategory");
            DropTable("Csp.BaseOffer");
            DropTable("dbo.AzureStackQuotaMonthlyRecords");
            DropTable("dbo.AzureStackQuotaHourlyRecords");
            DropTable("dbo.AzureStackQuotaDailyRecords");
            DropTable("API.AzurePackSubscriptionsInfo");
            DropTable("dbo.AppSettings");
            DropTable("dbo.AlertRules");
            DropTable("dbo.Agents");
            DropTable("dbo.AgentLogs");
            DropTable("dbo.AgentHeartbeats");
            DropTable("dbo.AgentCommands");
            DropTable("dbo.Quota");
            DropTable("dbo.SubscriptionPromotions");
            DropTable("dbo.MeteredResourcePricing");
            // dbo.PricingProfiles goes before dbo.Subscriptions and several other tables that
            // referenced it, possible only because every PricingProfileId foreign key was dropped
            // first.
            DropTable("dbo.PricingProfiles");
            DropTable("dbo.Subscriptions");
            DropTable("dbo.AddOnRequestStatus");
        }
    }
}

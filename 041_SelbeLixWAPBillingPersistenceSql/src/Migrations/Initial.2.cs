namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        /// <summary>
        /// Up creates every table in one migration. Only MeteredResourcePricing and Subscriptions
        /// declare foreign keys, and both point at PricingProfiles.
        /// </summary>
        public override void Up()
        {
            // SubscriptionId is required and capped at 128 characters. That matches the length
            // used for subscription ids in the other tables.
            CreateTable(
                "dbo.AlertRules",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ScopeId = c.String(),
                        TargetEmailAddresses = c.String(),
                        TargetName = c.DateTime(nullable: false),
                        RuleType = c.String(),
                        Recipe = c.DateTime(nullable: false),
                        CheckInterval = c.Int(nullable: false),
                        NextCheck = c.String(maxLength: 50),
                        RuleEvaluationState = c.String(),
                        SendEmailToAdmin = c.Boolean(nullable: false),
                        SuppressAlert = c.Boolean(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // The unique index IX_SettingKey makes a second row with the same key fail on insert,
            // so a lookup by key returns at most one row. The 128-character cap keeps the key
            // indexable. SettingValue is limited to 4000 characters, the largest bounded nvarchar
            // length.
            CreateTable(
                "dbo.AppSettings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SettingKey = c.String(nullable: false, maxLength: 128),
                        SettingValue = c.String(maxLength: 4000),
                        ModifiedBy = c.String(maxLength: 128),
                        Description = c.String(),
                        ModifiedOn = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SettingKey, unique: true, name: "IX_SettingKey");
            
            // The daily, hourly and monthly record tables share one shape. Consumed is
            // decimal(22,4): up to 18 digits before the point and 4 after, e.g. 12345.6789.
            // Consumed may be null. The index name repeats on several tables, which SQL Server
            // allows because index names only need to be unique within a table.
            CreateTable(
                "dbo.BillingDailyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredResourceId = c.Int(nullable: false),
                        Consumed = c.Decimal(precision: 22, scale: 4),
                        ConsumedUnit = c.String(maxLength: 200),
                        BillingDimension = c.String(maxLength: 50),
                        DocDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourceId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // Same shape as the daily records, plus ResourceInstanceName.
            CreateTable(
                "dbo.BillingHourlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredResourceId = c.Int(nullable: false),
                        Consumed = c.Decimal(precision: 22, scale: 4),
                        ConsumedUnit = c.String(maxLength: 200),
                        BillingDimension = c.String(maxLength: 50),
                        DocDate = c.DateTime(nullable: false),
                        ResourceInstanceName = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourceId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // The index on SubscriptionId takes the default name IX_SubscriptionId, which is the
            // name a later DropIndex by column resolves to.
            CreateTable(
                "dbo.BillingInvoices",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        DocDate = c.DateTime(nullable: false),
                        Comments = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // InvoiceId is indexed so an invoice's send entries can be found without scanning.
            // SendToEmail is capped at 50 characters, while SentTo is unbounded.
            CreateTable(
                "dbo.BillingInvoiceSendInfos",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        InvoiceId = c.Int(nullable: false),
                        SendToEmail = c.String(maxLength: 50),
                        SentAt = c.DateTime(nullable: false),
                        SubscriptionId = c.String(maxLength: 128),
                        SentTo = c.String(),
                        Comments = c.String(),
                        EmailError = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.InvoiceId);
            
            // Same columns and composite index as the daily records.
            CreateTable(
                "dbo.BillingMonthlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredResourceId = c.Int(nullable: false),
                        Consumed = c.Decimal(precision: 22, scale: 4),
                        ConsumedUnit = c.String(maxLength: 200),
                        BillingDimension = c.String(maxLength: 50),
                        DocDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourceId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // Same columns and composite index as the monthly records.
            CreateTable(
                "dbo.BillingMonthlyResourceSummaries",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredResourceId = c.Int(nullable: false),
                        Consumed = c.Decimal(precision: 22, scale: 4),
                        ConsumedUnit = c.String(maxLength: 200),
                        BillingDimension = c.String(maxLength: 50),
                        DocDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourceId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // Adds IncludedConsumed and ConsumedDailyMax, both with the same decimal(22,4)
            // precision as Consumed.
            CreateTable(
                "dbo.BillingMonthlyRunningSummary",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredResourceId = c.Int(nullable: false),
                        Consumed = c.Decimal(precision: 22, scale: 4),
                        ConsumedUnit = c.String(maxLength: 200),
                        BillingDimension = c.String(maxLength: 50),
                        DocDate = c.DateTime(nullable: false),
                        IncludedConsumed = c.Decimal(precision: 22, scale: 4),
                        ConsumedDailyMax = c.Decimal(precision: 22, scale: 4),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourceId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // The key is the supplied SubscriptionId string, not an identity. Callers must provide
            // it, and inserting the same id twice fails. GeoPreference holds at most two
            // characters.
            CreateTable(
                "dbo.BillingSubscriptions",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        QuotaId = c.String(maxLength: 50),
                        PlanId = c.String(maxLength: 50),
                        AccountAdminLiveEmailId = c.String(maxLength: 50),
                        TermPeriod = c.String(maxLength: 50),
                        IsPersonal = c.Boolean(nullable: false),
                        CreatedBy = c.String(maxLength: 50),
                        CreatedOn = c.DateTime(nullable: false),
                        ContractingTenantId = c.String(maxLength: 50),
                        ReportingTenantId = c.String(maxLength: 50),
                        SubscriptionCid = c.Int(nullable: false),
                        IsPayAsYouGo = c.Boolean(nullable: false),
                        EnrollmentNumber = c.String(maxLength: 50),
                        DepartmentId = c.String(maxLength: 50),
                        DepartmentName = c.String(maxLength: 50),
                        AccountId = c.String(maxLength: 50),
                        AccountName = c.String(maxLength: 50),
                        AzureSubscriptionGuid = c.String(maxLength: 50),
                        AzurePortalLogin = c.String(maxLength: 50),
                        AzurePortalSignupDate = c.DateTime(nullable: false),
                        GeoPreference = c.String(maxLength: 2),
                        IsFreePlan = c.Boolean(nullable: false),
                        CurrentPaymentSchemeName = c.String(maxLength: 50),
                        NetworkAccount = c.String(maxLength: 200),
                        LiveId = c.String(maxLength: 200),
                    })
                .PrimaryKey(t => t.SubscriptionId);
            
            // SubscriptionID is required and indexed under the default name for that column.
            CreateTable(
                "dbo.SubscriptionAddOnReferences",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionID = c.String(nullable: false, maxLength: 128),
                        ReferenceID = c.String(maxLength: 128),
                        ProductName = c.String(),
                        ProductFeatureName = c.String(),
                        ProductFeatureValue = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionID);
            
            // The long identity Id grows with each insert, so ordering by Id gives insertion
            // order.
            CreateTable(
                "dbo.EmailDispatchQueue",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        CreatedAt = c.DateTime(nullable: false),
                        SendTo = c.String(),
                        BodyHtml = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.MasterSlaveDetails",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionID = c.String(maxLength: 128),
                        ClusterName = c.String(maxLength: 128),
                        MasterVMName = c.String(maxLength: 128),
                        SlaveVMName = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Deleting a PricingProfiles row cascades to every price row that references it.
            // MeteredResourceId is a string here but an int in the billing record tables.
            // IncludedUnitPrice is a whole number, while OverageUnitPrice keeps four decimal
            // places.
            CreateTable(
                "dbo.MeteredResourcePricing",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UsageUnit = c.String(),
                        IncludedUnit = c.Int(nullable: false),
                        IncludedUnitPrice = c.Int(nullable: false),
                        OverageUnitPrice = c.Decimal(nullable: false, precision: 22, scale: 4),
                        Currency = c.String(),
                        MeteredResourceId = c.String(maxLength: 128),
                        PricingProfileId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PricingProfiles", t => t.PricingProfileId, cascadeDelete: true)
                .Index(t => t.PricingProfileId);
            
            // EffectiveFrom and EffectiveTo are both required, so every profile needs a closed
            // date range.
            CreateTable(
                "dbo.PricingProfiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ProfileName = c.String(maxLength: 128),
                        EffectiveFrom = c.DateTime(nullable: false),
                        EffectiveTo = c.DateTime(nullable: false),
                        VMDailyChargesPercent = c.Int(nullable: false),
                        LiveId = c.String(maxLength: 50),
                    })
                .PrimaryKey(t => t.Id);
            
            // Both last-send columns are non-nullable, so a row needs a value for each even before
            // any send. EF6 maps DateTime to SQL Server datetime, which starts at 1753, so saving
            // DateTime.MinValue into these columns fails with an out-of-range error.
            CreateTable(
                "dbo.NotificationEvents",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        CreatedAt = c.DateTime(nullable: false),
                        EventType = c.Int(nullable: false),
                        SubscriptionId = c.String(nullable: false),
                        Data = c.String(nullable: false),
                        HasEmailNotification = c.Boolean(nullable: false),
                        HasHttpCallback = c.Boolean(nullable: false),
                        EmailNotificationLastSendAt = c.DateTime(nullable: false),
                        EmailNotificationLastError = c.String(),
                        EmailDestination = c.String(),
                        HttpCallbackLastSendAt = c.DateTime(nullable: false),
                        HttpCallbackLastError = c.String(),
                        HttpCallbackUrl = c.String(),
                        HttpCallbackToken = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Only Quantity and UsageTime are required. Every string column is unbounded and
            // nullable, so none of them can be indexed as they stand.
            CreateTable(
                "dbo.RawUsageRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(),
                        ResourceInstanceName = c.String(),
                        ResourceName = c.String(),
                        MeteredResourceId = c.String(),
                        Quantity = c.Decimal(nullable: false, precision: 22, scale: 4),
                        UsageTime = c.DateTime(nullable: false),
                        PublisherId = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // RecordId carries no foreign key, so the database never checks that the row it names
            // exists. FailCount and ProcessingState are required and cannot be left null.
            CreateTable(
                "dbo.UsageProcessingStates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        RecordId = c.Long(nullable: false),
                        RecordType = c.String(),
                        ProcessingState = c.Int(nullable: false),
                        FailCount = c.Int(nullable: false),
                        StateChangedAt = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // PricingProfileId is nullable, so a subscription may have no profile. Its foreign key
            // has no cascade, so deleting a profile that any subscription still references fails.
            // Dates, credit and currency formatting are stored as unbounded strings and get no
            // type checks in the database.
            CreateTable(
                "dbo.Subscriptions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(),
                        SubscriptionName = c.String(),
                        Administrators = c.String(),
                        DateCreated = c.String(),
                        CurrentPeriodStartTime = c.String(),
                        CurrentPeriodEndTime = c.String(),
                        CurrentPeriodCredit = c.String(),
                        CurrentPeriodUsed = c.String(),
                        AccountCenterUri = c.String(),
                        CurrentBillingStatus = c.Int(nullable: false),
                        Disabled = c.Boolean(nullable: false),
                        FastBilling = c.Boolean(nullable: false),
                        NegativeBalance = c.String(),
                        CurrencyCode = c.String(),
                        CurrencySymbol = c.String(),
                        CurrencyDecimalSeparator = c.String(),
                        CurrencyGroupSeparator = c.String(),
                        CurrencyGroupSize = c.String(),
                        CurrencyDecimalDigits = c.String(),
                        CurrencyPattern = c.String(),
                        AzureSubscriptionId = c.String(),
                        AzureSubscriptionStatus = c.Int(nullable: false),
                        FastBillingEvent = c.String(),
                        FastBillingDetail = c.String(),
                        ErrorDetails = c.String(),
                        PricingProfileId = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PricingProfiles", t => t.PricingProfileId)
                .Index(t => t.PricingProfileId);
        }
        
        /// <summary>
        /// Down undoes Up in three passes: foreign keys, then indexes, then tables. SQL Server
        /// refuses to drop a table while another table's foreign key still references it, so the
        /// constraint drops must come first.
        /// </summary>
        public override void Down()
        {
            // Both foreign keys into PricingProfiles are removed here. That is what allows
            // PricingProfiles to be dropped before the two tables that reference it.
            DropForeignKey("dbo.Subscriptions", "PricingProfileId", "dbo.PricingProfiles");
            DropForeignKey("dbo.MeteredResourcePricing", "PricingProfileId", "dbo.PricingProfiles");
            DropForeignKey("dbo.SubscriptionAddOnReferences", "SubscriptionID", "dbo.BillingSubscriptions");
            DropForeignKey("dbo.BillingInvoiceSendInfos", "InvoiceId", "dbo.BillingInvoices");
            DropIndex("dbo.Subscriptions", new[] { "PricingProfileId" });
            DropIndex("dbo.RawUsageRecords", new[] { "SubscriptionId" });
            DropIndex("dbo.NotificationEvents", "IX_SubscriptionId");
            DropIndex("dbo.MeteredResourcePricing", new[] { "PricingProfileId" });
            DropIndex("dbo.SubscriptionAddOnReferences", new[] { "SubscriptionID" });
            DropIndex("dbo.BillingMonthlyRunningSummary", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingMonthlyResourceSummaries", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingMonthlyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingInvoiceSendInfos", new[] { "InvoiceId" });
            DropIndex("dbo.BillingInvoices", new[] { "SubscriptionId" });
            DropIndex("dbo.BillingHourlyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.BillingDailyRecords", "IX_SubscriptionId_MeteredResourceId");
            DropIndex("dbo.AppSettings", "IX_SettingKey");
            DropIndex("dbo.AlertRules", new[] { "NextCheck" });
            DropIndex("dbo.AlertRules", "IX_SubscriptionId");
            DropTable("dbo.Subscriptions");
            DropTable("dbo.UsageProcessingStates");
            DropTable("dbo.RawUsageRecords");
            DropTable("dbo.NotificationEvents");
            // PricingProfiles can go before MeteredResourcePricing and Subscriptions only because
            // their constraints were already dropped above.
            DropTable("dbo.PricingProfiles");
            DropTable("dbo.MeteredResourcePricing");
            DropTable("dbo.MasterSlaveDetails");
            DropTable("dbo.EmailDispatchQueue");
            DropTable("dbo.SubscriptionAddOnReferences");
            DropTable("dbo.BillingSubscriptions");
            DropTable("dbo.BillingMonthlyRunningSummary");
            DropTable("dbo.BillingMonthlyResourceSummaries");
            DropTable("dbo.BillingMonthlyRecords");
            DropTable("dbo.BillingInvoiceSendInfos");
            DropTable("dbo.BillingInvoices");
            DropTable("dbo.BillingHourlyRecords");
            DropTable("dbo.BillingDailyRecords");
            DropTable("dbo.AppSettings");
            DropTable("dbo.AlertRules");
        }
    }
}

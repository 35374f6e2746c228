/*
 * Defines the Initial Entity Framework migration for the billing database. Up creates the tables
 * for usage records, daily, hourly and monthly billing, invoices, subscriptions, pricing, alerts,
 * notifications, email and settings, with their keys, indexes and foreign keys, then calls
 * UpCloudTables, UpBillingInformationTables, UpBillingSchemaTables and UpCspBillingTables. Down,
 * the other half of this partial class, drops foreign keys first, then indexes, then tables, and
 * then calls the matching Down helpers. Several indexes are dropped there by explicit name, so
 * those names must match exactly what is given here. Tables that hold a SubscriptionId, such as
 * AlertRules or RawUsageRecords, get no foreign key, so the database does not check that the
 * subscription exists.
 */
using SelbeLix.WAP.Billing.Persistence.Sql.Migrations;
using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Each CreateTable builds a table from the anonymous column object. A Long or Int with
        /// identity: true becomes an auto-numbered key. A String with no maxLength becomes
        /// unbounded text, which cannot be indexed. nullable: false makes the column reject NULL.
        /// The four helper calls run last, after every table below exists.
        /// </summary>
        public override void Up()
        {
            // Gets two indexes. The one on SubscriptionID has the explicit name IX_SubscriptionId,
            // which Down uses to drop it. The one on NextCheck has the default name, which Down
            // drops by column. SpendingAmount and ThresholdAmount are text, so the database does
            // not check them as numbers, and ordering by them is textual: "9" sorts after "10".
            // NextCheck and LastCheck are required DateTime columns.
            CreateTable(
                "dbo.AlertRules",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionID = c.String(nullable: false, maxLength: 128),
                        PaymentProfileId = c.String(maxLength: 50),
                        PaymentCreditCardId = c.String(),
                        NextCheck = c.DateTime(nullable: false),
                        TriggerableState = c.String(maxLength: 50),
                        TriggerFromState = c.String(maxLength: 50),
                        LastCheck = c.DateTime(nullable: false),
                        DaysToSubscriptionEnd = c.Int(nullable: false),
                        SpendingAmount = c.String(maxLength: 70),
                        ThresholdAmount = c.String(),
                        IsEnabled = c.Boolean(nullable: false),
                        ShouldReinstate = c.Boolean(nullable: false),
                        ShouldUseDiscount = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionID, name: "IX_SubscriptionId")
                .Index(t => t.NextCheck);
            
            // The unique IX_SettingKey index makes Key a second identity beside Id. Inserting a
            // row whose Key already exists fails. Value is capped at 4000 characters, so a longer
            // value is rejected on save. Type has no length cap and cannot be indexed.
            CreateTable(
                "dbo.AppSettings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Key = c.String(nullable: false, maxLength: 128),
                        Value = c.String(maxLength: 4000),
                        Description = c.String(maxLength: 128),
                        Type = c.String(),
                        ModifiedUTC = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Key, unique: true, name: "IX_SettingKey");
            
            // Here SubscriptionId is nullable and may hold up to 500 characters, while the monthly
            // tables require it and cap it at 128. A daily value longer than 128 characters
            // therefore cannot be stored in a monthly row. UnitCost and Cost are decimal(19,10):
            // ten digits after the point and at most nine before, so the largest value is
            // 999,999,999.9999999999. InvoiceId is a required string with no foreign key, so it is
            // not checked against BillingInvoices, whose Id is a long.
            CreateTable(
                "dbo.BillingDailyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 500),
                        OfferId = c.Int(nullable: false),
                        MeteredResourcePricingDataId = c.String(nullable: false, maxLength: 128),
                        MeteredResource = c.String(maxLength: 128),
                        GroupKey = c.String(maxLength: 128),
                        MeteredResourceType = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        UsageCount = c.Long(nullable: false),
                        ResourceInfo = c.String(maxLength: 4000),
                        QuantityPerUnit = c.Double(nullable: false),
                        UnitCost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        ResourceValue = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        InvoiceId = c.String(nullable: false, maxLength: 128),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        BillingDate = c.DateTime(nullable: false),
                        IsVisible = c.Boolean(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        BillingType = c.String(nullable: false, maxLength: 50),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingDataId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // Uses the same composite index as the daily table, keyed on SubscriptionId and then
            // MeteredResourcePricingDataId. A query filtering on SubscriptionId alone, or on both
            // columns, can seek on it. A query filtering only on MeteredResourcePricingDataId
            // cannot. Hour is a plain long beside the HourDate timestamp, and nothing here ties
            // the two together. RetailRate does not exist in the daily table and has the same
            // decimal(19,10) range as UnitCost and Cost.
            CreateTable(
                "dbo.BillingHourlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Hour = c.Long(nullable: false),
                        SubscriptionId = c.String(maxLength: 500),
                        OfferId = c.Int(nullable: false),
                        MeteredResourcePricingDataId = c.String(nullable: false, maxLength: 128),
                        MeteredResource = c.String(maxLength: 128),
                        GroupKey = c.String(maxLength: 128),
                        MeteredResourceType = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        ResourceProcurement = c.String(maxLength: 128),
                        UsageCount = c.Long(nullable: false),
                        ResourceInfo = c.String(maxLength: 4000),
                        ResourceName = c.String(maxLength: 128),
                        QuantityPerUnit = c.Double(nullable: false),
                        UnitCost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        ResourceValue = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 19, scale: 10),
                        RetailRate = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        HourDate = c.DateTime(nullable: false),
                        HourLastModified = c.DateTime(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        IsVisible = c.Boolean(nullable: false),
                        BillingType = c.String(nullable: false, maxLength: 50),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingDataId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // Id is a long identity, and BillingInvoiceSendInfos.InvoiceId references it. The
            // SubscriptionId index has the default name, which Down drops by column. Currency is
            // capped at 20 characters and BillingCountry at 10, while Language is unbounded.
            CreateTable(
                "dbo.BillingInvoices",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        FileName = c.String(maxLength: 400),
                        ExpiryDate = c.DateTime(nullable: false),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        OfferId = c.Int(nullable: false),
                        Language = c.String(),
                        Currency = c.String(maxLength: 20),
                        BillingCountry = c.String(maxLength: 10),
                        IsPaymentDone = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // InvoiceId is both the primary key and the foreign key to BillingInvoices. So each
            // invoice has at most one send-info row, and no row can exist for an Id that is
            // missing from BillingInvoices. The key is not an identity, so the writer must set it
            // to the invoice's Id. No cascadeDelete is given, so the database refuses to delete an
            // invoice that still has a send-info row. Down removes this foreign key before
            // dropping either table.
            CreateTable(
                "dbo.BillingInvoiceSendInfos",
                c => new
                    {
                        InvoiceId = c.Long(nullable: false),
                        SentDate = c.DateTime(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        TryCount = c.Int(nullable: false),
                        Status = c.String(),
                        CloseStatus = c.String(),
                        ErrorMessage = c.String(),
                    })
                .PrimaryKey(t => t.InvoiceId)
                .ForeignKey("dbo.BillingInvoices", t => t.InvoiceId)
                .Index(t => t.InvoiceId);
            
            // Unlike the daily and hourly tables, SubscriptionId and MeteredResource are required
            // here. UnitCost and Cost widen to decimal(22,10), which allows twelve digits before
            // the point, up to 999,999,999,999.9999999999. RetailRate stays at decimal(19,10).
            // UsageLastProcessed is this table's only nullable date, so a row can be written
            // before any processing time is recorded.
            CreateTable(
                "dbo.BillingMonthlyRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        OfferId = c.Int(nullable: false),
                        MeteredResourcePricingDataId = c.String(nullable: false, maxLength: 128),
                        MeteredResource = c.String(nullable: false, maxLength: 128),
                        GroupKey = c.String(maxLength: 128),
                        MeteredResourceType = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        ResourceProcurement = c.String(maxLength: 128),
                        UsageCount = c.Long(nullable: false),
                        ResourceInfo = c.String(maxLength: 4000),
                        ResourceName = c.String(maxLength: 128),
                        QuantityPerUnit = c.Double(nullable: false),
                        UnitCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        ResourceValue = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        RetailRate = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        BillingDate = c.DateTime(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        IsVisible = c.Boolean(nullable: false),
                        BillingType = c.String(nullable: false, maxLength: 50),
                        UsageLastProcessed = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingDataId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // Follows the monthly records layout with three changes. It has no ResourceInfo or
            // ResourceName. It adds a required ResourceUnitText of up to 500 characters. It makes
            // UsageLastProcessed required, so every row must be saved with a processing time.
            CreateTable(
                "dbo.BillingMonthlyResourceSummaries",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        OfferId = c.Int(nullable: false),
                        MeteredResourcePricingDataId = c.String(nullable: false, maxLength: 128),
                        MeteredResource = c.String(nullable: false, maxLength: 128),
                        GroupKey = c.String(maxLength: 128),
                        MeteredResourceType = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        ResourceProcurement = c.String(maxLength: 128),
                        ResourceUnitText = c.String(nullable: false, maxLength: 500),
                        UsageCount = c.Long(nullable: false),
                        QuantityPerUnit = c.Double(nullable: false),
                        UnitCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        ResourceValue = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        RetailRate = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        BillingDate = c.DateTime(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        IsVisible = c.Boolean(nullable: false),
                        BillingType = c.String(nullable: false, maxLength: 50),
                        UsageLastProcessed = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingDataId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // Has exactly the same columns, types and index as BillingMonthlyResourceSummaries. A
            // change to a column definition must be made in both tables to keep them alike.
            CreateTable(
                "dbo.BillingMonthlyRunningSummary",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        OfferId = c.Int(nullable: false),
                        MeteredResourcePricingDataId = c.String(nullable: false, maxLength: 128),
                        MeteredResource = c.String(nullable: false, maxLength: 128),
                        GroupKey = c.String(maxLength: 128),
                        MeteredResourceType = c.String(maxLength: 128),
                        ServiceType = c.String(maxLength: 128),
                        ResourceProcurement = c.String(maxLength: 128),
                        ResourceUnitText = c.String(nullable: false, maxLength: 500),
                        UsageCount = c.Long(nullable: false),
                        QuantityPerUnit = c.Double(nullable: false),
                        UnitCost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        ResourceValue = c.Double(nullable: false),
                        Cost = c.Decimal(nullable: false, precision: 22, scale: 10),
                        RetailRate = c.Decimal(nullable: false, precision: 19, scale: 10),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        BillingDate = c.DateTime(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        IsVisible = c.Boolean(nullable: false),
                        BillingType = c.String(nullable: false, maxLength: 50),
                        UsageLastProcessed = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.MeteredResourcePricingDataId }, name: "IX_SubscriptionId_MeteredResourceId");
            
            // SubscriptionID, a string of up to 128 characters, is the primary key and the target
            // of the SubscriptionAddOnReferences foreign key. StartDate and EndDate are stored as
            // text, so the database neither checks them as dates nor sorts them by date.
            // Subscription_SubscriptionID gets no foreign key here. OfferId is an int and
            // CustomerId is an int.
            CreateTable(
                "dbo.BillingSubscriptions",
                c => new
                    {
                        SubscriptionID = c.String(nullable: false, maxLength: 128),
                        OfferId = c.Int(nullable: false),
                        UnitPriceTemplate = c.String(maxLength: 128),
                        ActiveInvoiceConfigTemplate = c.String(maxLength: 128),
                        Subscription_SubscriptionID = c.String(maxLength: 128),
                        TenantId = c.String(maxLength: 128),
                        CustomerEmailId = c.String(maxLength: 128),
                        ResellerEmailId = c.String(maxLength: 128),
                        StartDate = c.String(maxLength: 128),
                        EndDate = c.String(maxLength: 128),
                        CustomerId = c.Int(nullable: false),
                        CustomerState = c.String(maxLength: 128),
                        CustomerLocale = c.String(maxLength: 128),
                        LastModified = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.SubscriptionID);
            
            // cascadeDelete: false means deleting a BillingSubscriptions row fails while any
            // add-on reference still points to it. Those references must be removed first.
            // SubscriptionID is required, so every reference row needs an existing subscription.
            // Created is nullable, while LastModified is required.
            CreateTable(
                "dbo.SubscriptionAddOnReferences",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionID = c.String(nullable: false, maxLength: 128),
                        AddOnOfferId = c.String(maxLength: 128),
                        State = c.String(),
                        Created = c.DateTime(),
                        IsActive = c.Boolean(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        TemplateName = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BillingSubscriptions", t => t.SubscriptionID, cascadeDelete: false)
                .Index(t => t.SubscriptionID);
            
            // No index or foreign key is created. Lookups by SubscriptionId, or by rows whose
            // SentDateTime is null, therefore scan the whole table. SentDateTime and LastModified
            // are nullable, so a row can be inserted with only CreatedDateTime among its dates.
            // Message is capped at 400 characters.
            CreateTable(
                "dbo.EmailDispatchQueue",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        CustomerTenant = c.String(),
                        EmailId = c.String(),
                        TemplateName = c.String(),
                        TemplateType = c.Int(nullable: false),
                        JsonData = c.String(),
                        EmailType = c.String(maxLength: 50),
                        TryCount = c.Int(nullable: false),
                        CreatedDateTime = c.DateTime(nullable: false),
                        SentDateTime = c.DateTime(),
                        LastModified = c.DateTime(),
                        Message = c.String(maxLength: 400),
                    })
                .PrimaryKey(t => t.Id);
            
            // Keyed by the Type string, so there is one row per Type, and inserting a second row
            // with the same Type fails. Uri may hold up to 4000 characters.
            CreateTable(
                "dbo.MasterSlaveDetails",
                c => new
                    {
                        Type = c.String(nullable: false, maxLength: 128),
                        Uri = c.String(maxLength: 4000),
                        ModifiedUTC = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Type);
            
            // PricingProfileId is a nullable int, so a pricing row may belong to no profile. When
            // it is set, the foreign key requires a matching PricingProfiles.Id. Because
            // cascadeDelete is not set, deleting a profile that is still referenced is refused.
            // RetailRate is decimal(19,10), but UnitCost and UnitCostUSD are double, so those two
            // hold floating-point values with no fixed scale.
            CreateTable(
                "dbo.MeteredResourcePricing",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        OfferId = c.Int(),
                        MeteredResource = c.String(nullable: false, maxLength: 128),
                        MeteredResourceType = c.String(nullable: false, maxLength: 128),
                        ServiceType = c.String(nullable: false, maxLength: 128),
                        ResourceProcurement = c.String(nullable: false, maxLength: 128),
                        ResourceMeasurementMethod = c.String(nullable: false, maxLength: 500),
                        EntryType = c.String(nullable: false, maxLength: 128),
                        RetailRate = c.Decimal(nullable: false, precision: 19, scale: 10),
                        RetailRateValue = c.String(nullable: false, maxLength: 500),
                        QuantityPerUnit = c.Double(nullable: false),
                        UnitCost = c.Double(nullable: false),
                        UnitCostUSD = c.Double(nullable: false),
                        ResourceInfo = c.String(nullable: false, maxLength: 4000),
                        EffectiveDate = c.DateTime(nullable: false),
                        UnitTime = c.String(nullable: false, maxLength: 128),
                        IsVisible = c.Boolean(nullable: false),
                        BillingType = c.String(nullable: false, maxLength: 50),
                        PricingProfileId = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PricingProfiles", t => t.PricingProfileId)
                .Index(t => t.PricingProfileId);
            
            // Id is an int identity, matching the int PricingProfileId columns in
            // MeteredResourcePricing and Subscriptions. The three discount columns are
            // decimal(18,2): two digits after the point and up to sixteen before, so 12.345 cannot
            // keep its third decimal. Key has no unique index here, unlike the Key column of
            // AppSettings.
            CreateTable(
                "dbo.PricingProfiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Key = c.String(nullable: false, maxLength: 128),
                        DisplayName = c.String(nullable: false, maxLength: 128),
                        OveragetDiscount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        UnitDiscount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CurrencyDiscount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        OfferId = c.Int(nullable: false),
                        CurrencyCode = c.String(maxLength: 128),
                        RegionCode = c.String(maxLength: 20),
                        LanguageCode = c.String(maxLength: 10),
                        HasRegionalCurrencyBilling = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // The SubscriptionID index has the explicit name IX_SubscriptionId, the same name used
            // on AlertRules. SQL Server scopes index names to their table, so both can exist, and
            // Down drops each by table and name. JsonData is capped at 400 characters, so a larger
            // payload cannot be saved.
            CreateTable(
                "dbo.NotificationEvents",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionID = c.String(nullable: false, maxLength: 128),
                        CreatedDateTime = c.DateTime(nullable: false),
                        InitiatedByUser = c.String(maxLength: 128),
                        Action = c.String(maxLength: 128),
                        CreditCardId = c.String(maxLength: 128),
                        SubscriptionStartDate = c.DateTime(nullable: false),
                        SubscriptionEndDate = c.DateTime(nullable: false),
                        OfferId = c.Int(nullable: false),
                        JsonData = c.String(maxLength: 400),
                        IsSuccess = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionID, name: "IX_SubscriptionId");
            
            // EventId is the primary key and also has its own unique index, so a second record
            // with the same EventId is rejected. RowVersion uses the SQL Server rowversion type,
            // which the server sets on every insert and update. Because it is marked as a
            // timestamp, Entity Framework can tell that a row changed since it was read and fail
            // the save with a concurrency error. Quantity is text of up to 400 characters, not a
            // number.
            CreateTable(
                "dbo.RawUsageRecords",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        EventId = c.String(nullable: false, maxLength: 128),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        MeteredServiceId = c.String(maxLength: 128),
                        InstanceId = c.String(maxLength: 128),
                        DimensionId = c.String(maxLength: 128),
                        ResourceUri = c.String(maxLength: 128),
                        HasSubscriptionMigrated = c.String(maxLength: 128),
                        NodeIpAddress = c.String(maxLength: 128),
                        Properties = c.String(maxLength: 4000),
                        Quantity = c.String(maxLength: 400),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        InsertionTimeUtc = c.DateTime(nullable: false),
                        LastProcessingDateUTC = c.DateTime(nullable: false),
                        IsProcessed = c.Boolean(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.EventId)
                .Index(t => t.SubscriptionId)
                .Index(t => t.EventId, unique: true);
            
            // Holds one row per StateName. RowVersion here is an ordinary long, not a rowversion
            // column, so the database never changes it on its own. Any versioning depends entirely
            // on the code that writes the row.
            CreateTable(
                "dbo.UsageProcessingStates",
                c => new
                    {
                        StateName = c.String(nullable: false, maxLength: 128),
                        RowVersion = c.Long(nullable: false),
                        ModifiedUtc = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.StateName);
            
            // SubscriptionId is the key. PricingProfileId is a required int with a foreign key, so
            // every subscription must point to an existing PricingProfiles row, and that profile
            // must be inserted first. With cascadeDelete not set, a profile in use cannot be
            // deleted. OfferId is text here, while the billing tables store it as an int.
            // CustomerId is a long here and an int in BillingSubscriptions.
            CreateTable(
                "dbo.Subscriptions",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        OfferId = c.String(maxLength: 128),
                        WapEnvironment = c.String(maxLength: 128),
                        WapVersion = c.String(maxLength: 128),
                        TenantId = c.String(maxLength: 500),
                        CustomerId = c.Long(nullable: false),
                        PricingProfileId = c.Int(nullable: false),
                        PaymentProfileId = c.String(maxLength: 128),
                        CreditCardId = c.String(maxLength: 128),
                        SubscriptionState = c.String(nullable: false, maxLength: 128),
                        StartDate = c.DateTime(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        LastModifiedUTC = c.DateTime(nullable: false),
                        IsSubscriptionV2 = c.Boolean(nullable: false),
                        Version = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.SubscriptionId)
                .ForeignKey("dbo.PricingProfiles", t => t.PricingProfileId)
                .Index(t => t.PricingProfileId);
            
            // Runs only after every table above has been created. Down calls DownCloudTables after
            // it has dropped its own foreign keys, indexes and tables.
            UpCloudTables();
            UpBillingInformationTables();
            UpBillingSchemaTables();
            // Last step of Up. Down also calls DownCspBillingTables last, so it runs the four Down
            // helpers in the same order Up runs these, not in reverse.
            UpCspBillingTables();
        }
    }
}

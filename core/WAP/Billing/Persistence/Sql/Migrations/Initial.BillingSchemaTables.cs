/*
 * Defines the nine tables of the Billing schema as Entity Framework 6 migration operations. One
 * method queues a CreateTable for each table, giving its column types, nullability, lengths and
 * primary key. Its counterpart queues a DropTable for the same tables in reverse order. Both
 * methods are private members of the partial Initial migration, so they take effect only when
 * called from within that class and the migrator runs the queued operations. No foreign keys are
 * declared, so shared columns such as InvoiceNbr, MeterID or SchedulerStatusID are not tied
 * together by the database.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        /// <summary>
        /// Tables are created in this order: Invoice, InvoiceDelivery, InvoiceEmailTemplate,
        /// InvoiceItem, MeterPrice, PaymentTransaction, SchedulerStatus, Summary, UsageRecord. No
        /// table references another, so this order has no constraint dependency, and the down
        /// method simply mirrors it.
        /// </summary>
        private void UpBillingSchemaTables()
        {
            // ID is a database-generated bigint identity. InvoiceNbr is optional and capped at 128
            // characters, while Sent and StatusDate are required, so every inserted row needs
            // values for both.
            CreateTable(
                "Billing.Invoice",
                c => new
                    {
                        ID = c.Long(nullable: false, identity: true),
                        InvoiceNbr = c.String(maxLength: 128),
                        Country = c.String(),
                        InvoiceDate = c.DateTime(),
                        EmailTemplate = c.String(),
                        Sent = c.Boolean(nullable: false),
                        StatusDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            // Besides the identity ID, only RetryCount and CreateTime are required; SentTime and
            // LastAttemptTime stay null until set. Status is limited to 50 characters, and
            // InvoiceNbr here has no length cap, unlike the 128-character InvoiceNbr in Invoice.
            CreateTable(
                "Billing.InvoiceDelivery",
                c => new
                    {
                        ID = c.Long(nullable: false, identity: true),
                        InvoiceNbr = c.String(),
                        AccountName = c.String(),
                        EmailAddress = c.String(),
                        CcAddress = c.String(),
                        BccAddress = c.String(),
                        Subject = c.String(),
                        Body = c.String(),
                        Attachment = c.String(),
                        TemplateName = c.String(),
                        ErrorMessage = c.String(),
                        RetryCount = c.Int(nullable: false),
                        Status = c.String(maxLength: 50),
                        CreateTime = c.DateTime(nullable: false),
                        SentTime = c.DateTime(),
                        LastAttemptTime = c.DateTime(),
                    })
                .PrimaryKey(t => t.ID);
            
            // The template name itself is the key, so each name can be stored once and a second
            // insert with the same name fails on the primary key. The 128-character cap keeps the
            // key column bounded.
            CreateTable(
                "Billing.InvoiceEmailTemplate",
                c => new
                    {
                        TemplateName = c.String(nullable: false, maxLength: 128),
                        TemplateContent = c.String(),
                        StatusDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.TemplateName);
            
            // UnitPrice is decimal(19,10), which allows 9 digits before the point and 10 after. A
            // price of 0.0123456789 therefore fits whole here, but needs more than the two
            // decimals of MeterPrice's decimal(18,2) columns. Quantity and Cost are floating-point
            // doubles rather than decimals. AccountID is optional here, but required in
            // PaymentTransaction.
            CreateTable(
                "Billing.InvoiceItem",
                c => new
                    {
                        ID = c.Long(nullable: false, identity: true),
                        AccountID = c.Int(),
                        InvoiceNbr = c.String(maxLength: 128),
                        UsageGroupID = c.String(maxLength: 128),
                        MeterID = c.String(maxLength: 128),
                        UsageGroupDesc = c.String(maxLength: 500),
                        UnitPrice = c.Decimal(nullable: false, precision: 19, scale: 10),
                        MeterDesc = c.String(maxLength: 500),
                        Quantity = c.Double(nullable: false),
                        Cost = c.Double(nullable: false),
                        SubmitterID = c.String(maxLength: 4000),
                        Reason = c.String(maxLength: 128),
                        UsageDate = c.DateTime(nullable: false),
                        StatusDate = c.DateTime(nullable: false),
                        Processed = c.Boolean(nullable: false),
                        Offset = c.Int(nullable: false),
                        PriceLevel = c.String(maxLength: 400),
                    })
                .PrimaryKey(t => t.ID);
            
            // ID is an int identity, like SchedulerStatus, where the other invoice tables use
            // bigint. All three decimal columns are decimal(18,2). No uniqueness is declared over
            // PriceLevelName, MeterID or Location, so several rows may share them and differ only
            // in quantities or Priority.
            CreateTable(
                "Billing.MeterPrice",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        PriceLevelName = c.String(maxLength: 128),
                        MeterID = c.String(maxLength: 128),
                        UnitPrice = c.Decimal(nullable: false, precision: 18, scale: 2),
                        MinQuantity = c.Decimal(nullable: false, precision: 18, scale: 2),
                        MaxQuantity = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Priority = c.Int(nullable: false),
                        Location = c.String(maxLength: 128),
                        Unit = c.String(maxLength: 20),
                        Currency = c.String(maxLength: 10),
                        Description = c.String(),
                        IsActive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            // InvoiceNbr and AccountID are both required here, so a payment row cannot be stored
            // without them. Request, Response, Message and ErrorMessage are unbounded strings, and
            // Status is capped at 50 characters as in InvoiceDelivery.
            CreateTable(
                "Billing.PaymentTransaction",
                c => new
                    {
                        ID = c.Long(nullable: false, identity: true),
                        InvoiceNbr = c.String(nullable: false, maxLength: 128),
                        TransactionDate = c.DateTime(nullable: false),
                        TransactionID = c.String(maxLength: 128),
                        Request = c.String(),
                        Response = c.String(),
                        Message = c.String(),
                        AccountID = c.Int(nullable: false),
                        Status = c.String(maxLength: 50),
                        ErrorMessage = c.String(),
                        RetryCount = c.Int(nullable: false),
                        PaymentMethod = c.String(),
                        Processed = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            // The key is the identity column, so SchedulerName is required but not unique at the
            // database level. LastRunTime and LastSuccssfulRunTime are both non-null and must be
            // supplied on insert.
            CreateTable(
                "Billing.SchedulerStatus",
                c => new
                    {
                        SchedulerStatusID = c.Int(nullable: false, identity: true),
                        SchedulerName = c.String(nullable: false, maxLength: 128),
                        LastRunTime = c.DateTime(nullable: false),
                        LastSuccssfulRunTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.SchedulerStatusID);
            
            // The primary key spans nine columns: SummaryType, HourInTicks, AccountID,
            // SubscriptionID, Location, Offering, ResourceURL, MeterID and SummaryGrain. Two rows
            // that differ only in OfferingGuid, meter names or categories, Money or Quantity
            // collide on that key. Every column is required, and AdditionalInfo has no length cap
            // and is not part of the key.
            CreateTable(
                "Billing.Summary",
                c => new
                    {
                        SummaryType = c.String(nullable: false, maxLength: 128),
                        HourInTicks = c.Long(nullable: false),
                        AccountID = c.Int(nullable: false),
                        SubscriptionID = c.Int(nullable: false),
                        Location = c.String(nullable: false, maxLength: 128),
                        Offering = c.String(nullable: false, maxLength: 128),
                        OfferingGuid = c.String(nullable: false, maxLength: 128),
                        ResourceURL = c.String(nullable: false, maxLength: 500),
                        AdditionalInfo = c.String(nullable: false),
                        MeterID = c.String(nullable: false, maxLength: 128),
                        MeterSubCategory = c.String(nullable: false, maxLength: 128),
                        MeterCategory = c.String(nullable: false, maxLength: 128),
                        Money = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Quantity = c.Decimal(nullable: false, precision: 18, scale: 2),
                        MeterUnit = c.String(nullable: false, maxLength: 128),
                        CreateTime = c.DateTime(nullable: false),
                        MeterName = c.String(nullable: false, maxLength: 128),
                        SummaryGrain = c.String(nullable: false, maxLength: 20),
                    })
                .PrimaryKey(t => new { t.SummaryType, t.HourInTicks, t.AccountID, t.SubscriptionID, t.Location, t.Offering, t.ResourceURL, t.MeterID, t.SummaryGrain });
            
            // The key pairs HourInTicks with the identity RecNbr, with HourInTicks listed first.
            // SchedulerStatusID is a plain required int and declares no reference to
            // SchedulerStatus. ResourceURL is capped at 128 characters here but at 500 in Summary,
            // so a 300-character URL fits only in Summary.
            CreateTable(
                "Billing.UsageRecord",
                c => new
                    {
                        HourInTicks = c.Long(nullable: false),
                        RecNbr = c.Int(nullable: false, identity: true),
                        ResourceURL = c.String(nullable: false, maxLength: 128),
                        Location = c.String(nullable: false, maxLength: 128),
                        MeterID = c.String(nullable: false, maxLength: 128),
                        MeterSubCategory = c.String(nullable: false, maxLength: 128),
                        MeterCategory = c.String(nullable: false, maxLength: 128),
                        Quantity = c.Decimal(nullable: false, precision: 18, scale: 2),
                        MeterUnit = c.String(nullable: false, maxLength: 128),
                        CreateTime = c.DateTime(nullable: false),
                        MeterName = c.String(nullable: false, maxLength: 128),
                        SchedulerStatusID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.HourInTicks, t.RecNbr });
            
        }
        
        /// <summary>
        /// Drops the same nine tables that UpBillingSchemaTables creates, in exactly the reverse
        /// order, and with them all rows they hold.
        /// </summary>
        private void DownBillingSchemaTables()
        {
            // UsageRecord, the last table created, is dropped first. The drop order runs back
            // through the list until Invoice, the first table created, is removed last.
            DropTable("Billing.UsageRecord");
            DropTable("Billing.Summary");
            DropTable("Billing.SchedulerStatus");
            DropTable("Billing.PaymentTransaction");
            DropTable("Billing.MeterPrice");
            DropTable("Billing.InvoiceItem");
            DropTable("Billing.InvoiceEmailTemplate");
            DropTable("Billing.InvoiceDelivery");
            DropTable("Billing.Invoice");
        }
    }
}

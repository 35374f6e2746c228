/*
 * Entity Framework 6 migration that adds per-user invoice tables and a flag on existing invoices.
 * Up creates the invoice header table, then the line-item table that references it, then adds a
 * Boolean column to dbo.BillingInvoices. Down undoes this in reverse: it removes foreign keys and
 * indexes before dropping the column and the tables.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddBillingUserInvoiceRelatedTables : DbMigration
    {
        public override void Up()
        {
            // The header table must be created first because line items hold a foreign key to it.
            // SendData_InvoiceId is a nullable link to dbo.BillingInvoiceSendInfos, so that table
            // must already exist. The AccountUserId index gets the explicit name "AccountUserId",
            // which Down must repeat to drop it. RowVersion is a store-generated rowversion used
            // as a concurrency token.
            CreateTable(
                "dbo.BillingUserInvoices",
                c => new
                {
                    Id = c.Long(nullable: false, identity: true),
                    AccountUserId = c.String(maxLength: 400),
                    InvoiceBeginDate = c.DateTime(nullable: false),
                    InvoiceEndDate = c.DateTime(nullable: false),
                    DocumentLifecycleState = c.Int(nullable: false),
                    TaxAmount = c.Int(nullable: false),
                    Subtotal = c.Int(nullable: false),
                    TotalAmount = c.Int(nullable: false),
                    DisplayCurrency = c.String(),
                    BillingCurrency = c.String(maxLength: 20),
                    BillingCurrencyPriceMultiplier = c.String(maxLength: 10),
                    RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    CreatedBy = c.String(maxLength: 128),
                    UpdatedBy = c.String(maxLength: 128),
                    DeleteStatus = c.Int(nullable: false),
                    DeletedBy = c.String(maxLength: 128),
                    ConcurrencyComparer = c.Long(),
                    SendData_InvoiceId = c.Long(),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BillingInvoiceSendInfos", t => t.SendData_InvoiceId)
                .Index(t => t.AccountUserId, name: "AccountUserId")
                .Index(t => t.SendData_InvoiceId);
            
            // UserInvoiceId is non-nullable, so every line item must belong to an existing user
            // invoice. Precision 22 with scale 4 leaves 18 integer digits for Cost. Scale 10
            // leaves 12 integer digits for usage volumes.
            CreateTable(
                "dbo.BillingUserInvoiceLineItems",
                c => new
                {
                    Id = c.Long(nullable: false, identity: true),
                    UserInvoiceId = c.Long(nullable: false),
                    PlanId = c.String(),
                    AccountUserId = c.String(maxLength: 400),
                    UsagePlanId = c.String(),
                    Cost = c.Decimal(nullable: false, precision: 22, scale: 4),
                    ResourceGroupName = c.String(maxLength: 400),
                    UsageVolume = c.Decimal(nullable: false, precision: 22, scale: 10),
                    UsageVolumeFree = c.Decimal(nullable: false, precision: 22, scale: 10),
                    BeginDate = c.DateTime(),
                    EndDate = c.DateTime(),
                    SubscriptionCreationDate = c.DateTime(nullable: false),
                    SubscriptionEndDate = c.DateTime(),
                    RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.BillingUserInvoices", t => t.UserInvoiceId)
                .Index(t => t.UserInvoiceId);
            
            // The column is non-nullable, so existing BillingInvoices rows need a value when it is
            // added; EF's SQL Server generator supplies a default of false.
            AddColumn("dbo.BillingInvoices", "IsUserInvoicesGrouped", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Foreign keys are dropped first so that the indexes and tables they depend on can be
            // removed.
            DropForeignKey("dbo.BillingUserInvoiceLineItems", "UserInvoiceId", "dbo.BillingUserInvoices");
            DropForeignKey("dbo.BillingUserInvoices", "SendData_InvoiceId", "dbo.BillingInvoiceSendInfos");
            DropIndex("dbo.BillingUserInvoiceLineItems", new[] { "UserInvoiceId" });
            DropIndex("dbo.BillingUserInvoices", new[] { "SendData_InvoiceId" });
            // This index is dropped by the explicit name it was given in Up, not by a column list.
            DropIndex("dbo.BillingUserInvoices", "AccountUserId");
            DropColumn("dbo.BillingInvoices", "IsUserInvoicesGrouped");
            DropTable("dbo.BillingUserInvoiceLineItems");
            DropTable("dbo.BillingUserInvoices");
        }
    }
}

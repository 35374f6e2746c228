/*
 * Defines an Entity Framework migration that creates the ServiceCatalogTransactionLog table, tied
 * to dbo.Subscriptions through an optional SubscriptionId foreign key. Down mirrors Up, so any
 * object added in Up needs a matching drop in Down.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddServiceCatalogTransactionLogTable : DbMigration
    {
        public override void Up()
        {
            // SubscriptionId is capped at 128 characters because SQL Server cannot index an
            // nvarchar(max) column. The other strings are left unbounded and are not indexed. All
            // flags and dates are non-nullable, so every row must supply them.
            CreateTable(
                "dbo.ServiceCatalogTransactionLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        RequestId = c.String(),
                        ResourceAccountUid = c.String(),
                        ProviderServiceCatalogId = c.String(),
                        ProviderServiceCatalogName = c.String(),
                        ClientBalance = c.Decimal(nullable: false, precision: 18, scale: 2),
                        IsOverCommit = c.Boolean(nullable: false),
                        IsClientUnderCredit = c.Boolean(nullable: false),
                        ClientPending = c.DateTime(nullable: false),
                        ServiceCatalogPending = c.DateTime(nullable: false),
                        ClientCreditPeriodEnd = c.DateTime(nullable: false),
                        ClientCreditPeriodStart = c.DateTime(nullable: false),
                        TransactionDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.SubscriptionId);
            
        }
        
        public override void Down()
        {
            // Removes objects in the reverse order of creation: first the constraint, then its
            // index, then the table.
            DropForeignKey("dbo.ServiceCatalogTransactionLog", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.ServiceCatalogTransactionLog", new[] { "SubscriptionId" });
            DropTable("dbo.ServiceCatalogTransactionLog");
        }
    }
}

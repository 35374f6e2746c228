/*
 * Creates the SubscriptionRequestDefinitions table, keyed by subscription and request type and
 * tied to Subscriptions by a foreign key. Down removes the key, the index and then the table.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public sealed partial class AddSubscriptionRequestDefinitions : DbMigration
    {
        public override void Up()
        {
            // The composite key allows one row per SubscriptionId and RequestType pair. Deleting a
            // subscription cascades to its rows, and SQL Server updates RowVersion itself on each
            // row change.
            CreateTable(
                "dbo.SubscriptionRequestDefinitions",
                c => new
                    {
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        RequestType = c.String(nullable: false, maxLength: 256),
                        ETag = c.Long(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.SubscriptionId, t.RequestType })
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId, cascadeDelete: true)
                .Index(t => t.SubscriptionId);
            
        }
        
        public override void Down()
        {
            // The foreign key and its index are removed before the table they rest on is dropped.
            DropForeignKey("dbo.SubscriptionRequestDefinitions", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.SubscriptionRequestDefinitions", new[] { "SubscriptionId" });
            DropTable("dbo.SubscriptionRequestDefinitions");
        }
    }
}

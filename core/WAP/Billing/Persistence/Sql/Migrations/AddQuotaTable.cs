/*
 * Creates a quota table and links subscriptions to it through an optional foreign key. The
 * rollback undoes these steps in reverse order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddQuotaTable : DbMigration
    {
        public override void Up()
        {
            // QuotaId is an identity key, so the database assigns it; OfferId is capped at 128
            // characters.
            CreateTable(
                "dbo.Quota",
                c => new
                    {
                        QuotaId = c.Int(nullable: false, identity: true),
                        OfferId = c.String(maxLength: 128),
                        Category = c.String(),
                    })
                .PrimaryKey(t => t.QuotaId);
            
            // The column is nullable, so existing subscriptions need no quota.
            AddColumn("dbo.Subscriptions", "QuotaId", c => c.Int());
            CreateIndex("dbo.Subscriptions", "QuotaId");
            AddForeignKey("dbo.Subscriptions", "QuotaId", "dbo.Quota", "QuotaId");
        }
        
        /// <summary>
        /// The foreign key goes first, then the index and the column, because the quota table
        /// cannot be dropped while subscriptions still reference it.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.Subscriptions", "QuotaId", "dbo.Quota");
            DropIndex("dbo.Subscriptions", new[] { "QuotaId" });
            DropColumn("dbo.Subscriptions", "QuotaId");
            DropTable("dbo.Quota");
        }
    }
}

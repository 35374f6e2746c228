/*
 * Defines an Entity Framework schema migration: Up creates the BillingAccountTenantProfiles table
 * with an identity key, a cascading foreign key to TenantBasicProfiles and a composite index, and
 * Down removes them in reverse order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddBillingAccountTenantProfilesTable : DbMigration
    {
        public override void Up()
        {
            // Because of cascadeDelete, deleting a TenantBasicProfiles row also deletes the rows
            // here that reference it.
            CreateTable(
                "dbo.BillingAccountTenantProfiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        BillingProfileId = c.String(),
                        Price = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TenantBasicProfiles", t => t.BillingProfileId, cascadeDelete: true)
                .Index(t => new { t.SubscriptionId, t.BillingProfileId });
            
        }
        
        public override void Down()
        {
            // The foreign key and index are dropped before the table, undoing Up in reverse order.
            DropForeignKey("dbo.BillingAccountTenantProfiles", "BillingProfileId", "dbo.TenantBasicProfiles");
            DropIndex("dbo.BillingAccountTenantProfiles", new[] { "SubscriptionId", "BillingProfileId" });
            DropTable("dbo.BillingAccountTenantProfiles");
        }
    }
}

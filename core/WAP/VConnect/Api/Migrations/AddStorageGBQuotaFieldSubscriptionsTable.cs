/*
 * Adds a required 64-bit StorageGBQuota column to Subscriptions and a nullable, unbounded
 * CustomPropertiesString column to VMTemplateDefs, and Down removes both.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public partial class AddStorageGBQuotaFieldSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Subscriptions", "StorageGBQuota", c => c.Long(nullable: false));
            AddColumn("dbo.VMTemplateDefs", "CustomPropertiesString", c => c.String());
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse of Up's order, so the latest change is undone
            // first.
            DropColumn("dbo.VMTemplateDefs", "CustomPropertiesString");
            DropColumn("dbo.Subscriptions", "StorageGBQuota");
        }
    }
}

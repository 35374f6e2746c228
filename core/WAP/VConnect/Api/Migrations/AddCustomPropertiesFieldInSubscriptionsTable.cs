/*
 * Adds a nullable CustomPropertiesString text column to dbo.Subscriptions, and removes it again
 * when the migration is reverted.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCustomPropertiesFieldInSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Subscriptions", "CustomPropertiesString", c => c.String());
        }
        
        public override void Down()
        {
            // Any data held in this column is lost on downgrade.
            DropColumn("dbo.Subscriptions", "CustomPropertiesString");
        }
    }
}

/*
 * Adds non-nullable CreatedTime and UpdatedTime date-time columns to
 * dbo.UsageExtensionProcessingStatus, and drops them in reverse order on rollback.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UsageExtStatus_CreatedAndUpdateTimes : DbMigration
    {
        public override void Up()
        {
            // These sit beside the CreatedDate column that the table was created with.
            AddColumn("dbo.UsageExtensionProcessingStatus", "CreatedTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.UsageExtensionProcessingStatus", "UpdatedTime", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.UsageExtensionProcessingStatus", "UpdatedTime");
            DropColumn("dbo.UsageExtensionProcessingStatus", "CreatedTime");
        }
    }
}

/*
 * Adds a CreatedByUser string column to dbo.VMConfigs when migrating up; Down drops it again,
 * discarding any values stored there.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCreatedByUserFieldInVMConfigsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VMConfigs", "CreatedByUser", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VMConfigs", "CreatedByUser");
        }
    }
}

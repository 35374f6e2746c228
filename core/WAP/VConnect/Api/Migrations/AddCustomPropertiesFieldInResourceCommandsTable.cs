/*
 * Adds a nullable string column named CustomPropertiesString to dbo.ResourceCommands on upgrade,
 * and drops it again on downgrade.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCustomPropertiesFieldInResourceCommandsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ResourceCommands", "CustomPropertiesString", c => c.String());
        }
        
        public override void Down()
        {
            // Dropping the column discards any values stored in it.
            DropColumn("dbo.ResourceCommands", "CustomPropertiesString");
        }
    }
}

/*
 * Replaces ExtendedPropertiesJson on dbo.VMConfigs with CustomPropertiesString.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VMConfigDataRenameCustomProperties : DbMigration
    {
        public override void Up()
        {
            // The new column is added before the old one is dropped and no values are copied, so
            // existing JSON text is not carried over; Down does the same in reverse.
            AddColumn("dbo.VMConfigs", "CustomPropertiesString", c => c.String());
            DropColumn("dbo.VMConfigs", "ExtendedPropertiesJson");
        }
        
        public override void Down()
        {
            AddColumn("dbo.VMConfigs", "ExtendedPropertiesJson", c => c.String());
            DropColumn("dbo.VMConfigs", "CustomPropertiesString");
        }
    }
}

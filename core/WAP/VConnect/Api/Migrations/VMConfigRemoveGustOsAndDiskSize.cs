/*
 * Drops GuestOsId and DiskSizeMB from dbo.VMConfigs.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VMConfigRemoveGustOsAndDiskSize : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.VMConfigs", "GuestOsId");
            DropColumn("dbo.VMConfigs", "DiskSizeMB");
        }
        
        public override void Down()
        {
            // Down restores only the columns' shape, not their values: DiskSizeMB as a
            // non-nullable int and GuestOsId as a nullable string.
            AddColumn("dbo.VMConfigs", "DiskSizeMB", c => c.Int(nullable: false));
            AddColumn("dbo.VMConfigs", "GuestOsId", c => c.String());
        }
    }
}

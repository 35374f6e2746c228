/*
 * Creates the VMRuntimeDevices table, whose rows belong to a VMRuntimes row through
 * VMConfigDataId, and adds a required IsUserDefined flag to ComputeInstances; Down undoes both.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VNext18VMRuntimeDevices : DbMigration
    {
        public override void Up()
        {
            // Cascade delete removes a runtime's devices along with it, and the index on
            // VMConfigDataId serves lookups of a runtime's devices.
            CreateTable(
                "dbo.VMRuntimeDevices",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        VMConfigDataId = c.Int(nullable: false),
                        DeviceId = c.String(maxLength: 300),
                        DeviceName = c.String(maxLength: 300),
                        DevicePath = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.VMRuntimes", t => t.VMConfigDataId, cascadeDelete: true)
                .Index(t => t.VMConfigDataId);
            
            AddColumn("dbo.ComputeInstances", "IsUserDefined", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // The foreign key and its index are dropped before the table they belong to is
            // removed.
            DropForeignKey("dbo.VMRuntimeDevices", "VMConfigDataId", "dbo.VMRuntimes");
            DropIndex("dbo.VMRuntimeDevices", new[] { "VMConfigDataId" });
            DropColumn("dbo.ComputeInstances", "IsUserDefined");
            DropTable("dbo.VMRuntimeDevices");
        }
    }
}

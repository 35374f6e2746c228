/*
 * Removes ImageUrl and IsHostAllowPowerOnOperations from dbo.VMRuntimes.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveVMConfigImageUrl : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.VMRuntimes", "IsHostAllowPowerOnOperations");
            DropColumn("dbo.VMRuntimes", "ImageUrl");
        }
        
        /// <summary>
        /// Down re-creates both columns but not their data: ImageUrl returns as an unbounded
        /// nullable string, and the flag as a non-nullable bool.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.VMRuntimes", "ImageUrl", c => c.String());
            AddColumn("dbo.VMRuntimes", "IsHostAllowPowerOnOperations", c => c.Boolean(nullable: false));
        }
    }
}

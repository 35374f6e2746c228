/*
 * Adds an optional resource group reference to VM configs, and Down removes it in reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class VmConfigResourceGroupFK : DbMigration
    {
        public override void Up()
        {
            // The column is nullable, so existing rows get NULL and the foreign key below holds
            // without backfilling data.
            AddColumn("dbo.VMConfigs", "ResourceGroupId", c => c.Long());
            CreateIndex("dbo.VMConfigs", "ResourceGroupId");
            AddForeignKey("dbo.VMConfigs", "ResourceGroupId", "dbo.ResourceGroups", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.VMConfigs", "ResourceGroupId", "dbo.ResourceGroups");
            DropIndex("dbo.VMConfigs", new[] { "ResourceGroupId" });
            DropColumn("dbo.VMConfigs", "ResourceGroupId");
        }
    }
}

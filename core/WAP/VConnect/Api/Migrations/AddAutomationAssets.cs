/*
 * Creates the AutomationAssetData table when the migration is applied and drops it, with all its
 * rows, when rolled back.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAutomationAssets : DbMigration
    {
        public override void Up()
        {
            // The asset name is the primary key, so each name can occur only once and is limited
            // to 128 characters, while Path has no length limit.
            CreateTable(
                "dbo.AutomationAssetData",
                c => new
                    {
                        Name = c.String(nullable: false, maxLength: 128),
                        ConnectionId = c.Int(nullable: false),
                        Publisher = c.String(maxLength: 128),
                        Version = c.Int(nullable: false),
                        DownloadUrl = c.String(maxLength: 128),
                        Path = c.String(),
                        Disable = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Name);
            
        }
        
        public override void Down()
        {
            // Nothing else references this table, so it can be dropped without removing any
            // constraints first.
            DropTable("dbo.AutomationAssetData");
        }
    }
}

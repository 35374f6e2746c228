/*
 * Removes the links from dbo.VMConfigs to dbo.VSphereConnections and adds a free-text
 * ExtendedPropertiesJson column.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VMConfigDataRemoveFKConnection : DbMigration
    {
        public override void Up()
        {
            // Each foreign key is dropped before the index on the same column, under both the
            // ConnectionId and VSphereConnectionId names.
            DropForeignKey("dbo.VMConfigs", "ConnectionId", "dbo.VSphereConnections");
            DropIndex("dbo.VMConfigs", new[] { "ConnectionId" });
            DropForeignKey("dbo.VMConfigs", "VSphereConnectionId", "dbo.VSphereConnections");
            DropIndex("dbo.VMConfigs", new[] { "VSphereConnectionId" });
            AddColumn("dbo.VMConfigs", "ExtendedPropertiesJson", c => c.String());
        }
        
        /// <summary>
        /// Down drops the text column and restores one index and one foreign key, both on
        /// ConnectionId, pointing at VSphereConnections.VSphereConnectionId.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.VMConfigs", "ExtendedPropertiesJson");
            CreateIndex("dbo.VMConfigs", "ConnectionId");
            AddForeignKey("dbo.VMConfigs", "ConnectionId", "dbo.VSphereConnections", "VSphereConnectionId");
        }
    }
}

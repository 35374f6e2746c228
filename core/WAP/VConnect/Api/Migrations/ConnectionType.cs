/*
 * Generalizes the connection link on three tables: Up renames each VSphereConnectionId column and
 * its index to ConnectionId and adds an integer ConnectionType column, and Down undoes these steps
 * in reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ConnectionType : DbMigration
    {
        public override void Up()
        {
            // Renaming the columns keeps the stored connection ids, so existing rows stay linked
            // without any data copy.
            RenameColumn(table: "dbo.VMConfigs", name: "VSphereConnectionId", newName: "ConnectionId");
            RenameColumn(table: "dbo.ResourceCommands", name: "VSphereConnectionId", newName: "ConnectionId");
            RenameColumn(table: "dbo.VMTemplateDefs", name: "VSphereConnectionId", newName: "ConnectionId");
            // Index names follow their column, so IX_VSphereConnectionId becomes IX_ConnectionId
            // on the same three tables.
            RenameIndex(table: "dbo.VMConfigs", name: "IX_VSphereConnectionId", newName: "IX_ConnectionId");
            RenameIndex(table: "dbo.ResourceCommands", name: "IX_VSphereConnectionId", newName: "IX_ConnectionId");
            RenameIndex(table: "dbo.VMTemplateDefs", name: "IX_VSphereConnectionId", newName: "IX_ConnectionId");
            // ConnectionType is a non-nullable int with no defaultValue given here, and each of
            // the three tables gets the same definition.
            AddColumn("dbo.VMConfigs", "ConnectionType", c => c.Int(nullable: false));
            AddColumn("dbo.ResourceCommands", "ConnectionType", c => c.Int(nullable: false));
            AddColumn("dbo.VMTemplateDefs", "ConnectionType", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Down drops the added columns first, then restores the index and column names,
            // running Up's steps from last to first.
            DropColumn("dbo.VMTemplateDefs", "ConnectionType");
            DropColumn("dbo.ResourceCommands", "ConnectionType");
            DropColumn("dbo.VMConfigs", "ConnectionType");
            RenameIndex(table: "dbo.VMTemplateDefs", name: "IX_ConnectionId", newName: "IX_VSphereConnectionId");
            RenameIndex(table: "dbo.ResourceCommands", name: "IX_ConnectionId", newName: "IX_VSphereConnectionId");
            RenameIndex(table: "dbo.VMConfigs", name: "IX_ConnectionId", newName: "IX_VSphereConnectionId");
            RenameColumn(table: "dbo.VMTemplateDefs", name: "ConnectionId", newName: "VSphereConnectionId");
            RenameColumn(table: "dbo.ResourceCommands", name: "ConnectionId", newName: "VSphereConnectionId");
            RenameColumn(table: "dbo.VMConfigs", name: "ConnectionId", newName: "VSphereConnectionId");
        }
    }
}

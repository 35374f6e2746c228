/*
 * Adds a ResourceCommands table tied to VSphereConnections and new folder and custom-property text
 * columns on three existing tables, and removes exactly those objects on rollback. Entity
 * Framework picks Up or Down from its migration history.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddCommandParamDefStringFieldResourceCommandsTable : DbMigration
    {
        public override void Up()
        {
            // Cascade delete means removing a VSphereConnections row also removes its commands;
            // the index on VSphereConnectionId supports lookups by connection.
            CreateTable(
                "dbo.ResourceCommands",
                c => new
                    {
                        CommandId = c.Int(nullable: false, identity: true),
                        Label = c.String(maxLength: 128),
                        CommandDef = c.String(maxLength: 1000),
                        RuntimeValues = c.String(),
                        VSphereConnectionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.CommandId)
                .ForeignKey("dbo.VSphereConnections", t => t.VSphereConnectionId, cascadeDelete: true)
                .Index(t => t.VSphereConnectionId);
            
            // The added columns are nullable, so existing rows get null instead of needing a
            // default value.
            AddColumn("dbo.VMConfigs", "FolderName", c => c.String(maxLength: 128));
            AddColumn("dbo.VMRuntimes", "CustomPropertiesString", c => c.String());
            AddColumn("dbo.Subscriptions", "FolderName", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            // Undoes Up in reverse, removing the constraint and index before the table that
            // carries them.
            DropForeignKey("dbo.ResourceCommands", "VSphereConnectionId", "dbo.VSphereConnections");
            DropIndex("dbo.ResourceCommands", new[] { "VSphereConnectionId" });
            DropColumn("dbo.Subscriptions", "FolderName");
            DropColumn("dbo.VMRuntimes", "CustomPropertiesString");
            DropColumn("dbo.VMConfigs", "FolderName");
            DropTable("dbo.ResourceCommands");
        }
    }
}

/*
 * Entity Framework migration that adds a non-nullable boolean IsEncrypted column to five tables in
 * Up. Down drops the same five columns in the reverse of the order Up added them.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddIsEncryptedFields : DbMigration
    {
        public override void Up()
        {
            // Rows that already exist need a value in these non-nullable columns. No default is
            // given here, so that value comes from the migration SQL generator.
            AddColumn("dbo.AppSettings", "IsEncrypted", c => c.Boolean(nullable: false));
            AddColumn("dbo.PlatformConnections", "IsEncrypted", c => c.Boolean(nullable: false));
            AddColumn("dbo.ResourceCommands", "IsEncrypted", c => c.Boolean(nullable: false));
            AddColumn("dbo.VSphereConnections", "IsEncrypted", c => c.Boolean(nullable: false));
            AddColumn("dbo.VMTemplateDefs", "IsEncrypted", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.VMTemplateDefs", "IsEncrypted");
            DropColumn("dbo.VSphereConnections", "IsEncrypted");
            DropColumn("dbo.ResourceCommands", "IsEncrypted");
            DropColumn("dbo.PlatformConnections", "IsEncrypted");
            DropColumn("dbo.AppSettings", "IsEncrypted");
        }
    }
}

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class PlatformConnectionData : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PlatformConnectionData));

        string IMigrationMetadata.Id
        {
            get { return "201509021714553_PlatformConnectionData"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            DropForeignKey("dbo.ResourceCommands", "ConnectionId", "dbo.VSphereConnections");
            DropIndex("dbo.ResourceCommands", new[] { "ConnectionId" });
            DropForeignKey("dbo.ResourceCommands", "VSphereConnectionId", "dbo.VSphereConnections");
            DropIndex("dbo.ResourceCommands", new[] { "VSphereConnectionId" });
            CreateTable(
                "dbo.PlatformConnections",
                c => new
                    {
                        ConnectionId = c.Int(nullable: false, identity: true),
                        ConnectionName = c.String(),
                        DefTenantId = c.Int(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        IsEnabled = c.Boolean(nullable: false),
                        ResourceManagementUri = c.String(),
                        LastModifiedBy = c.DateTime(nullable: false),
                        LastModifierType = c.DateTime(nullable: false),
                        IsDefault = c.String(),
                    })
                .PrimaryKey(t => t.ConnectionId);
            AddColumn("dbo.VSphereConnections", "CustomPropertiesString", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VSphereConnections", "CustomPropertiesString");
            DropTable("dbo.PlatformConnections");
            CreateIndex("dbo.ResourceCommands", "ConnectionId");
            AddForeignKey("dbo.ResourceCommands", "ConnectionId", "dbo.VSphereConnections", "VSphereConnectionId");
        }
    }
}

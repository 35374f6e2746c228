namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class SubscriptionConnections : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SubscriptionConnections));

        string IMigrationMetadata.Id
        {
            get { return "201509041756286_SubscriptionConnections"; }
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
            CreateTable(
                "dbo.SubscriptionConnections",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ConnectionId = c.Int(nullable: false),
                        SubscriptionId = c.String(maxLength: 128),
                        VendorId = c.String(),
                        DeviceUniqueId = c.String(maxLength: 128),
                        LastModifiedBy = c.DateTime(nullable: false),
                        LastModifierType = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PlatformConnections", t => t.ConnectionId)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .Index(t => t.ConnectionId)
                .Index(t => t.SubscriptionId);
            
            AddColumn("dbo.PlatformConnections", "ConnectionTypeString", c => c.String());
            AddColumn("dbo.VMConfigs", "ConnectionTypeString", c => c.String());
            AddColumn("dbo.VMTemplateDefs", "ConnectionTypeString", c => c.String());
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SubscriptionConnections", "SubscriptionId", "dbo.Subscriptions");
            DropForeignKey("dbo.SubscriptionConnections", "ConnectionId", "dbo.PlatformConnections");
            DropIndex("dbo.SubscriptionConnections", new[] { "SubscriptionId" });
            DropIndex("dbo.SubscriptionConnections", new[] { "ConnectionId" });
            DropColumn("dbo.VMTemplateDefs", "ConnectionTypeString");
            DropColumn("dbo.VMConfigs", "ConnectionTypeString");
            DropColumn("dbo.PlatformConnections", "ConnectionTypeString");
            DropTable("dbo.SubscriptionConnections");
        }
    }
}

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class AddConnectionPoliciesTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddConnectionPoliciesTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201702011735043_AddConnectionPoliciesTable"; }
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
                "dbo.ConnectionPolicies",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 300),
                        ConnectionId = c.Int(nullable: false),
                        ResourceType = c.String(),
                        ResourceParameter = c.String(),
                        ResourceValue = c.String(),
                        Effect = c.Int(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PlatformConnections", t => t.ConnectionId, cascadeDelete: true)
                .Index(t => t.ConnectionId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ConnectionPolicies", "ConnectionId", "dbo.PlatformConnections");
            DropIndex("dbo.ConnectionPolicies", new[] { "ConnectionId" });
            DropTable("dbo.ConnectionPolicies");
        }
    }
}

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class VMTemplateDefRemoveFKConnection : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VMTemplateDefRemoveFKConnection));

        string IMigrationMetadata.Id
        {
            get { return "201510100705219_VMTemplateDefRemoveFKConnection"; }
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
            DropForeignKey("dbo.VMTemplateDefs", "ConnectionId", "dbo.VSphereConnections");
            DropIndex("dbo.VMTemplateDefs", new[] { "ConnectionId" });
            DropForeignKey("dbo.VMTemplateDefs", "VSphereConnectionId", "dbo.VSphereConnections");
            DropIndex("dbo.VMTemplateDefs", new[] { "VSphereConnectionId" });
        }
        
        public override void Down()
        {
            CreateIndex("dbo.VMTemplateDefs", "ConnectionId");
            AddForeignKey("dbo.VMTemplateDefs", "ConnectionId", "dbo.VSphereConnections", "VSphereConnectionId", cascadeDelete: true);
        }
    }
}

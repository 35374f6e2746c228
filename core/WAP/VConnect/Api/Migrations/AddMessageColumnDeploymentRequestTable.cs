namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class AddMessageColumnDeploymentRequestTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddMessageColumnDeploymentRequestTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201702010854586_AddMessageColumnDeploymentRequestTable"; }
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
            DropForeignKey("dbo.DeploymentRequests", "ResourceGroupId", "dbo.ResourceGroups");
            DropIndex("dbo.DeploymentRequests", new[] { "ResourceGroupId" });
            AddColumn("dbo.DeploymentRequests", "Message", c => c.String());
            AddColumn("dbo.Deployments", "DeploymentRequestId", c => c.Long(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Deployments", "DeploymentRequestId");
            DropColumn("dbo.DeploymentRequests", "Message");
            CreateIndex("dbo.DeploymentRequests", "ResourceGroupId");
            AddForeignKey("dbo.DeploymentRequests", "ResourceGroupId", "dbo.ResourceGroups", "Id", cascadeDelete: true);
        }
    }
}

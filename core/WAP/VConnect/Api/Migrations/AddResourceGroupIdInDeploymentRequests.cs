namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class AddResourceGroupIdInDeploymentRequests : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddResourceGroupIdInDeploymentRequests));
        
        string IMigrationMetadata.Id
        {
            get { return "201701271355547_AddResourceGroupIdInDeploymentRequests"; }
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
            AddColumn("dbo.DeploymentRequests", "ResourceGroupId", c => c.Long(nullable: false));
            AlterColumn("dbo.DeploymentRequests", "CreatedDateTime", c => c.DateTime(nullable: false));
            CreateIndex("dbo.DeploymentRequests", "ResourceGroupId");
            AddForeignKey("dbo.DeploymentRequests", "ResourceGroupId", "dbo.ResourceGroups", "Id", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.DeploymentRequests", "ResourceGroupId", "dbo.ResourceGroups");
            DropIndex("dbo.DeploymentRequests", new[] { "ResourceGroupId" });
            AlterColumn("dbo.DeploymentRequests", "CreatedDateTime", c => c.DateTime());
            DropColumn("dbo.DeploymentRequests", "ResourceGroupId");
        }
    }
}

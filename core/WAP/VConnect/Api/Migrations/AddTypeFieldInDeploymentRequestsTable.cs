namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-beta1-30206")]
    public sealed class AddTypeFieldInDeploymentRequestsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddTypeFieldInDeploymentRequestsTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201703041941389_AddTypeFieldInDeploymentRequestsTable"; }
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
            AddColumn("dbo.DeploymentRequests", "Type", c => c.Int());
            AddColumn("dbo.DeploymentRequests", "TypeString", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.DeploymentRequests", "TypeString");
            DropColumn("dbo.DeploymentRequests", "Type");
        }
    }
}

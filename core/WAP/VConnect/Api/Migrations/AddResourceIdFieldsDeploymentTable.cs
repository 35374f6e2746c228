/*
 * Migration that adds nullable ResourceId, ResourceType and ResourceName columns of up to 128
 * characters to Deployments, indexed on ResourceId and ResourceType.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddResourceIdFieldsDeploymentTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Deployments", "ResourceId", c => c.String(maxLength: 128));
            AddColumn("dbo.Deployments", "ResourceType", c => c.String(maxLength: 128));
            AddColumn("dbo.Deployments", "ResourceName", c => c.String(maxLength: 128));
            // The index is not unique, so many deployments can share one resource pair.
            CreateIndex("dbo.Deployments", new[] { "ResourceId", "ResourceType"});
        }
        
        public override void Down()
        {
            // The index goes first because its columns cannot be dropped while it covers them.
            DropIndex("dbo.Deployments", new[] { "ResourceId", "ResourceType" });
            DropColumn("dbo.Deployments", "ResourceName");
            DropColumn("dbo.Deployments", "ResourceType");
            DropColumn("dbo.Deployments", "ResourceId");
        }
    }
}

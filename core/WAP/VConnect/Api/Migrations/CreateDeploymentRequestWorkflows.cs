/*
 * Creates DeploymentRequestWorkflows, which links deployment requests to workflow instance ids,
 * and adds an optional DeploymentId link from DeploymentRequests to Deployments. Down undoes both,
 * dropping foreign keys and indexes before the column and table they rest on.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public sealed partial class CreateDeploymentRequestWorkflows : DbMigration
    {
        public override void Up()
        {
            // A key on both ids lets one request have several workflow instances, but never the
            // same instance twice. Removing a request cascades to its workflow rows.
            CreateTable(
                "dbo.DeploymentRequestWorkflows",
                c => new
                    {
                        DeploymentRequestId = c.Long(nullable: false),
                        RequestWorkflowInstanceId = c.Guid(nullable: false),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => new { t.DeploymentRequestId, t.RequestWorkflowInstanceId })
                .ForeignKey("dbo.DeploymentRequests", t => t.DeploymentRequestId, cascadeDelete: true)
                .Index(t => t.DeploymentRequestId);

            // The column is nullable, so existing requests get null. It is indexed before the
            // foreign key to Deployments is added.
            AddColumn("dbo.DeploymentRequests", "DeploymentId", c => c.Long());
            CreateIndex("dbo.DeploymentRequests", "DeploymentId");
            AddForeignKey("dbo.DeploymentRequests", "DeploymentId", "dbo.Deployments", "DeploymentId");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.DeploymentRequestWorkflows", "DeploymentRequestId", "dbo.DeploymentRequests");
            DropForeignKey("dbo.DeploymentRequests", "DeploymentId", "dbo.Deployments");
            DropIndex("dbo.DeploymentRequestWorkflows", new[] { "DeploymentRequestId" });
            DropIndex("dbo.DeploymentRequests", new[] { "DeploymentId" });
            DropColumn("dbo.DeploymentRequests", "DeploymentId");
            DropTable("dbo.DeploymentRequestWorkflows");
        }
    }
}

/*
 * Adds a MessageDetails string column with no declared maximum length to DeploymentRequests and a
 * nullable RequestFormId to DeploymentRequestWorkflows. Down drops both in reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public sealed partial class DeploymentRequestMessageDetails : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DeploymentRequests", "MessageDetails", c => c.String());
            AddColumn("dbo.DeploymentRequestWorkflows", "RequestFormId", c => c.Long());
        }
        
        public override void Down()
        {
            DropColumn("dbo.DeploymentRequestWorkflows", "RequestFormId");
            DropColumn("dbo.DeploymentRequests", "MessageDetails");
        }
    }
}

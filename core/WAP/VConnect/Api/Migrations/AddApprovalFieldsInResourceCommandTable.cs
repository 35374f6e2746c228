/*
 * Schema migration that adds approval settings: an auto-deploy flag on deployment requests, and a
 * type, its text form and two flags on resource commands. Down removes the same five columns in
 * reverse order.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddApprovalFieldsInResourceCommandTable : DbMigration
    {
        public override void Up()
        {
            // Non-nullable with default false, so rows that already exist read as not
            // auto-deploying.
            AddColumn("dbo.DeploymentRequests", "IsAutoDeployOnApproval", c => c.Boolean(nullable: false, defaultValue: false));
            // Nullable, so rows that existed before this migration keep null here.
            AddColumn("dbo.ResourceCommands", "Type", c => c.Int());
            AddColumn("dbo.ResourceCommands", "TypeString", c => c.String());
            AddColumn("dbo.ResourceCommands", "IsApprovalRequired", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.ResourceCommands", "IsAutoDeployOnApproval", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            // Reverses Up column by column.
            DropColumn("dbo.ResourceCommands", "IsAutoDeployOnApproval");
            DropColumn("dbo.ResourceCommands", "IsApprovalRequired");
            DropColumn("dbo.ResourceCommands", "TypeString");
            DropColumn("dbo.ResourceCommands", "Type");
            DropColumn("dbo.DeploymentRequests", "IsAutoDeployOnApproval");
        }
    }
}

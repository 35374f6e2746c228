/*
 * Switches DeploymentRequests.ResourceGroupId between a nullable bigint in Up and a required one
 * in Down.
 */
using System.Data.Entity.Migrations;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    public partial class AlterResourceGroupIdColumnToNullableInDeploymentRequests : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.DeploymentRequests", "ResourceGroupId", c => c.Long());
        }
        
        public override void Down()
        {
            // SQL Server rejects this while any row still holds a null ResourceGroupId.
            AlterColumn("dbo.DeploymentRequests", "ResourceGroupId", c => c.Long(nullable: false));
        }
    }
}

/*
 * Lifts the 64-character limit on DiscoveredResources.Config5, and restores it when rolled back.
 */
using System;
using System.Data.Entity.Migrations;

namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    public partial class RemovedMaxLengthAttrInDiscoveredResourcesTable : DbMigration
    {
        public override void Up()
        {
            // With no maxLength, EF maps the string to nvarchar(max) on SQL Server.
            AlterColumn("dbo.DiscoveredResources", "Config5", c => c.String());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.DiscoveredResources", "Config5", c => c.String(maxLength: 64));
        }
    }
}

/*
 * Adds two tables. One holds performance reports for a VMConfigs row, each with a metric name,
 * unit and time range. The other records status changes over a time range for a discovered
 * resource and a subscription. Down undoes Up in reverse by removing the foreign key and index
 * before dropping the tables.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VMPerfMetricStatusChanges : DbMigration
    {
        public override void Up()
        {
            // Cascade delete removes a VM config's metric rows along with it, and the index on
            // ResourceConfigId backs lookups through that foreign key.
            CreateTable(
                "dbo.ResourcePerformanceMetrics",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ResourceConfigId = c.Int(nullable: false),
                        MetricName = c.String(),
                        MetricNameUnit = c.String(),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        Report = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.VMConfigs", t => t.ResourceConfigId, cascadeDelete: true)
                .Index(t => t.ResourceConfigId);
            
            // Only a primary key is set, so DiscoveredResourceId, SubscriptionId and
            // SubscriptionStatusId are not checked against any table.
            CreateTable(
                "dbo.ResourceStatusChanges",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DiscoveredResourceId = c.Int(nullable: false),
                        SubscriptionId = c.Int(nullable: false),
                        SubscriptionStatusId = c.Int(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // The constraint and index on ResourcePerformanceMetrics go first, then both tables
            // are dropped.
            DropForeignKey("dbo.ResourcePerformanceMetrics", "ResourceConfigId", "dbo.VMConfigs");
            DropIndex("dbo.ResourcePerformanceMetrics", new[] { "ResourceConfigId" });
            DropTable("dbo.ResourceStatusChanges");
            DropTable("dbo.ResourcePerformanceMetrics");
        }
    }
}

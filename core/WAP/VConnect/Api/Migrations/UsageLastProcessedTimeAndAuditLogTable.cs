/*
 * Adds an audit table for usage-reporting attempts and a nullable last-processed time on
 * Subscriptions, and removes both on rollback.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class UsageLastProcessedTimeAndAuditLogTable : DbMigration
    {
        public override void Up()
        {
            // SubscriptionId is required and indexed but is not a foreign key, so log rows remain
            // after their subscription is deleted. The key is a long identity.
            CreateTable(
                "dbo.UsageReportingAuditLog",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        ReportingTime = c.DateTime(nullable: false),
                        Message = c.String(maxLength: 128),
                        HelpLink = c.String(),
                        IsSuccessful = c.Boolean(nullable: false),
                        LastProcessedUsageEventTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.SubscriptionId);
            
            // Nullable, so existing subscriptions start with no last-processed time.
            AddColumn("dbo.Subscriptions", "LastProcessedUsageTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            // The index goes first, then the column, then the table that carried the index.
            DropIndex("dbo.UsageReportingAuditLog", new[] { "SubscriptionId" });
            DropColumn("dbo.Subscriptions", "LastProcessedUsageTime");
            DropTable("dbo.UsageReportingAuditLog");
        }
    }
}

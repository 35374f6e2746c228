/*
 * Creates dbo.UsageExtensionProcessingStatus with a 64-bit identity key plus timestamp, duration,
 * status, flag and count columns, and drops the table on rollback.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UsageExtensionProcessingStatusTable : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.UsageExtensionProcessingStatus",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Timestamp = c.String(nullable: false, maxLength: 128),
                        TotalTimeProcessing = c.String(maxLength: 400),
                        Status = c.String(maxLength: 128),
                        CreatedDate = c.DateTime(nullable: false),
                        UsingGenearisDueToIndirectSubs = c.Boolean(nullable: false),
                        UsingGenearisDueToWaitingEvents = c.Boolean(nullable: false),
                        LastRevisedUsageCount = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.UsageExtensionProcessingStatus");
        }
    }
}

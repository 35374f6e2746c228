/*
 * Replaces the EventId primary key of RawUsageRecords with a new identity Id key. It also adds
 * UsageSource to both usage tables and makes BillingHourlyRecords.UsageEventId nullable.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveRawUsageRecordPKEventId_AddUsageSource : DbMigration
    {
        public override void Up()
        {
            // The key must be dropped before EventId, the column it covers, can be dropped.
            DropPrimaryKey("dbo.RawUsageRecords");
            DropColumn("dbo.RawUsageRecords", "EventId");
            AddColumn("dbo.BillingHourlyRecords", "UsageSource", c => c.String(maxLength: 50));
            // As an identity column it numbers the existing rows, so it can serve as the key at
            // once.
            AddColumn("dbo.RawUsageRecords", "Id", c => c.Long(nullable: false, identity: true));
            AddColumn("dbo.RawUsageRecords", "UsageSource", c => c.String(maxLength: 50));
            AlterColumn("dbo.BillingHourlyRecords", "UsageEventId", c => c.Long());
            // The key is added last, once Id holds a value in every row.
            AddPrimaryKey("dbo.RawUsageRecords", "Id");
        }
        
        public override void Down()
        {
            // Making the column non-null again fails if rows with a null UsageEventId were written
            // after Up.
            AlterColumn("dbo.BillingHourlyRecords", "UsageEventId", c => c.Long(nullable: false));
            DropPrimaryKey("dbo.RawUsageRecords");
            DropColumn("dbo.RawUsageRecords", "Id");
            // The restored EventId is an identity, so old rows get new numbers, not their former
            // ones.
            AddColumn("dbo.RawUsageRecords", "EventId", c => c.Long(nullable: false, identity: true));
            DropColumn("dbo.RawUsageRecords", "UsageSource");
            DropColumn("dbo.BillingHourlyRecords", "UsageSource");
            AddPrimaryKey("dbo.RawUsageRecords", "EventId");
        }
    }
}

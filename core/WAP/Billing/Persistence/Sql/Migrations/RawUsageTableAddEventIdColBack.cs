/*
 * Puts an EventId column back on RawUsageRecords, after the other migration in this folder
 * replaced it as the key.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RawUsageTableAddEventIdColBack : DbMigration
    {
        public override void Up()
        {
            // Unlike that column, this one is not an identity, and existing rows get 0.
            AddColumn("dbo.RawUsageRecords", "EventId", c => c.Long(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.RawUsageRecords", "EventId");
        }
    }
}

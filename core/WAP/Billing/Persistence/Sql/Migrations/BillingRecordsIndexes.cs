/*
 * Adds non-unique single-column indexes to the daily, hourly and monthly billing record tables on
 * StartTime, IsProcessed and IsError, plus IsNotReadyForProcessing on the hourly table. Down
 * removes the same ten indexes in exact reverse order, so any change to one method needs the
 * matching change in the other.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class BillingRecordsIndexes : DbMigration
    {
        public override void Up()
        {
            // CreateIndex names each index IX_ plus its column, for example IX_StartTime. That
            // name need only be unique within its table, so the three tables can each use it.
            CreateIndex("dbo.BillingDailyRecords", "StartTime");
            CreateIndex("dbo.BillingDailyRecords", "IsProcessed");
            CreateIndex("dbo.BillingDailyRecords", "IsError");
            CreateIndex("dbo.BillingHourlyRecords", "IsNotReadyForProcessing");
            CreateIndex("dbo.BillingHourlyRecords", "StartTime");
            CreateIndex("dbo.BillingHourlyRecords", "IsProcessed");
            CreateIndex("dbo.BillingHourlyRecords", "IsError");
            CreateIndex("dbo.BillingMonthlyRecords", "StartTime");
            CreateIndex("dbo.BillingMonthlyRecords", "IsProcessed");
            CreateIndex("dbo.BillingMonthlyRecords", "IsError");
        }
        
        /// <summary>
        /// DropIndex rebuilds the index name from this column array. Each array must match the
        /// column passed to CreateIndex in Up, or the drop looks for an index that doesn't exist.
        /// </summary>
        public override void Down()
        {
            DropIndex("dbo.BillingMonthlyRecords", new[] { "IsError" });
            DropIndex("dbo.BillingMonthlyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.BillingMonthlyRecords", new[] { "StartTime" });
            DropIndex("dbo.BillingHourlyRecords", new[] { "IsError" });
            DropIndex("dbo.BillingHourlyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.BillingHourlyRecords", new[] { "StartTime" });
            DropIndex("dbo.BillingHourlyRecords", new[] { "IsNotReadyForProcessing" });
            DropIndex("dbo.BillingDailyRecords", new[] { "IsError" });
            DropIndex("dbo.BillingDailyRecords", new[] { "IsProcessed" });
            DropIndex("dbo.BillingDailyRecords", new[] { "StartTime" });
        }
    }
}

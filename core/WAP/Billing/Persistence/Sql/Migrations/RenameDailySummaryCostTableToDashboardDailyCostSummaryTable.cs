/*
 * Renames dbo.DailySummaryCost to DashboardDailyCostSummary, keeping its rows and columns; Down
 * renames it back.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RenameDailySummaryCostTableToDashboardDailyCostSummaryTable : DbMigration
    {
        public override void Up()
        {
            RenameTable("dbo.DailySummaryCost", "DashboardDailyCostSummary");
        }
        
        public override void Down()
        {
            // The new name has no schema prefix, so the table stays in dbo.
            RenameTable("dbo.DashboardDailyCostSummary", "DailySummaryCost");
        }
    }
}

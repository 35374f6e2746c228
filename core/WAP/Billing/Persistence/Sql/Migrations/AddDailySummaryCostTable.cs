/*
 * Creates the dbo.DailySummaryCost table of per-day USD cost rows keyed by an auto-incrementing
 * id; Down drops the table along with all its rows.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDailySummaryCostTable : DbMigration
    {
        public override void Up()
        {
            // CostInUsd has precision 22 and scale 10, so it holds up to 12 digits before the
            // point and 10 after, e.g. 123.4567890123. The two string ids have no length limit and
            // may be null.
            CreateTable(
                "dbo.DailySummaryCost",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Day = c.DateTime(nullable: false),
                        LastUpdateTime = c.DateTime(nullable: false),
                        PreviewModelItemId = c.String(),
                        CspCategoryId = c.String(),
                        CostInUsd = c.Decimal(nullable: false, precision: 22, scale: 10),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.DailySummaryCost");
        }
    }
}

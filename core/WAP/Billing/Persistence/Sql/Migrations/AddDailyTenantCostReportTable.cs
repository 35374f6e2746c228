/*
 * Adds the dbo.DailyTenantCostReport table when migrating up and drops it when migrating down,
 * keyed by an identity Id.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddDailyTenantCostReportTable : DbMigration
    {
        public override void Up()
        {
            // The two 128-character id strings are nullable, as are the unbounded Neighborhood and
            // TenantName strings. The five unit amounts are required decimal(19,10), which holds 9
            // digits before the point and 10 after, e.g. 123456789.0123456789.
            CreateTable(
                "dbo.DailyTenantCostReport",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Date = c.DateTime(nullable: false),
                        ReportDateUtc = c.DateTime(nullable: false),
                        SelbeLixSubscriptionId = c.String(maxLength: 128),
                        TenantId = c.String(maxLength: 128),
                        Neighborhood = c.String(),
                        TenantName = c.String(),
                        TotalUnits = c.Decimal(nullable: false, precision: 19, scale: 10),
                        DebitCoAEnvUnits = c.Decimal(nullable: false, precision: 19, scale: 10),
                        DebitGuestUnits = c.Decimal(nullable: false, precision: 19, scale: 10),
                        DebitOtherUnits = c.Decimal(nullable: false, precision: 19, scale: 10),
                        NetTotalUnits = c.Decimal(nullable: false, precision: 19, scale: 10),
                        CreateDateUtc = c.DateTime(nullable: false),
                        UpdateDateUtc = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            
        }
        
        public override void Down()
        {
            // Rolling back drops the whole table, so report rows written after Up are lost.
            DropTable("dbo.DailyTenantCostReport");
        }
    }
}

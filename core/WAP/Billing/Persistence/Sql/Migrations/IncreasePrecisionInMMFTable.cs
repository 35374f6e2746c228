/*
 * Changes both fee columns of dbo.SubscriptionMinimumMonthlyFeeLog from decimal(18,2) to
 * decimal(22,10), reverting in Down.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IncreasePrecisionInMMFTable : DbMigration
    {
        public override void Up()
        {
            // Scale 10 keeps ten fractional digits instead of two, leaving 22 - 10 = 12 digits
            // before the point.
            AlterColumn("dbo.SubscriptionMinimumMonthlyFeeLog", "MinimumMonthlyFee", c => c.Decimal(nullable: false, precision: 22, scale: 10));
            AlterColumn("dbo.SubscriptionMinimumMonthlyFeeLog", "BillableMinimumMonthlyFee", c => c.Decimal(nullable: false, precision: 22, scale: 10));
        }
        
        public override void Down()
        {
            // Scale 2 keeps only two fractional digits of each stored fee.
            AlterColumn("dbo.SubscriptionMinimumMonthlyFeeLog", "BillableMinimumMonthlyFee", c => c.Decimal(nullable: false, precision: 18, scale: 2));
            AlterColumn("dbo.SubscriptionMinimumMonthlyFeeLog", "MinimumMonthlyFee", c => c.Decimal(nullable: false, precision: 18, scale: 2));
        }
    }
}

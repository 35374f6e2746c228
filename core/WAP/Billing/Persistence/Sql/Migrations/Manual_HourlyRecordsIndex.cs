/*
 * Raw-SQL migration: Up adds a nonclustered index on
 * BillingHourlyRecords.MeteredResourcePricingDataId including StartTime; Down drops it.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Manual_HourlyRecordsIndex : DbMigration
    {
        public override void Up()
        {
            string SCRIPT_TEMPLATE = @"CREATE NONCLUSTERED INDEX [{0}]
ON [dbo].[BillingHourlyRecords] ([MeteredResourcePricingDataId])
INCLUDE ([StartTime])";

            Sql(string.Format(SCRIPT_TEMPLATE, IndexName));
        }
        
        public override void Down()
        {
            string SCRIPT_TEMPLATE = @"DROP INDEX [{0}] ON [dbo].[BillingHourlyRecords]";

            Sql(string.Format(SCRIPT_TEMPLATE, IndexName));
        }

        /// <summary>
        /// Shared by Up and Down so both target the same index; renaming it breaks Down on
        /// already-migrated databases.
        /// </summary>
        static readonly string IndexName = "IX_MeteredResourcePricingId_Includes_StartTime";
    }
}

/*
 * Migration that adds a non-nullable int RestorePointsPerBackupQuota column to Subscriptions in Up
 * and drops it in Down, so a rollback discards every stored quota value.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddRestorePointsQuotaPerBackupFieldSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Subscriptions", "RestorePointsPerBackupQuota", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "RestorePointsPerBackupQuota");
        }
    }
}

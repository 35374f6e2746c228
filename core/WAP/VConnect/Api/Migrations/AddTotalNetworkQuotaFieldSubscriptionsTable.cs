/*
 * Adds a required integer TotalNetworksQuota column to the Subscriptions table on upgrade and
 * drops it again on rollback.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    public partial class AddTotalNetworkQuotaFieldSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Subscriptions", "TotalNetworksQuota", c => c.Int(nullable: false));
        }

        public override void Down()
        {
            // Rollback removes exactly the column that Up created.
            DropColumn("dbo.Subscriptions", "TotalNetworksQuota");
        }
    }
}

/*
 * Adds a rowversion column to dbo.Subscriptions on upgrade and removes it on downgrade.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddRowVersionColumnInSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            // SQL Server sets a rowversion value itself on insert and update, so existing rows
            // need no default value.
            AddColumn("dbo.Subscriptions", "RowVersion", c => c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "RowVersion");
        }
    }
}

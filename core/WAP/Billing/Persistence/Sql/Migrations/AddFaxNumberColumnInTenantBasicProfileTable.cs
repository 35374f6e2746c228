/*
 * Adds a required billing fax number column of up to 15 characters to the tenant basic profiles
 * table, and removes it again when the migration is rolled back.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddFaxNumberColumnInTenantBasicProfileTable : DbMigration
    {
        public override void Up()
        {
            // The column is declared non-nullable, so every existing and future profile row must
            // hold a value.
            AddColumn("dbo.TenantBasicProfiles", "BillingFaxNumber", c => c.String(nullable: false, maxLength: 15));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TenantBasicProfiles", "BillingFaxNumber");
        }
    }
}

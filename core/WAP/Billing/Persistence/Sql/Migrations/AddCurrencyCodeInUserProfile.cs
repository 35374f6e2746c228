/*
 * Adds a required CurrencyCode string column to dbo.TenantBasicProfiles in Up and removes it in
 * Down.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCurrencyCodeInUserProfile : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.TenantBasicProfiles", "CurrencyCode", c => c.String(nullable: false, maxLength: 15));
        }
        
        public override void Down()
        {
            // Dropping the column discards every stored currency code.
            DropColumn("dbo.TenantBasicProfiles", "CurrencyCode");
        }
    }
}

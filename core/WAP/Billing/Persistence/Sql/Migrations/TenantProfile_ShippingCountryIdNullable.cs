/*
 * Makes dbo.TenantBasicProfiles.ShippingCountryId nullable on Up and required again on Down,
 * dropping its non-unique index before each change and recreating it after.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class TenantProfile_ShippingCountryIdNullable : DbMigration
    {
        public override void Up()
        {
            // SQL Server does not alter a column while an index depends on it, so the index is
            // dropped first.
            DropIndex("dbo.TenantBasicProfiles", new[] { "ShippingCountryId" });
            AlterColumn("dbo.TenantBasicProfiles", "ShippingCountryId", c => c.Long());
            CreateIndex("dbo.TenantBasicProfiles", "ShippingCountryId");
        }
        
        public override void Down()
        {
            DropIndex("dbo.TenantBasicProfiles", new[] { "ShippingCountryId" });
            // This fails if any row still holds a null ShippingCountryId.
            AlterColumn("dbo.TenantBasicProfiles", "ShippingCountryId", c => c.Long(nullable: false));
            CreateIndex("dbo.TenantBasicProfiles", "ShippingCountryId");
        }
    }
}

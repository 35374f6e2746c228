/*
 * Holds the schema change that creates the Csp.CustomerSubscriptions table, and its reverse.
 * Entity Framework calls Up to apply the migration and Down to roll it back, while the metadata
 * half of this partial class supplies its Id and stored Target model.
 */
using System;
using System.Data.Entity.Migrations;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    public partial class AddCSPCustomerSubscriptionsTable : DbMigration
    {
        public override void Up()
        {
            // Only CustomerCompanyName is capped at 400 characters; the other strings are
            // unbounded and nullable. TimesCount and the four DateTime columns are non-nullable,
            // so every insert must give them values.
            CreateTable(
                "Csp.CustomerSubscriptions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerCompanyName = c.String(maxLength: 400),
                        CspAdminUpn = c.String(),
                        CspSubscriptionId = c.String(),
                        CustomerTenantName = c.String(),
                        CustomerAdminUpn = c.String(),
                        CustomerTenantId = c.String(),
                        FriendlyName = c.String(),
                        TimesCount = c.Int(nullable: false),
                        AppUserSubscriptionId = c.String(),
                        AppSubscriptionId = c.String(),
                        CustomerPortalUrl = c.String(),
                        Created = c.DateTime(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        TimesLastModified = c.DateTime(nullable: false),
                        AssertNodeLastModified = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // Dropping the table deletes all of its rows, and nothing restores them on rollback.
            DropTable("Csp.CustomerSubscriptions");
        }
    }
}

/*
 * Entity Framework migration step that adds two columns to the Csp.CustomerProfile table when
 * applied and removes them again when rolled back.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCspSingnUpStatusColumnInCustomerProfiletable : DbMigration
    {
        public override void Up()
        {
            AddColumn("Csp.CustomerProfile", "SignupState", c => c.Int(nullable: false));
            AddColumn("Csp.CustomerProfile", "SignupStateString", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse of the order Up adds them.
            DropColumn("Csp.CustomerProfile", "SignupStateString");
            DropColumn("Csp.CustomerProfile", "SignupState");
        }
    }
}

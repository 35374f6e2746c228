/*
 * Adds a nullable ISOCurrencySymbol column of up to 20 characters to UserCredits and
 * UserCreditsLog, and replaces the UserCredits index on UserId with one on UserId plus that
 * column; Down undoes these steps in reverse order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddISOCurrencyCodeColumnInUserCreditsTables : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.UserCredits", new[] { "UserId" });
            AddColumn("dbo.UserCredits", "ISOCurrencySymbol", c => c.String(maxLength: 20));
            AddColumn("dbo.UserCreditsLog", "ISOCurrencySymbol", c => c.String(maxLength: 20));
            CreateIndex("dbo.UserCredits", new[] { "UserId", "ISOCurrencySymbol" });
        }
        
        public override void Down()
        {
            DropIndex("dbo.UserCredits", new[] { "UserId", "ISOCurrencySymbol" });
            DropColumn("dbo.UserCreditsLog", "ISOCurrencySymbol");
            DropColumn("dbo.UserCredits", "ISOCurrencySymbol");
            // Restoring uniqueness on UserId alone fails if any user holds more than one
            // UserCredits row at that point.
            CreateIndex("dbo.UserCredits", "UserId", unique: true);
        }
    }
}

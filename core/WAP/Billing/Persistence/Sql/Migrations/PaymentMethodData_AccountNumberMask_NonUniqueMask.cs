/*
 * Replaces the unique index on Payment.PaymentMethods.AccountNumberMask with a non-unique one on
 * Up, and makes it unique again on Down.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class PaymentMethodData_AccountNumberMask_NonUniqueMask : DbMigration
    {
        public override void Up()
        {
            DropIndex("Payment.PaymentMethods", new[] { "AccountNumberMask" });
            CreateIndex("Payment.PaymentMethods", "AccountNumberMask");
        }
        
        public override void Down()
        {
            DropIndex("Payment.PaymentMethods", new[] { "AccountNumberMask" });
            // Recreating the unique index fails if duplicate masks were stored while the index was
            // non-unique.
            CreateIndex("Payment.PaymentMethods", "AccountNumberMask", unique: true);
        }
    }
}

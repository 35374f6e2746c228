/*
 * Entity Framework migration that creates the ExclusiveSubscriptionCredits table, with foreign
 * keys to Subscriptions and SubscriptionPromotions and an index on each key column. Up builds the
 * table, its keys and its indexes in one fluent chain, and Down removes them again in reverse
 * order. It pairs with the metadata half of the same partial class, which supplies the migration
 * Id and the target model.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddExclusiveSubscriptionCreditsTable : DbMigration
    {
        public override void Up()
        {
            // SubscriptionId is non-nullable, so every credit must point at an existing
            // Subscriptions row, while SubscriptionPromotion_Id accepts null, making the promotion
            // link optional; money columns use precision 18, scale 2.
            CreateTable(
                "dbo.ExclusiveSubscriptionCredits",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscribedService = c.String(nullable: false, maxLength: 128),
                        SubscriptionId = c.Int(nullable: false),
                        SubscriptionPromotion_Id = c.String(maxLength: 128),
                        OverageCost = c.Decimal(nullable: false, precision: 18, scale: 2),
                        LimitOverageCharges = c.Boolean(nullable: false),
                        IsRecurring = c.Boolean(nullable: false),
                        AdditionalMonthlyCosts = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CreditValidityStart = c.DateTime(nullable: false),
                        CreditValidityEnd = c.DateTime(nullable: false),
                        ValidityAsOfCreation = c.DateTime(nullable: false),
                        NumberOfMonths = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subscriptions", t => t.SubscriptionId)
                .ForeignKey("dbo.SubscriptionPromotions", t => t.SubscriptionPromotion_Id)
                .Index(t => t.SubscriptionId)
                .Index(t => t.SubscriptionPromotion_Id);
            
        }
        
        public override void Down()
        {
            // Constraints go first, then the indexes, then the table, reversing the order in which
            // Up created them.
            DropForeignKey("dbo.ExclusiveSubscriptionCredits", "SubscriptionPromotion_Id", "dbo.SubscriptionPromotions");
            DropForeignKey("dbo.ExclusiveSubscriptionCredits", "SubscriptionId", "dbo.Subscriptions");
            DropIndex("dbo.ExclusiveSubscriptionCredits", new[] { "SubscriptionPromotion_Id" });
            DropIndex("dbo.ExclusiveSubscriptionCredits", new[] { "SubscriptionId" });
            DropTable("dbo.ExclusiveSubscriptionCredits");
        }
    }
}

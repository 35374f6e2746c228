/*
 * Reworks the AlertRules, NotificationEvents and UserCredits tables so alert rules and
 * notification events can carry a user id and an applicability value, and makes their
 * SubscriptionID column nullable. Up drops the subscription indexes, adds and alters columns, then
 * rebuilds the indexes, and Down undoes these steps in reverse.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AlertRulesTable_AddApplicabilityAndUserIdAndOtherColumns : DbMigration
    {
        public override void Up()
        {
            // SQL Server will not alter a column that an index covers, so both IX_SubscriptionId
            // indexes are dropped before SubscriptionID is altered.
            DropIndex("dbo.AlertRules", "IX_SubscriptionId");
            DropIndex("dbo.NotificationEvents", "IX_SubscriptionId");
            AddColumn("dbo.AlertRules", "AlertApplicability", c => c.String(maxLength: 100));
            AddColumn("dbo.AlertRules", "UserId", c => c.String(maxLength: 400));
            // For a non-nullable column added without a default, EF6's SQL Server generator
            // supplies the CLR default, so existing rows get false here and 0 for
            // LastNotifiedAlertRuleId.
            AddColumn("dbo.AlertRules", "IsCreatedByAdmin", c => c.Boolean(nullable: false));
            AddColumn("dbo.AlertRules", "CreatedByUser", c => c.String(maxLength: 400));
            AddColumn("dbo.NotificationEvents", "UserId", c => c.String(maxLength: 400));
            AddColumn("dbo.UserCredits", "LastNotifiedTime", c => c.DateTime());
            AddColumn("dbo.UserCredits", "LastNotifiedAlertRuleId", c => c.Long(nullable: false));
            // Leaving nullable unset makes SubscriptionID nullable; Down makes it non-null again,
            // which fails if any row by then holds null.
            AlterColumn("dbo.AlertRules", "SubscriptionID", c => c.String(maxLength: 128));
            AlterColumn("dbo.NotificationEvents", "SubscriptionID", c => c.String(maxLength: 128));
            CreateIndex("dbo.AlertRules", "AlertApplicability", name: "IX_Applicability");
            // Unnamed, so EF names it IX_UserId; Down drops it by its column array instead of by
            // name.
            CreateIndex("dbo.AlertRules", "UserId");
            // The same index name is reused on the altered column, so Down can drop it by that
            // name.
            CreateIndex("dbo.AlertRules", "SubscriptionID", name: "IX_SubscriptionId");
            CreateIndex("dbo.NotificationEvents", "UserId");
            CreateIndex("dbo.NotificationEvents", "SubscriptionID", name: "IX_SubscriptionId");
        }
        
        public override void Down()
        {
            // Indexes go first so the SubscriptionID columns can be altered back.
            DropIndex("dbo.NotificationEvents", "IX_SubscriptionId");
            DropIndex("dbo.NotificationEvents", new[] { "UserId" });
            DropIndex("dbo.AlertRules", "IX_SubscriptionId");
            DropIndex("dbo.AlertRules", new[] { "UserId" });
            DropIndex("dbo.AlertRules", "IX_Applicability");
            AlterColumn("dbo.NotificationEvents", "SubscriptionID", c => c.String(nullable: false, maxLength: 128));
            AlterColumn("dbo.AlertRules", "SubscriptionID", c => c.String(nullable: false, maxLength: 128));
            DropColumn("dbo.UserCredits", "LastNotifiedAlertRuleId");
            DropColumn("dbo.UserCredits", "LastNotifiedTime");
            DropColumn("dbo.NotificationEvents", "UserId");
            DropColumn("dbo.AlertRules", "CreatedByUser");
            DropColumn("dbo.AlertRules", "IsCreatedByAdmin");
            DropColumn("dbo.AlertRules", "UserId");
            DropColumn("dbo.AlertRules", "AlertApplicability");
            CreateIndex("dbo.NotificationEvents", "SubscriptionID", name: "IX_SubscriptionId");
            CreateIndex("dbo.AlertRules", "SubscriptionID", name: "IX_SubscriptionId");
        }
    }
}

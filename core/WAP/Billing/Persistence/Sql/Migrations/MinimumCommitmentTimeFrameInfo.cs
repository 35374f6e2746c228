/*
 * Adds a non-nullable double commitment duration to pricing profiles and a nullable commitment
 * expiry date to subscriptions, so existing subscriptions start with no expiry.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MinimumCommitmentTimeFrameInfo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.PricingProfiles", "MinimumCommitmentDuration", c => c.Double(nullable: false));
            AddColumn("dbo.Subscriptions", "CommitmentExpiryDate", c => c.DateTime());
        }
        
        /// <summary>
        /// Drops both columns in the reverse order of Up.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.Subscriptions", "CommitmentExpiryDate");
            DropColumn("dbo.PricingProfiles", "MinimumCommitmentDuration");
        }
    }
}

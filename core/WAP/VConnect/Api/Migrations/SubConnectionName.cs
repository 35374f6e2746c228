/*
 * Adds a nullable ConnectionName string column to the subscription connections table; Down drops
 * the column again, losing whatever names it held.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SubConnectionName : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.SubscriptionConnections", "ConnectionName", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.SubscriptionConnections", "ConnectionName");
        }
    }
}

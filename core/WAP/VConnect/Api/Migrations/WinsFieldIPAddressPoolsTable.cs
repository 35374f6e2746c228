/*
 * Adds a nullable Wins text column of at most 35 characters to IPAddressPools; Down drops it
 * again, discarding any stored values.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class WinsFieldIPAddressPoolsTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.IPAddressPools", "Wins", c => c.String(maxLength: 35));
        }
        
        public override void Down()
        {
            DropColumn("dbo.IPAddressPools", "Wins");
        }
    }
}

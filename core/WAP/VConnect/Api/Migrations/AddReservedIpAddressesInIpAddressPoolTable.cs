/*
 * Adds a nullable string column for reserved IP addresses to the IP address pool table, and Down
 * drops it to revert.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddReservedIpAddressesInIpAddressPoolTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.IPAddressPools", "ReservedIpAddresses", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.IPAddressPools", "ReservedIpAddresses");
        }
    }
}

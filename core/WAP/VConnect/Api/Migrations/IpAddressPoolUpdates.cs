/*
 * Up gives all three tables the same rowversion column, then narrows the allocation address and
 * indexes it; Down undoes these steps in reverse.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    /// <summary>
    /// Adds a rowversion to the ip address classes. And limits the ip address to 20 characters with a unique index
    /// </summary>
    public partial class IpAddressPoolUpdates : DbMigration
    {
        public override void Up()
        {
            // SQL Server sets a rowversion on every insert and update, and timestamp: true makes
            // it a concurrency token, so saving over a stale row fails.
            AddColumn("dbo.IPAddressAllocations", "RowVersion", c => c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            AddColumn("dbo.IpAddressRanges", "RowVersion", c => c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            AddColumn("dbo.IPAddressPools", "RowVersion", c => c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            // Narrowing fails if any stored address is longer than 20 characters.
            AlterColumn("dbo.IPAddressAllocations", "IpAddress", c => c.String(maxLength: 20));
            CreateIndex("dbo.IPAddressAllocations", "IpAddress", true, "IX_IpAddress");
        }
        
        public override void Down()
        {
            // The index is dropped before the column is widened, since SQL Server cannot alter an
            // indexed column.
            DropIndex("dbo.IPAddressAllocations", "IX_IpAddress");
            AlterColumn("dbo.IPAddressAllocations", "IpAddress", c => c.String());
            DropColumn("dbo.IPAddressPools", "RowVersion");
            DropColumn("dbo.IpAddressRanges", "RowVersion");
            DropColumn("dbo.IPAddressAllocations", "RowVersion");
        }
    }
}

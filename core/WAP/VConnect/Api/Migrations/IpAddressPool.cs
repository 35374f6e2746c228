/*
 * Creates the IP address pool schema as three tables joined by cascading foreign keys: a pool owns
 * ranges and a range owns allocations, so deleting a pool also deletes its ranges and their
 * allocations. Up gives each table an identity key and indexes each foreign key column.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IpAddressPool : DbMigration
    {
        public override void Up()
        {
            // Each allocation row records one address given out from a range, with flags for
            // dynamic and network addresses and the private model and port ids it belongs to;
            // IpAddress is still an unbounded, nullable string here.
            CreateTable(
                "dbo.IPAddressAllocations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        IpAddressRangeId = c.Int(nullable: false),
                        OwnerClientId = c.String(),
                        IsDynamic = c.Boolean(nullable: false),
                        IpAddress = c.String(),
                        AllocatedOn = c.DateTime(nullable: false),
                        IsNetworkAddress = c.Boolean(nullable: false),
                        PrivateModelId = c.Int(nullable: false),
                        PrivateModelPortId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.IpAddressRanges", t => t.IpAddressRangeId, cascadeDelete: true)
                .Index(t => t.IpAddressRangeId);
            
            // Ranges keep their start and end addresses as plain strings, so the database does no
            // ordering or range checks on them.
            CreateTable(
                "dbo.IpAddressRanges",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        IpAddressPoolId = c.Int(nullable: false),
                        StartIpAddress = c.String(),
                        EndIpAddress = c.String(),
                        IpMask = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.IPAddressPools", t => t.IpAddressPoolId, cascadeDelete: true)
                .Index(t => t.IpAddressPoolId);
            
            // Status and Errors are free text with no length limit or default.
            CreateTable(
                "dbo.IPAddressPools",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        AvailabilityItemId = c.String(),
                        CreatorClientId = c.String(),
                        Status = c.String(),
                        Errors = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// Foreign keys and indexes are removed before any table, because SQL Server will not drop
        /// a table that another table's foreign key still references.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.IpAddressRanges", "IpAddressPoolId", "dbo.IPAddressPools");
            DropForeignKey("dbo.IPAddressAllocations", "IpAddressRangeId", "dbo.IpAddressRanges");
            DropIndex("dbo.IpAddressRanges", new[] { "IpAddressPoolId" });
            DropIndex("dbo.IPAddressAllocations", new[] { "IpAddressRangeId" });
            DropTable("dbo.IPAddressPools");
            DropTable("dbo.IpAddressRanges");
            DropTable("dbo.IPAddressAllocations");
        }
    }
}

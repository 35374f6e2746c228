/*
 * Creates two tables, one for per-user credit balances and one for a log of credit changes, and
 * removes both again on rollback. Down must undo exactly what Up creates.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddUserCreditsAndAuditLogTable : DbMigration
    {
        public override void Up()
        {
            // The unique index on UserId allows only one balance row per user, so a second insert
            // with the same UserId fails. Credit is decimal(18,2): at most 16 digits before the
            // point and two after it.
            CreateTable(
                "dbo.UserCredits",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UserId = c.String(nullable: false, maxLength: 300),
                        Credit = c.Decimal(nullable: false, precision: 18, scale: 2),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.UserId, unique: true);
            
            // No foreign key or index ties this log to UserCredits, so log rows can carry any
            // UserId.
            CreateTable(
                "dbo.UserCreditsLog",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UserId = c.String(nullable: false, maxLength: 200),
                        Amount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CreditedBy = c.String(nullable: false, maxLength: 200),
                        Remark = c.String(nullable: false, maxLength: 1000),
                        DateCreated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // Down reverses Up. The index goes first, then both tables. No key links the tables,
            // so their drop order is free.
            DropIndex("dbo.UserCredits", new[] { "UserId" });
            DropTable("dbo.UserCreditsLog");
            DropTable("dbo.UserCredits");
        }
    }
}

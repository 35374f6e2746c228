/*
 * Adds UserId, SignupState and SignupStateString to dbo.TenantBasicProfiles, gives each row with
 * an empty UserId a fresh GUID string, and then puts a unique index on UserId.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class TenantBasicProfile_AddSignupStateColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.TenantBasicProfiles", "UserId", c => c.String(nullable: false, maxLength: 255));
            AddColumn("dbo.TenantBasicProfiles", "SignupState", c => c.Int(nullable: false));
            AddColumn("dbo.TenantBasicProfiles", "SignupStateString", c => c.String(maxLength: 128));
            // This update must run before CreateIndex, because rows that share an empty UserId
            // would break the unique index; NEWID gives each such row its own value.
            Sql("UPDATE dbo.TenantBasicProfiles SET UserId = CONVERT(nvarchar(255), NEWID()) WHERE UserId = ''");
            CreateIndex("dbo.TenantBasicProfiles", "UserId", unique: true);
        }
        
        public override void Down()
        {
            // The index is dropped first because a column cannot be dropped while an index covers
            // it.
            DropIndex("dbo.TenantBasicProfiles", new[] { "UserId" });
            DropColumn("dbo.TenantBasicProfiles", "SignupStateString");
            DropColumn("dbo.TenantBasicProfiles", "SignupState");
            DropColumn("dbo.TenantBasicProfiles", "UserId");
        }
    }
}

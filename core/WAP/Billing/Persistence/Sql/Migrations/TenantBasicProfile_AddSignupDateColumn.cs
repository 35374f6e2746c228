namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed partial class TenantBasicProfile_AddSignupDateColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.TenantBasicProfiles", "SignupDate", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.TenantBasicProfiles", "SignupDate");
        }
    }
}

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed partial class AddReferredByColumnInTenantBasicProfile : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.TenantBasicProfiles", "ReferredBy", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.TenantBasicProfiles", "ReferredBy");
        }
    }
}

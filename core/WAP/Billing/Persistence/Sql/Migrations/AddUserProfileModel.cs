namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.2-31219")]
    public partial class AddUserProfileModel : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "Cloud.UserProfileReconciliations",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UserProfileId = c.Long(nullable: false),
                        ResoureceId = c.Long(nullable: false),
                        LineItemName = c.String(),
                        Quantity = c.Long(nullable: false),
                        CostInBillingCurrency = c.Decimal(nullable: false, precision: 19, scale: 10),
                        CostInUSCurrency = c.Decimal(nullable: false, precision: 19, scale: 10),
                        CostInLocalCurrency = c.Decimal(nullable: false, precision: 19, scale: 10),
                        CreatedBy = c.String(),
                        CreationTime = c.DateTime(nullable: false),
                        LastModificationTime = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.UserProfileId, name: "IX_UserProfileReconciliations");
            
        }
        
        public override void Down()
        {
            DropIndex("Cloud.UserProfileReconciliations", "IX_UserProfileReconciliations");
            DropTable("Cloud.UserProfileReconciliations");
        }
    }
}

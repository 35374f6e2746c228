/*
 * Creates the dbo.BillingHistory table on upgrade and drops it on downgrade; the designer half of
 * this partial class supplies the Id and Target model EF6 Migrations use to order and check it.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddBillingHistoryTable : DbMigration
    {
        public override void Up()
        {
            // Id is an identity primary key; UserAccountId is a nullable string with no length
            // limit, and all four UTC date columns are required.
            CreateTable(
                "dbo.BillingHistory",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UserAccountId = c.String(),
                        StartDateUtc = c.DateTime(nullable: false),
                        EndDateUtc = c.DateTime(nullable: false),
                        CreateDateUtc = c.DateTime(nullable: false),
                        UpdateDateUtc = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // Drops the table with every row it holds.
            DropTable("dbo.BillingHistory");
        }
    }
}

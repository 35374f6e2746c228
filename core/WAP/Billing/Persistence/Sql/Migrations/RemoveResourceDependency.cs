namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.2-31219")]
    public partial class RemoveResourceDependency : DbMigration
    {
        public override void Up()
        {
            DropTable("Cloud.Resources",
                removedColumnAnnotations: new Dictionary<string, IDictionary<string, object>>
                {
                    {
                        "Id",
                        new Dictionary<string, object>
                        {
                            { "DynamicFilter_&QUOTNotSharded&QUOT", null },
                        }
                    },
                });
            
        }
        
        public override void Down()
        {
            CreateTable(
                "Cloud.Resources",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        PlanId = c.Long(nullable: false),
                        ChannelResourceId = c.String(nullable: false, maxLength: 128),
                        ChannelDescription = c.String(maxLength: 128),
                        ChannelResourceCategory = c.String(maxLength: 128),
                        ChannelResourceEncodedLocation = c.String(maxLength: 128),
                        ChannelResourceGroup = c.String(maxLength: 128),
                        ChannelSubscriptionId = c.String(maxLength: 128),
                        Quantity = c.Long(nullable: false),
                        UnitType = c.String(maxLength: 4000),
                        CostInBillingCurrency = c.Double(nullable: false),
                        CostInLocalCurrency = c.Decimal(nullable: false, precision: 19, scale: 10),
                        CostInUSCurrency = c.Double(nullable: false),
                        CostInIndianCurrency = c.Decimal(nullable: false, precision: 19, scale: 10),
                        ProcurementTimestamp = c.DateTime(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        EndTime = c.DateTime(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        ActiveMinutes = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.ChannelResourceId, t.PlanId }, unique: true, name: "UIX_PlanId_ChannelResourceId_Resources")
                .Index(t => t.PlanId, name: "IX_PlanId_Resources");
            
        }
    }
}

namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddVacTenantsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddVacTenantsTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201801121137138_AddVacTenantsTable"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.VacTenants",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        VacTenantId = c.Int(nullable: false),
                        ConnectString = c.String(),
                        Name = c.String(),
                        Mobile = c.String(),
                        Company = c.String(),
                        Address = c.String(),
                        Payment = c.Double(nullable: false),
                        ProcessedChargeCount = c.Boolean(nullable: false),
                        Balance = c.Double(nullable: false),
                        AccountNumber = c.String(),
                        OverdueAmount = c.Double(nullable: false),
                        CyclesOverdueCount = c.Double(nullable: false),
                        LastPaymentDate = c.Double(nullable: false),
                        LastPaymentAmount = c.Double(nullable: false),
                        Status = c.Double(nullable: false),
                        TotalCharges = c.Double(nullable: false),
                        TotalPayments = c.Double(nullable: false),
                        IsCharged = c.Boolean(nullable: false),
                        LastProcessedDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.VacTenantId, unique: true);
            
        }
        
        public override void Down()
        {
            DropIndex("dbo.VacTenants", new[] { "VacTenantId" });
            DropTable("dbo.VacTenants");
        }
    }
}

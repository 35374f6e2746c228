namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class CspInitial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CspInitial));
        
        string IMigrationMetadata.Id
        {
            get { return "201704031146204_CspInitial"; }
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
                "Csp.CustomerProfile",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        CustomerId = c.String(maxLength: 400),
                        CustomerInfoJson = c.String(maxLength: 254),
                        AccountAdminLiveEmailId = c.String(),
                        CompanyName = c.String(),
                        Country = c.String(),
                        PostalCode = c.String(maxLength: 254),
                        CultureLcId = c.String(maxLength: 400),
                        Currency = c.String(maxLength: 60),
                        TimeZone = c.String(maxLength: 60),
                        Language = c.String(),
                        FriendlyName = c.String(),
                        EventProcessId = c.String(),
                        EventReplayId = c.String(),
                        EventReplayErrorMessage = c.String(),
                        EventWorkInProgress = c.String(),
                        EventFlags = c.String(),
                        TenantId = c.String(),
                        EventCorrelationId = c.String(),
                        EventVersion = c.DateTime(nullable: false),
                        LastModified = c.DateTime(nullable: false),
                        RowVersion = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.CustomerId }, unique: true);
            
            CreateTable(
                "Csp.PartnerConfiguration",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PartnerId = c.Int(nullable: false),
                        Name = c.String(maxLength: 10),
                        FriendlyName = c.String(),
                        Email = c.String(),
                        PrimaryContactFirstName = c.String(),
                        PrimaryContactLastName = c.String(),
                        PrimaryContactEmail = c.String(),
                        PrimaryContactPhone = c.String(),
                        CredentialsKeyVaultUrl = c.String(),
                        CredentialsKeyVaultName = c.String(),
                        CarbonSalesWebHook = c.String(),
                        AzureStackOfferWebHook = c.String(),
                        OfferCreationPriceAddPerCoreAustralia = c.Decimal(nullable: false, precision: 18, scale: 2),
                        OfferCreationPriceAddPerCoreNonAustralia = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Csp.Partners", t => t.PartnerId, cascadeDelete: true)
                .Index(t => t.PartnerId);
            
            CreateTable(
                "Csp.Partners",
                c => new
                    {
                        PartnerId = c.Int(nullable: false, identity: true),
                        Guid = c.String(maxLength: 128),
                        TenantId = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.PartnerId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("Csp.PartnerConfiguration", "PartnerId", "Csp.Partners");
            DropIndex("Csp.PartnerConfiguration", new[] { "PartnerId" });
            DropIndex("Csp.CustomerProfile", new[] { "SubscriptionId", "CustomerId" });
            DropTable("Csp.Partners");
            DropTable("Csp.PartnerConfiguration");
            DropTable("Csp.CustomerProfile");
        }
    }
}

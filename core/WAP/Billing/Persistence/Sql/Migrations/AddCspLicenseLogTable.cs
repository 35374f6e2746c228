namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed class AddCspLicenseLogTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddCspLicenseLogTable));

        string IMigrationMetadata.Id
        {
            get { return "201704120407487_AddCspLicenseLogTable"; }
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
                "Csp.LicensePurchaseLog",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SubscriptionId = c.String(maxLength: 128),
                        MicrosoftReferenceCustomerId = c.String(),
                        CustomerTenantId = c.String(maxLength: 128),
                        OfferId = c.String(maxLength: 128),
                        MicrosoftReferenceSubscriptionId = c.String(maxLength: 128),
                        OfferName = c.String(maxLength: 400),
                        Status = c.Int(nullable: false),
                        LicenseStartTime = c.DateTime(nullable: false),
                        LicenseExpiryTime = c.DateTime(),
                        ErrorMessage = c.String(maxLength: 4000),
                        RawData = c.String(maxLength: 4000),
                        ErrorCode = c.String(),
                        RowVersion = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => new { t.SubscriptionId, t.CustomerTenantId, t.OfferId, t.LicenseStartTime }, name: "IX_SubscriptionId_CustomerId_OfferId_LicenseStartTime", unique: true);

            AddColumn("dbo.Subscriptions", "LastProcessedCspLicenseTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropIndex("Csp.LicensePurchaseLog", "IX_SubscriptionId_CustomerId_OfferId_LicenseStartTime");
            DropColumn("dbo.Subscriptions", "LastProcessedCspLicenseTime");
            DropTable("Csp.LicensePurchaseLog");
        }
    }
}

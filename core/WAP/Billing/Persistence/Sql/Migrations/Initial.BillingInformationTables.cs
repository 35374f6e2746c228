/*
 * Creates and drops the three tables of the Initial migration that hold per-subscription billing
 * information, offence counters and serialized settings. Both methods are private members of the
 * partial Initial class, so they run only when another member of that class calls them. The down
 * half drops the one custom-named index by name and then the tables in reverse of creation order.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Only queues the CreateTable operations on this migration; the database changes when the
        /// migration is applied, and each CREATE TABLE fails if a table of that name already
        /// exists.
        /// </summary>
        private void UpBillingInformationTables()
        {
            // SubscriptionId is required but neither indexed nor unique here, so several rows may
            // share one subscription. Amount columns mix types: the Double ones are approximate,
            // while Decimal(22,10) keeps 12 integer and 10 fractional digits, up to
            // 999,999,999,999.9999999999.
            CreateTable(
                "dbo.BillingInformation",
                c => new
                    {
                        BillingInformationId = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        AzureMonetaryCurrency = c.String(maxLength: 128),
                        AzureMeteredCurrency = c.String(maxLength: 128),
                        SubscriptionCurrency = c.String(maxLength: 128),
                        SubscriptionPriceCurrency = c.String(maxLength: 128),
                        AzureBillingServiceUrl = c.String(maxLength: 128),
                        AzureSubscriptionStatus = c.String(maxLength: 4000),
                        AzureMonetaryPriceThreshold = c.Double(nullable: false),
                        AzureMonetarySpentAmount = c.Decimal(nullable: false, precision: 22, scale: 10),
                        AzureMonetaryThresholdProgressPercentage = c.Double(nullable: false),
                        AzureMeteredPriceThreshold = c.Decimal(nullable: false, precision: 22, scale: 10),
                        AzureMeteredSpentAmount = c.Double(nullable: false),
                        AzureMeteredThresholdProgressPercentage = c.Double(nullable: false),
                        LastAzureMeteredDataUpdateDateTimeUtc = c.DateTime(nullable: false),
                        LastAzureMonetaryDataUpdateDateTimeUtc = c.DateTime(nullable: false),
                        LastBillingCheckDateTimeUtc = c.DateTime(nullable: false),
                        AzureShowMeteredBillingInformation = c.Boolean(nullable: false),
                        AzureShowMonetaryBillingInformation = c.Boolean(nullable: false),
                        SubscriptionFriendlyName = c.String(),
                    })
                .PrimaryKey(t => t.BillingInformationId);
            // The unique index IX_SubscriptionId allows one offence row per subscription; a second
            // insert for the same SubscriptionId fails, so counters must be updated in place.
            CreateTable(
                "dbo.BillingOffenceRecord",
                c => new
                    {
                        BillingOffenceRecordId = c.Long(nullable: false, identity: true),
                        SubscriptionId = c.String(nullable: false, maxLength: 128),
                        OffenceCounter = c.Int(nullable: false),
                        StopBillingPendingPaymentRaised = c.Int(nullable: false),
                        StopBillingPendingPaymentCritical = c.Int(nullable: false),
                        LastStopBillingPendingPaymentDateTimeUtc = c.DateTime(nullable: false),
                        OffenceUrlTag = c.String(maxLength: 500),
                    })
                .PrimaryKey(t => t.BillingOffenceRecordId)
                .Index(t => t.SubscriptionId, unique: true, name: "IX_SubscriptionId");
            
            // ID is the identity key and the three text columns have no length limit or index, so
            // nothing stops several rows with the same VersionNumber.
            CreateTable(
                "dbo.Settings",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        VersionNumber = c.String(),
                        VersionXml = c.String(),
                        XmlStringContent = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
        }
        
        /// <summary>
        /// The index was given the custom name IX_SubscriptionId, so it is dropped by that name; a
        /// name derived from the column would not match.
        /// </summary>
        private void DownBillingInformationTables()
        {
            DropIndex("dbo.BillingOffenceRecord", "IX_SubscriptionId");
            DropTable("dbo.Settings");
            DropTable("dbo.BillingOffenceRecord");
            DropTable("dbo.BillingInformation");
        }
    }
}

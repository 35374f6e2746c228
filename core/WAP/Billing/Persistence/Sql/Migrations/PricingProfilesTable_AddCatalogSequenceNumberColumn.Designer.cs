namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed partial class PricingProfilesTable_AddCatalogSequenceNumberColumn : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PricingProfilesTable_AddCatalogSequenceNumberColumn));
        
        string IMigrationMetadata.Id
        {
            get { return "201701120822043_PricingProfilesTable_AddCatalogSequenceNumberColumn"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}

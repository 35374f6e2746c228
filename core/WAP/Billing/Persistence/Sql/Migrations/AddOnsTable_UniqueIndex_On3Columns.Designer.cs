namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddOnsTable_UniqueIndex_On3Columns : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddOnsTable_UniqueIndex_On3Columns));
        
        string IMigrationMetadata.Id
        {
            get { return "201609142011157_AddOnsTable_UniqueIndex_On3Columns"; }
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

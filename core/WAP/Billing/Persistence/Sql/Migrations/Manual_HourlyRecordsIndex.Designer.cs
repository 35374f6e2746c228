namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Diagnostics.CodeAnalysis;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed partial class Manual_HourlyRecordsIndex : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Manual_HourlyRecordsIndex));
        
        string IMigrationMetadata.Id
        {
            get { return "201601310431539_Manual_HourlyRecordsIndex"; }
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

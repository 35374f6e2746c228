namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.2-31219")]
    public sealed partial class SubscriptionTable_SuspendedByColumn : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SubscriptionTable_SuspendedByColumn));
        
        string IMigrationMetadata.Id
        {
            get { return "201509101229049_SubscriptionTable_SuspendedByColumn"; }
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

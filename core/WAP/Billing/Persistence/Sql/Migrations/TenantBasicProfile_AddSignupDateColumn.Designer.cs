namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class TenantBasicProfile_AddSignupDateColumn : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(TenantBasicProfile_AddSignupDateColumn));
        
        string IMigrationMetadata.Id
        {
            get { return "201608230247476_TenantBasicProfile_AddSignupDateColumn"; }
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
